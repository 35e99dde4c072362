/*
 * Runs the authentication service loop. It publishes the AuthService interface and queues every
 * incoming message, and a single loop dequeues messages one at a time and routes each to a
 * database manager chosen by the message's target. Social network targets use two managers built
 * at start-up, internal targets get one manager per service name created on first use, and OAuth2
 * providers are added at run time by registration messages. Managers can announce pending work
 * with AwaitForMessage and later hand a finished message back through RetranslateMessage, which
 * the loop then returns to its sender.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.DBManagers;
using Pelredex.Authentification.SocialNetworks;
using Pelredex.InterfaceAPI;
using Pelredex.Subcore;

namespace Pelredex.Authentification
{
    [StaticLibrary()]
    public sealed class AuthService:PelredexService
    {
        /// <summary>
        /// Filled by OnMessageReceive and RetranslateMessage, and drained only by Main.
        /// </summary>
        readonly Queue<IntMessage> MSGQueue;

        /// <summary>
        /// AwaitingMessages counts announced pending replies; AwaitingMessagesRecieved counts
        /// arrivals not yet subtracted and is the only one updated through Interlocked.
        /// </summary>
        int AwaitingMessages = 0, AwaitingMessagesRecieved = 0;
        public AuthService() :base()
        {
            MSGQueue = new Queue<IntMessage>();
        }

        /// <summary>
        /// The fixed social network entries use External#-prefixed keys, while internal and OAuth2
        /// managers are keyed by the plain service or provider name, so all of them share one key
        /// space.
        /// </summary>
        Dictionary<string, DBManagerBase> DBManagers;

        PelredexInterface PublishInterface;
        protected override async Task Main()
        {
            DBManagerBase db = null;
            AwaitingMessages = 0;
            AwaitingMessagesRecieved = 0;
            PublishInterface = PelredexInterface.PublishInterface(this, "AuthService", attrs: InterfaceAttrs.DirectExchange);
            PublishInterface.MessageReceived += OnMessageReceive;

            DBManagers = new Dictionary<string, DBManagerBase>() {
                { "External#VKontakte", new ExternalDB( "External#VKontakte",   new VKWorker( new AuthObject(AuthTargetType.VKontakte)    ),                                     this, PublishInterface ) },
                { "External#Facebook",  new ExternalDB( "External#Facebook",    new FBWorker(new AuthObject(AuthTargetType.Facebook) ),                                               this, PublishInterface ) }, };

            try
            {
                while (true)
                {
                    if (MSGQueue.Count > 0)
                    {
                        IntMessage msg = MSGQueue.Dequeue();

                        if ((msg as AuthMSG) != null)
                        {
                            // A retranslated message has already been handled, so it is returned
                            // without being dispatched.
                            if ((msg as AuthMSG).retranslate)
                            {
                                msg.SendBack();
                                continue;
                            }

                            db = null;
                            switch ((msg as AuthMSG).target.Type)
                            {
                                // The first message for an unseen service name creates and stores
                                // its InternalDB, and later messages for that name reuse it.
                                case AuthTargetType.Internal:
                                    if (DBManagers.ContainsKey((msg as AuthMSG).target.Service))
                                        db = DBManagers[(msg as AuthMSG).target.Service];
                                    else
                                        DBManagers.Add((msg as AuthMSG).target.Service, 
                                            db = new InternalDB((msg as AuthMSG).target.Service, this, PublishInterface) );
                                        break;

                                case AuthTargetType.VKontakte:
                                    db = DBManagers["External#VKontakte"];
                                    break;

                                case AuthTargetType.Facebook:
                                    db = DBManagers["External#Facebook"];
                                    break;

                                // OAuth2 targets are only looked up here; a provider that is not
                                // registered yet leaves db null, so the message is neither
                                // dispatched nor answered.
                                case AuthTargetType.OAuth2:
                                    if (DBManagers.ContainsKey((msg as AuthMSG).target.Service))
                                        db = DBManagers[(msg as AuthMSG).target.Service];
                                    break;
                            }

                            if (db != null)
                                switch((msg as AuthMSG).action)
                                {
                                    case AuthMSGType.Verify:
                                        db.onVerify(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.LogIn:
                                        db.onLogIn(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.LogOut:
                                        db.onLogOut(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.Registration:
                                        db.onRegistration(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.UnRegistration:
                                        db.onUnRegistration(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.SetPassword:
                                        db.onSetPassword(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.ForcePassword:
                                        db.onForcePassword(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.IsForced:
                                        db.onIsForced(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.IsLogged:
                                        db.onIsLogged(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.UserIdRequest:
                                        db.onUserIdRequest(msg as AuthMSG);
                                        break;
                                    case AuthMSGType.Subscribtion:
                                        db.onSubscribe(msg as AuthMSG);
                                        break;
                                }
                        }
                        else if((msg as OAuthScanMSG) != null)
                        {
                            (msg as OAuthScanMSG).Respond(DBManagers.ContainsKey((msg as OAuthScanMSG).ProviderName));
                        }
                        else if((msg as OAuthRegMsg) != null)
                        {
                            // An existing provider name is answered with a fresh target and keeps
                            // its original worker settings. Only a new name builds an OAuth2Worker
                            // from the message's URLs, credentials and redirect parser.
                            OAuthRegMsg regmsg = msg as OAuthRegMsg;
                            string providerName = regmsg.ProviderName;
                            AuthObject target = new AuthObject(AuthTargetType.OAuth2, providerName);
                            if (DBManagers.ContainsKey(providerName))
                            {
                                regmsg.Respond(target);
                            }
                            else
                            {
                                OAuth2Worker worker = new OAuth2Worker(target, regmsg.redirectParser,
                                    regmsg.OAuthLoginForCodeURL, regmsg.OAuthCodeForTokenURL, regmsg.OAuthRedirectURL,
                                    regmsg.clientId, regmsg.clientSecret, regmsg.useToken, regmsg.miscParams);
                                DBManagers.Add(providerName, new ExternalDB(providerName, worker, this, PublishInterface));
                                regmsg.Respond(new AuthObject(AuthTargetType.OAuth2, providerName));
                            }
                        }
                    }
                    else if (AwaitingMessages > 0)
                    {
                        // Blocks this thread, polling every 10 ms, until a RetranslateMessage call
                        // has landed; Main does not yield to Wait while replies are outstanding.
                        while (System.Threading.Volatile.Read(ref AwaitingMessagesRecieved) <= 0)
                            System.Threading.Thread.Sleep(10);
                        // Exchange takes and clears the arrival count in one step, so an increment
                        // that races this line is kept for the next pass. Example: with
                        // AwaitingMessages at 2, one arrival leaves it at 1, and the loop keeps
                        // waiting for the other.
                        AwaitingMessages -= System.Threading.Interlocked.Exchange(ref AwaitingMessagesRecieved, 0);
                    }

                    // The loop calls Wait only when the queue is empty and nothing is awaited.
                    if (MSGQueue.Count > 0 || AwaitingMessages > 0)
                        continue;

                    await Wait();

                }
            }
            catch
            {
                // Any exception closes the published interface if it is still open, then
                // propagates out of Main.
                if (!PublishInterface.IsClosed)
                    PublishInterface.Close();
                throw;
            }
        }

        /// <summary>
        /// Each call should be matched by one later RetranslateMessage; an unmatched call leaves
        /// Main in its 10 ms polling wait.
        /// </summary>
        internal void AwaitForMessage()
            => AwaitingMessages++;

        /// <summary>
        /// Flags the message and queues it before counting the arrival, so the message is already
        /// in the queue when the polling wait wakes.
        /// </summary>
        internal void RetranslateMessage(AuthMessages.AuthMSG Message)
        {
            Message.retranslate = true;
            MSGQueue.Enqueue(Message);
            System.Threading.Interlocked.Increment(ref AwaitingMessagesRecieved);
        }

        /// <summary>
        /// Called by the interface for each incoming message; it only queues the message and leaves
        /// all handling to Main.
        /// </summary>
        void OnMessageReceive(PelredexInterface sender, EventArgs<IntMessage> e)
        {
            MSGQueue.Enqueue(e.Value);
        }
    }
}
