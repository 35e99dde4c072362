/*
 * Table entity for one log record, holding server, sandbox, message text and message type.
 * MessageType is stored as the enum's name string and parsed back on read, so stored rows hold
 * readable type names.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace Pelredex.Logging
{
    [SecurityCritical]
    public class LogEntity : TableEntity
    {
        public LogEntity() : base() { }

        public LogEntity(string server, string sandbox, string message, MessageType type)
        {
            this.Server = server;
            this.Sandbox = sandbox;
            this.Message = message;
            this.MessageType = type;
        }

        public string Server { get; set; }
        public string Sandbox { get; set; }
        public string Message { get; set; }
        public MessageType MessageType { get; set; }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            // The base writer collects the other public properties; the indexer then adds or
            // replaces the MessageType entry with the enum name, e.g. a value named Error is
            // stored as the string "Error".
            IDictionary<string, EntityProperty> properties = base.WriteEntity(operationContext);
            properties["MessageType"] = new EntityProperty(this.MessageType.ToString());
            return properties;
        }

        public override void ReadEntity(IDictionary<string, EntityProperty> properties, OperationContext operationContext)
        {
            base.ReadEntity(properties, operationContext);
            EntityProperty property;
            MessageType type;
            // If the row lacks the property, holds a non-string value or holds an unknown name,
            // MessageType keeps its current value, which on a fresh entity is the enum default.
            if (properties.TryGetValue("MessageType", out property) && property.PropertyType == EdmType.String
                && Enum.TryParse<MessageType>(property.StringValue, out type))
            {
                this.MessageType = type;
            }
        }
    }
}
