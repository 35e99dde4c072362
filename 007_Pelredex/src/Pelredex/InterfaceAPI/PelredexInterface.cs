/*
 * Connects a publishing interface with its subscribers across apps by name, and carries IntMessage
 * objects between them. PublishInterface registers a host in a process-wide name table and wakes
 * any subscribers already waiting for that name. SubscribeInterface pumps its app's messages until
 * the host appears or a 60-second timer fires, then asks a duplex host for a subscription ID.
 * SendToApp stamps the sender and posts each message to the receiving interface's app, which later
 * passes it to OnMessageReceived. Subscribe, Timeout, Close and WakeUp are handled there, and all
 * other types are raised as MessageReceived. Close unregisters a host and sends Close messages to
 * its duplex peers.
 */
using System;
using System.Collections.Generic;

using System.Threading.Tasks;
using Pelredex.Subcore;

using System.Collections.Concurrent;
using System.Threading;



#pragma warning disable 1591

namespace Pelredex.InterfaceAPI
{    
    public class PelredexInterface
    {
        /// <summary>
        /// Published hosts keyed by external name. Only PublishInterface adds entries, and a host's
        /// Close removes its own.
        /// </summary>
        private static ConcurrentDictionary<string, PelredexInterface> _interfaceDictionary = new ConcurrentDictionary<string, PelredexInterface>();
        /// <summary>
        /// Subscribers that asked for a name before any host published it. The list objects are
        /// changed only while holding a lock on this dictionary.
        /// </summary>
        private static ConcurrentDictionary<string, List<PelredexInterface>> _waitingInterfaces = new ConcurrentDictionary<string, List<PelredexInterface>>();
        
        internal static void ClearDictionaries()
        {
            _interfaceDictionary.Clear();
            _waitingInterfaces.Clear();
        }
        
        #region Core parts: fields and properties

        /// <summary>
        /// Interface attributes
        /// </summary>
        public InterfaceAttrs Attrs { get; private set; }
        
        /// <summary>
        /// ID of subscription
        /// </summary>
        public int SubscriptionID
        {
            get
            {
                // A published interface has no ID of its own. It reports -1, which is also the ID
                // passed to Closed handlers when a host is the closing party.
                if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
                    return -1;
                return currentSubscriptionID;
            }
            private set
            {
                if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
                    throw new InterfaceException("No such attr for published interface");
                currentSubscriptionID = value;
            }
        }

        /// <summary>
        /// Is connection closed
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Returns true for duplex interface
        /// </summary>
        public bool IsDuplex { get { return (Attrs & InterfaceAttrs.Duplex) != 0; } }

        public event Action<object, EventArgs<int>> Closed;
        internal event Action<object, EventArgs<int>> InternalClosed;

        public event TypedEventHandler<PelredexInterface, EventArgs<IntMessage>> MessageReceived;

        /// <summary>
        /// The app whose message queue receives messages addressed to this interface.
        /// </summary>
        private MApp app;
        /// <summary>
        /// On a host, this is the counter of issued subscription IDs. On a subscriber, it is the ID
        /// the host assigned.
        /// </summary>
        private int currentSubscriptionID;

        /// <summary>
        /// Set by the Timeout message from the subscribe timer. It ends the wait loop in
        /// SubscribeInterface.
        /// </summary>
        private bool _timeouted;

        /// <summary>
        /// For a subscriber, this is the published interface it talks to. For a host, it stays
        /// null.
        /// </summary>
        private PelredexInterface host;
        /// <summary>
        /// Created only for duplex hosts. It maps each subscription ID to the subscriber interface,
        /// for routing replies, notifications and Close messages.
        /// </summary>
        private Dictionary<int, PelredexInterface> subscribers;

        #endregion

        #region Constructor

        internal PelredexInterface(MApp app)
        {
            this.app = app;
            Attrs = InterfaceAttrs.None;
            host = null;
            subscribers = null;

            currentSubscriptionID = 0;
        }
        
