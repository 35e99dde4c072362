/*
 * Dispatcher message built on IntMessage, carrying sender, client, user credentials, dialog and
 * payload fields that only this assembly can read or set.
 */
using System;
using Pelredex.InterfaceAPI;

namespace Pelredex.DispatcherAPI.DispatcherBaseObjects
{
    public class DispatcherMsg : IntMessage
    {
        internal DispatcherMsg()
        {
            // A new message starts with no response status until one is set.
            ResponseStatus = ResponseStatus.None;
        }
        internal MessageType Type { get; set; }
        internal int SenderId { get; set; }
        internal int ClientId { get; set; }
        internal string UserName { get; set; }
        internal string Password { get; set; }
        internal int UserId { get; set; }
        internal int DialogId { get; set; }
        internal ResponseStatus ResponseStatus { get; set; }
        internal object Info { get; set; } 
    }
}
