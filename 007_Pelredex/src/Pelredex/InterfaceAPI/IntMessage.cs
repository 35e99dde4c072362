using Pelredex.Graphics;
using Pelredex.Subcore;

namespace Pelredex.InterfaceAPI
{
    /// <summary>
    /// A generic API message. Can be descendants to extend it by the API
    /// </summary>
    public class IntMessage
    {
        /// <summary>
        /// Public construction always produces an Info message; other types can only be created
        /// internally.
        /// </summary>
        internal readonly MsgType type;
        /// <summary>
        /// An internal message identifier
        /// </summary>
        public int subscriptionID;

        /// <summary>
        /// The message sender interface
        /// </summary>
        internal PelredexInterface subscriber;

        public IntMessage()
        {
            type = MsgType.Info;
            // A subscription ID of -1 means no subscription has been assigned yet.
            subscriptionID = -1;
            subscriber = null;
            // Messages are important by default, so the API logs them unless a caller clears the
            // flag.
            Important = true;
        }

        internal IntMessage(MsgType type)
        {
            this.type = type;
            subscriptionID = -1;
            subscriber = null;
            Important = true;
        }

        /// <summary>
        /// Sends the message back to the sender through the immediatly preceding receiving interface
        /// </summary>
        public void SendBack() { Receiver.SendToApp(this, Sender); }

        /// <summary>
        /// An extended information field. can be modified by the inheritants
        /// </summary>
        internal object Info { get; set; }

        /// <summary>
        /// The sender interface
        /// </summary>
        internal PelredexInterface Sender { get; set; }

        /// <summary>
        /// The receiver interface
        /// </summary>
        internal PelredexInterface Receiver { get; set; }

        /// <summary>
        /// The flag signals that the message is igsrored because the interface closed
        /// </summary>
        public bool InterfaceClosed { get; internal set; }

        /// <summary>
        /// If set the message should be loged by the Api
        /// </summary>
        public bool Important { get; set; }
    }
}