        #endregion

        #region Connection methods

        public static PelredexInterface PublishInterface(PelredexService app, string externalName, InterfaceAttrs attrs)
        {
            app.InternalTrace("Publish interface: " + externalName);

            PelredexInterface host;
            // The name must be unused: a second publish under the same name throws. The Publish
            // flag is always added to the caller's attributes.
            if (!_interfaceDictionary.ContainsKey(externalName))
            {
                host = new PelredexInterface(app);
                host._externalName = externalName;
                _interfaceDictionary[externalName] = host;
                host.Attrs = attrs | InterfaceAttrs.Publish;
            }
            else
                throw new InterfaceException("Pelredex interface duplicate name");
            List<PelredexInterface> subscribers;
            if(_waitingInterfaces.TryRemove(externalName, out subscribers))
            {
                // Takes the same lock SubscribeInterface uses when adding to a waiting list, so a
                // subscriber that appended just before the removal is still woken.
                lock (_waitingInterfaces)
                {
                    foreach (PelredexInterface subscriber in subscribers)
                    {
                        IntMessage msg = new IntMessage(MsgType.WakeUp);
                        // WakeUp carries nothing. Its only effect is to end the subscriber app's
                        // blocking Wait, so the wait loop rechecks the name table.
                        host.SendToApp(msg, subscriber);
                    }
                }
            }

            if ((attrs & InterfaceAttrs.Duplex) != 0)
            {
                host.subscribers = new Dictionary<int, PelredexInterface>();
            }
            return host;
        }

        public static PelredexInterface SubscribeInterface(MApp app, string externalName)
        {
            app.InternalTrace("Subscribing to interface: " + externalName);

            PelredexInterface host;

            PelredexInterface subscriber = new PelredexInterface(app);

            // A subscriber is queued for WakeUp only when the host is not yet published. Otherwise
            // the loop below finds the host on its first check.
            if (!_interfaceDictionary.TryGetValue(externalName, out host))
            {
                lock (_waitingInterfaces)
                {
                    app.InternalTrace("Host is not registered. Waiting for host");
                    List<PelredexInterface> subscribers;
                    if(!_waitingInterfaces.TryGetValue(externalName, out subscribers))
                    {
                        subscribers = new List<PelredexInterface>();
                        _waitingInterfaces[externalName] = subscribers;
                    }
                    subscribers.Add(subscriber);
                }
            }

            Timer tm = new Timer((t) =>
            {
                app.SendMessage(new IntMessage(MsgType.Timeout) { Receiver = subscriber });
            });
            // One-shot timer: it fires after 60,000 ms, and period -1 means it never repeats. Its
            // Timeout message is delivered through the same queue the loop waits on.
            tm.Change(60 * 1000, -1);

            //wait for host            
            while (!_interfaceDictionary.TryGetValue(externalName, out host) && !subscriber._timeouted)
            {
                // Blocks until any message arrives for this app, such as a WakeUp or the Timeout,
                // then rechecks the table and the timeout flag.
                app.Wait(MApp.EventType.Message).Sync();
            }            
            tm.Dispose();
                       
            // A failed TryGetValue leaves host null, so reaching here with null means the
            // 60-second timeout ended the wait.
            if (host == null)
            {
                app.InternalTrace("Host is not found");
                throw new InterfaceHostNotFoundException("Host is not found: " + externalName);
            }

            if ((host.Attrs & InterfaceAttrs.Publish) != InterfaceAttrs.Publish)
                throw new InterfaceException("Wrong interface attrs");
            subscriber.host = host;

            //if duplex connection
            if ((host.Attrs & InterfaceAttrs.Duplex) == InterfaceAttrs.Duplex)
            {
                //subscribe
                IntMessage subscr_msg = new IntMessage(MsgType.Subscribe);
                subscr_msg.subscriber = subscriber;
                // Blocks until the host's OnMessageReceived assigns an ID and sends the message
                // back. A non-duplex host never does this, so the request is made only for duplex
                // hosts.
                subscr_msg = subscriber.Ask(subscr_msg);

                //set unique ID
                subscriber.SubscriptionID = subscr_msg.subscriptionID;
            }

            app.InternalTrace("Subscribed");
            return subscriber;

        }

