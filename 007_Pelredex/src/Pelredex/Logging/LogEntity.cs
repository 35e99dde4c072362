using System.Security;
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
    }
}
