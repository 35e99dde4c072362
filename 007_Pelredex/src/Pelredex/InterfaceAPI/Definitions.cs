using System;

namespace Pelredex.InterfaceAPI
{
    /// <summary>
    /// Kind of an interface message; only Info messages are created outside this assembly.
    /// </summary>
    internal enum MsgType
    {
        Info,
        WakeUp,
        Timeout,
        Subscribe,
        Close,
        Notify
    }

    /// <summary>
    /// Attributes of a published interface. Each exchange kind a service publishes with includes
    /// Duplex, so its host can send to a subscriber.
    /// </summary>
    [Flags]
    public enum InterfaceAttrs
    {
        None = 0,
        Publish = 0x1,
        Duplex = 0x2,
        DirectExchange = 0x4 | Duplex,
        Consume = 0x8 | Duplex,
        PublishListeners = 0x10 | Duplex,
        NeedSerialize = 0x20 | Duplex
    }

    /// <summary>
    /// Kinds of app an API class may run in.
    /// </summary>
    [Flags]
    public enum APITargets
    {
        ServiceOnly = 0x1,
        ClientOnly = 0x2,
        UApps = 0x4,
        Modules = 0x8,
        PELREDEX_DEVELOPING = 0x10
    }

    public class InterfaceException : PelredexException
    {
        public InterfaceException(string msg) : base(msg) { }
    }

    public class InterfaceHostNotFoundException : InterfaceException
    {
        public InterfaceHostNotFoundException(string msg) : base(msg) { }
    }

    public class InterfaceClosedException : InterfaceException
    {
        public InterfaceClosedException() : base("Interface is closed") { }
    }
}