        #endregion

        #region Send/receive methods
        /// <summary>
        /// Send message and ask for answer
        /// </summary>
        public async Task<IntMessage> SoftAsk(IntMessage msg)
        {
            if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
                throw new InterfaceException("Method is not allowed for published interface");

            // If the host has already closed, this returns at once with InterfaceClosed set
            // instead of sending. It raises only Closed, not InternalClosed, with ID -1.
            if (host.IsClosed)
            {
                if (Closed != null)
                    Closed(this, new EventArgs<int>(-1));

                msg.InterfaceClosed = true;
                return msg;
            }

            msg.subscriptionID = SubscriptionID;

            // Registers the message as awaited before sending, so a reply that arrives quickly is
            // not missed. The same msg instance is returned after the wait.
            app.PrepareForWaiting(msg);

            Send(msg);
            await app.WaitForMessage();
            return msg;
        }

        /// <summary>
        /// Send message and ask for answer
        /// </summary>
        public IntMessage Ask(IntMessage msg)
        {
            if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
                throw new InterfaceException("Method is not allowed for published interface");

            if (host.IsClosed)
            {
                // Unlike SoftAsk, this path goes through OnClose, so both Closed and
                // InternalClosed fire with ID -1.
                OnClose(-1);

                msg.InterfaceClosed = true;
                return msg;
            }

            msg.subscriptionID = SubscriptionID;

            app.PrepareForWaiting(msg);

            Send(msg);
            // Blocks the calling thread until the answer arrives, rather than awaiting.
            app.HardWaitForMessage();
            return msg;
        }

        public void Send(IntMessage msg)
        {
            //if publish connect and duplex connection
            if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
            {
                if ((Attrs & InterfaceAttrs.Duplex) == InterfaceAttrs.Duplex)
                {
                    PelredexInterface subs;
                    // A host has no single peer, so the message must already carry the target
                    // subscriber's ID, usually copied from a received request.
                    if (subscribers.TryGetValue(msg.subscriptionID, out subs))
                    {
                        SendToApp(msg, subs);
                    }
                    else
                    {
                        throw new InterfaceException("Wrong subscription ID: " + msg.subscriptionID);
                    }
                }
                else
                {
                    throw new InterfaceException("Method allowed only for duplex interface");
                }
            }
            //else on send to host
            else
            {
                // A subscriber always stamps its own ID, overwriting any value set by the caller,
                // so the host can tell which subscriber sent the message.
                msg.subscriptionID = SubscriptionID;
                SendToApp(msg, host);
            }
        }

        internal void SendToApp(IntMessage msg)
        {
            // Close messages pass even after IsClosed is set. Close() marks the interface closed
            // first and only then sends them.
            if (IsClosed && msg.type != MsgType.Close)
            {
                throw new InterfaceClosedException();
            }
            
            // A closed receiver gets nothing. Instead, this side's Closed handlers fire with the
            // receiver's subscription ID, which is -1 when the receiver is a host.
            if (msg.Receiver.IsClosed)
            {
                OnClose(msg.Receiver.SubscriptionID);                
            }
            else
            {
                msg.Sender = this;
                // The message object itself is handed to the receiver's app, so the receiver sees
                // any later changes to it.
                msg.Receiver.app.SendMessage(msg);
            }
        }

        public void Notify(int subscriptionId, string notification)
        {
            Trace.LogWrite("Notify");
            if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
            {
                if ((Attrs & InterfaceAttrs.Duplex) == InterfaceAttrs.Duplex)
                {
                    PelredexInterface subs;
                    if (subscribers.TryGetValue(subscriptionId, out subs))
                    {
                        IntMessage msg = new IntMessage(MsgType.Notify);
                        msg.Info = notification;
                        SendToApp(msg, subs);
                    }
                    else
                    {
                        throw new InterfaceException("Wrong subscription ID: " + subscriptionId);
                    }
                }
                else
                {
                    throw new InterfaceException("Method allowed only for duplex interface");
                }
            }
            else
            {
                throw new InterfaceException("Method allowed only for publish interface");
            }
        }

        public void SendAndNotify(IntMessage msg, string notification)
        {
            // The ID is read before Send, because after Send the same object belongs to the
            // receiving app.
            int subscriptionId = msg.subscriptionID;
            Send(msg);
            Notify(subscriptionId, notification);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Set receiver of msg and send it to the receiver's app
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="receiver"></param>
        internal void SendToApp(IntMessage msg, PelredexInterface receiver)
        {            
            msg.Receiver = receiver;
            SendToApp(msg);
        }

        private string _externalName;

        internal void OnMessageReceived(IntMessage msg)
        {
            //receive new subscriber
            switch (msg.type)
            {
                case MsgType.Subscribe:
                    // Only a duplex host accepts subscriptions. IDs are pre-incremented from 0, so
                    // the first subscriber gets 1 and the second gets 2.
                    if ((Attrs & (InterfaceAttrs.Publish | InterfaceAttrs.Duplex)) == (InterfaceAttrs.Publish | InterfaceAttrs.Duplex))
                    {

                        msg.subscriptionID = ++currentSubscriptionID;
                        subscribers.Add(msg.subscriptionID, msg.subscriber);

                        // Returns the same message, now carrying the ID, which completes the
                        // subscriber's blocking Ask.
                        msg.SendBack();
                        break;
                    }
                    break;

                case MsgType.Timeout:
                    _timeouted = true;
                    break;

                case MsgType.Close:
                    // On a host, the closing subscriber is dropped from routing. On a subscriber,
                    // the sender is the host and the reported ID is -1.
                    if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
                    {
                        subscribers.Remove(msg.Sender.SubscriptionID);
                    }

                    OnClose(msg.Sender.SubscriptionID);
                    break;
                case MsgType.WakeUp:
                    break;
                default:
                    //send to interface
                    if (MessageReceived != null)
                        MessageReceived(this, new EventArgs<IntMessage>(msg));
                    break;
            }            
        }

        public void Close()
        {
            if (IsClosed)
                return;

            IsClosed = true;
            if ((Attrs & InterfaceAttrs.Publish) == InterfaceAttrs.Publish)
            {
                PelredexInterface ui;
                // Removing the name lets a later PublishInterface reuse it. Subscribers arriving
                // after this point wait again.
                _interfaceDictionary.TryRemove(_externalName, out ui);
                 //close subscriber's interface
                 if ((Attrs & InterfaceAttrs.Duplex) == InterfaceAttrs.Duplex && subscribers != null)
                 {
                     foreach (int subscrId in subscribers.Keys)
                     {
                         IntMessage msg = new IntMessage(MsgType.Close);
                         msg.subscriptionID = subscrId;
                         // Send routes each message by its subscriptionID. It is allowed here
                         // because SendToApp lets Close messages through a closed interface.
                         Send(msg);
                     }
                 }                
            }
            else if (host.IsDuplex)
            {
                IntMessage msg = new IntMessage(MsgType.Close);
                Send(msg);
            }
        }

        /// <summary>
        /// Raises the public event first, then the internal one, with the same subscription ID.
        /// </summary>
        private void OnClose(int subscrId)
        {
            if (Closed != null)
            {
                Closed(this, new EventArgs<int>(subscrId));
            }

            if (InternalClosed != null)
            {
                InternalClosed(this, new EventArgs<int>(subscrId));
            }
        }

        #endregion
    }
}
