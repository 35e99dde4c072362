/*
 * Runs a dispatcher service that takes DispatcherMsg requests from a published interface, queues
 * them, and handles them one at a time on the Main loop. The database controller dbC holds users,
 * subscriptions, dialogs and invitations. OnMessageReceive only enqueues; Main drains the queue
 * and switches on the message type to a handler. Most handlers write ResponseStatus and either a
 * result or dbC.GetLastError() into the incoming message and return it with SendBack. They then
 * push notifications through publishInterface.Send, each addressed by putting a mailbox number in
 * subscriptionID. Main must run first, since it creates publishInterface and dbC, and -1 marks a
 * missing id or mailbox throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelredex.InterfaceAPI;
using Pelredex.DispatcherAPI.DispatcherBaseObjects;
using Pelredex.DispatcherAPI.DispatcherDB;
using Pelredex.Subcore;
using System.Threading.Tasks;

namespace Pelredex.DispatcherAPI
{
    /// <summary>
    /// Instances are built with only a name; all wiring to the interface and the controller happens
    /// later in Main.
    /// </summary>
    [Library("PelredexDispatcher")]
    public class DispatcherBase : PelredexService
    {
        /// <summary>
        /// Created in Main and null until then, so every handler and both controller callbacks
        /// depend on Main having run first.
        /// </summary>
        private DispatcherDBController dbC;

        /// <summary>
        /// Set once by the constructor and used as the name the interface is published under.
        /// </summary>
        internal string DispatcherName { get; private set; }

        private PelredexInterface publishInterface;

        /// <summary>
        /// Filled by OnMessageReceive and emptied in FIFO order by Main, so requests are handled in
        /// arrival order and never two at once.
        /// </summary>
        private Queue<DispatcherMsg> messageQueue = new Queue<DispatcherMsg>();

        public DispatcherBase(string dispatcherName)
        {
            DispatcherName = dispatcherName;
        }

        protected override async Task Main()
        {
            // Publishing with NeedSerialize and hooking MessageReceived before the loop starts
            // means messages arriving from here on are queued rather than lost.
            publishInterface = PelredexInterface.PublishInterface(this, DispatcherName, InterfaceAttrs.NeedSerialize);
            publishInterface.MessageReceived += OnMessageReceive;

            // The controller's own login and logoff events are hooked so that sessions it changes
            // internally are also announced to the affected mailbox.
            dbC = new DispatcherDBControllerBase(this);
            dbC.InnerUserIsLogoff += dbC_InnerUserIsLogoff;
            dbC.InnerUserIsLogin += dbC_InnerUserIsLogin;

            // The outer loop never exits: it drains every queued message, then awaits Wait()
            // before checking the queue again.
            while (true)
            {
                while (messageQueue.Count > 0)
                {
                    var msg = messageQueue.Dequeue();

                    // A type with no case here is dequeued and dropped without any reply.
                    switch(msg.Type)
                    {
                        case MessageType.Register:
                            Register(msg);
                            break;
                        case MessageType.LoginByUserName:
                            LoginByUserName(msg);
                            break;
                        case MessageType.LoginByClientId:
                            LoginByClientId(msg);
                            break;
                        case MessageType.Logoff:
                            Logoff(msg);
                            break;
                        case MessageType.UserInfo:
                            UserInfo(msg);
                            break;
                        case MessageType.UserList:
                            UserList(msg);
                            break;
                        case MessageType.UserUpdate:
                            UserUpdate(msg);
                            break;
                        case MessageType.UserSubscribe:
                            UserSubscribe(msg);
                            break;
                        case MessageType.UserUnsubscribe:
                            UserUnsubscribe(msg);
                            break;
                        case MessageType.DialogCreate:
                            DialogCreate(msg);
                            break;
                        case MessageType.DialogActivate:
                            DialogActivate(msg);
                            break;
                        case MessageType.DialogUpdate:
                            DialogUpdate(msg);
                            break;
                        case MessageType.DialogInvite:
                            DialogInvite(msg);
                            break;
                        case MessageType.DialogUserAdd:
                            DialogUserAdd(msg);
                            break;
                        case MessageType.DialogUserRemove:
                            DialogUserRemove(msg);
                            break;
                        case MessageType.DialogRemove:
                            DialogRemove(msg);
                            break;
                        case MessageType.DialogReject:
                            DialogReject(msg);
                            break;
                        case MessageType.Message:
                            Message(msg);
                            break;
                    }
                }

                await Wait();
            }
        }

        /// <summary>
        /// Handles the controller's login event. The mailbox is looked up by client id, with -1 in
        /// the user id slot, and if one exists a LoginByUserName message with the user's id and
        /// name is sent to it. When no mailbox is found nothing is sent. The UserInfo returned
        /// below is read without a null check.
        /// </summary>
        private void dbC_InnerUserIsLogin(int userId, int clientId)
        {
            int mb = dbC.GetUserMailBox(-1, clientId);
            if (mb != -1)
            {
                UserInfo info = dbC.GetUserInfo(userId);

                DispatcherMsg msg = new DispatcherMsg()
                {
                    Type = MessageType.LoginByUserName,
                    UserId = userId,
                    UserName = info.UserName,
                    subscriptionID = mb
                };
                publishInterface.Send(msg);
            }
        }

        /// <summary>
        /// Handles the controller's logoff event. Here the mailbox is looked up by user id instead,
        /// and a Logoff notice goes to it only if found. UpdateUserMailbox(-1, clientId) then runs
        /// for the client whether or not a mailbox existed.
        /// </summary>
        private void dbC_InnerUserIsLogoff(int userId, int clientId)
        {
            int mb = dbC.GetUserMailBox(userId, -1);
            if (mb != -1)
            {
                DispatcherMsg msg = new DispatcherMsg()
                {
                    Type = MessageType.Logoff,
                    UserId = userId,
                    subscriptionID = mb
                };
                publishInterface.Send(msg);
            }

            dbC.UpdateUserMailbox(-1, clientId);
        }

        /// <summary>
        /// Registers the account as Offline, then logs it in as Online with the same name,
        /// password, client and subscription. Either step returning -1 gives Failed with the
        /// controller's last error. Only when both succeed is the reply OK with the user id from
        /// Login. Exactly one reply is sent on every path.
        /// </summary>
        private void Register(DispatcherMsg inMsg)
        {
            var clientId = inMsg.ClientId;

            var user = new DispatcherUser() {
                ClientId = clientId,
                Password = inMsg.Password,
                SubscribtionId = inMsg.subscriptionID,
                UserInfo = new UserInfo() {
                                UserName = inMsg.UserName,
                                Status = DispatcherUserStatus.Offline,
                                Info = inMsg.Info
                            }
            };

            var userId = dbC.Register(user);
            if (userId != -1)
            {
                // This changes the local object only; the Login call below passes Online
                // explicitly.
                user.UserInfo.Status = DispatcherUserStatus.Online;
                userId = dbC.Login(user.UserInfo.UserName,
                                        user.Password,
                                        user.ClientId,
                                        user.SubscribtionId,
                                        DispatcherUserStatus.Online);
                if (userId != -1)
                {
                    inMsg.ResponseStatus = ResponseStatus.OK;
                    inMsg.UserId = userId;
                }
                else
                {
                    inMsg.ResponseStatus = ResponseStatus.Failed;
                    inMsg.Info = dbC.GetLastError();
                }
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
            }

            inMsg.SendBack();
        }

        /// <summary>
        /// Resumes a session from a client id. The controller returns the user name, with null on
        /// failure, which is then resolved to an id through GetUserInfo. A null name and missing
        /// info both reply Failed with the last error.
        /// </summary>
        private void LoginByClientId(DispatcherMsg inMsg)
        {
            var clientId = inMsg.ClientId;

            var userName = dbC.LoginByClientId(clientId,
                                                inMsg.subscriptionID,
                                                DispatcherUserStatus.Online);
            if (userName != null)
            {
                var userId = -1;
                var info = dbC.GetUserInfo(userName);
                userId = info != null ? info.UserId : -1;
                if (userId != -1)
                {
                    inMsg.ResponseStatus = ResponseStatus.OK;
                    inMsg.UserName = userName;
                    inMsg.UserId = userId;
                    inMsg.SendBack();
                }
                else
                {
                    inMsg.ResponseStatus = ResponseStatus.Failed;
                    inMsg.Info = dbC.GetLastError();
                    inMsg.SendBack();
                }
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
                inMsg.SendBack();
            }
        }

        /// <summary>
        /// Password login; the user id the controller returns, -1 on failure, alone decides between
        /// OK and Failed.
        /// </summary>
        private void LoginByUserName(DispatcherMsg inMsg)
        {
            var clientId = inMsg.ClientId;
            var userName = inMsg.UserName;

            var userId = dbC.Login(userName,
                                    inMsg.Password,
                                    clientId,
                                    inMsg.subscriptionID,
                                    DispatcherUserStatus.Online);
            if (userId != -1)
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.UserId = userId;
                inMsg.SendBack();
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
                inMsg.SendBack();
            }
        }

        private void Logoff(DispatcherMsg inMsg)
        {
            var userName = inMsg.UserName;
            var userId = inMsg.UserId;
            var clientId = inMsg.ClientId;

            // Subscriber mailboxes are read before dbC.Logoff is called. On success the reply goes
            // out first, then each of these mailboxes gets a UserUpdate showing the user Offline.
            var subscribersMbs = dbC.GetSubscribersMailBoxes(inMsg.UserId);

            if (dbC.Logoff(clientId, userId, inMsg.subscriptionID, DispatcherUserStatus.Offline))
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.SendBack();
                NotifySubscribers(new UserInfo() { UserId = userId, UserName = userName, Status = DispatcherUserStatus.Offline }, subscribersMbs);
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
                inMsg.SendBack();
            }
        }

        /// <summary>
        /// The lookup goes by name when UserId is -1 and by id otherwise. The UserInfo found
        /// replaces Info in the reply.
        /// </summary>
        private void UserInfo(DispatcherMsg inMsg)
        {
            var userId = inMsg.UserId;
            var userName = inMsg.UserName;

            UserInfo info;
            if (userId == -1)
            {
                info = dbC.GetUserInfo(userName);
            }
            else
            {
                info = dbC.GetUserInfo(userId);
            }

            if (info != null)
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.Info = info;
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
            }
            inMsg.SendBack();
        }

        private void UserList(DispatcherMsg inMsg)
        {
            // Info carries the query kind on the way in and is cast to UserQueryType. The same
            // field is overwritten with the result or the error on the way out.
            var info = dbC.GetUsers((UserQueryType)inMsg.Info, inMsg.UserName);
            if (info != null)
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.Info = info;
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
            }
            inMsg.SendBack();
        }

        private void UserUpdate(DispatcherMsg inMsg)
        {
            var userId = inMsg.UserId;
            var userName = inMsg.UserName;
            var userInfo = inMsg.Info;

            // On success the reply carries Info = null. Subscribers are then sent the user's info
            // as read back from the controller, not the raw update from the request.
            var result = dbC.UpdateUserInfo(userId, userInfo);
            inMsg.ResponseStatus = result ? ResponseStatus.OK : ResponseStatus.Failed;
            inMsg.Info = result ? null : dbC.GetLastError();
            inMsg.SendBack();

            if (result)
                NotifySubscribers(dbC.GetUserInfo(userId), dbC.GetSubscribersMailBoxes(userId));
        }

        /// <summary>
        /// Two request forms. When UserId is set, SenderId and UserId go straight to SubscribeUser
        /// and the request's UserName is passed on. When UserId is -1, the sender's name is found
        /// from SenderId and the subscription is made by the pair of names. A -1 result, including
        /// when the sender's name is not found, replies Failed. Otherwise the sender gets OK and a
        /// UserSubscribe notice is sent to the mailbox number the controller returned.
        /// </summary>
        private void UserSubscribe(DispatcherMsg inMsg)
        {
            var senderClientId = inMsg.SenderId;
            var userInfo = inMsg.Info;

            string userName = null;
            var subscriptionId = -1;

            var subscriberId = inMsg.UserId;
            if (inMsg.UserId != -1)
            {
                userName = inMsg.UserName;
                subscriptionId = dbC.SubscribeUser(senderClientId, subscriberId);
            }
            else
            {
                var info = dbC.GetUserInfo(senderClientId);
                userName = info != null ? info.UserName : null;
                if (userName != null)
                {
                    var subscriberName = inMsg.UserName;
                    subscriptionId = dbC.SubscribeUser(userName,
                                                                subscriberName);
                }
            }

            if (subscriptionId != -1)
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.SendBack();

                DispatcherMsg message = new DispatcherMsg
                {
                    Type = MessageType.UserSubscribe,
                    SenderId = senderClientId,
                    UserName = userName,
                    ResponseStatus = ResponseStatus.None,
                    Info = userInfo,
                    subscriptionID = subscriptionId
                };

                publishInterface.Send(message);
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
                inMsg.SendBack();
            }
        }

        /// <summary>
        /// Mirrors UserSubscribe for removal. A result other than -1 from UnSubscribeUser is both
        /// the success signal and the mailbox the UserUnsubscribe notice is sent to.
        /// </summary>
        private void UserUnsubscribe(DispatcherMsg inMsg)
        {
            var userName = inMsg.UserName;
            var senderId = inMsg.SenderId;
            var userId = inMsg.UserId;
            var userInfo = inMsg.Info;

            var subscriptionId = dbC.UnSubscribeUser(senderId, userId);
            if (subscriptionId != -1)
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.SendBack();

                DispatcherMsg message = new DispatcherMsg
                {
                    Type = MessageType.UserUnsubscribe,
                    UserName = userName,
                    SenderId = senderId,
                    ResponseStatus = ResponseStatus.None,
                    Info = userInfo,
                    subscriptionID = subscriptionId
                };

                publishInterface.Send(message);
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
                inMsg.SendBack();
            }
        }

        /// <summary>
        /// Creates a dialog for the sender and activates it for the sender at once, by passing a
        /// throwaway message to DialogActivate. Only then is the reply sent with the new DialogId.
        /// </summary>
        private void DialogCreate(DispatcherMsg inMsg)
        {
            var dialogId = dbC.AddDialog(inMsg.SenderId);
            if (dialogId != -1)
            {
                var tempMsg = new DispatcherMsg()
                {
                    DialogId = dialogId,
                    SenderId = inMsg.SenderId
                };
                DialogActivate(tempMsg);

                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.DialogId = dialogId;
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
            }
            inMsg.SendBack();
        }

        /// <summary>
        /// The activation result is not checked and no reply is sent, whether this runs from the
        /// queue or from DialogCreate.
        /// </summary>
        private void DialogActivate(DispatcherMsg inMsg)
        {
            dbC.ActivateDialog(inMsg.DialogId, inMsg.SenderId);
        }

        /// <summary>
        /// Resolves the invited user's id and the sender's name. When UserId is -1 both come from
        /// lookups: the invitee by name, the sender by SenderId. Otherwise both are taken from the
        /// request as given. The invitation is saved and forwarded only if both resolve, both
        /// mailboxes exist and the sender is in the dialog. Every other outcome falls through to
        /// Failed with the last error. On success the reply is sent before the invite notice.
        /// </summary>
        private void DialogInvite(DispatcherMsg inMsg)
        {
            string userName;

            var senderClientId = inMsg.SenderId;

            int userId = -1;
            userName = null;
            if (inMsg.UserId == -1)
            {
                var invitedName = inMsg.UserName;
                var info = dbC.GetUserInfo(invitedName);
                userId = info != null ? info.UserId : -1;

                info = dbC.GetUserInfo(senderClientId);
                userName = info != null ? info.UserName : null;
            }
            else
            {
                userId = inMsg.UserId;
                userName = inMsg.UserName;
            }

            if ((userId != -1) && (userName != null))
            {
                var senderMb = dbC.GetUserMailBox(senderClientId, -1);
                var userMb = dbC.GetUserMailBox(userId, -1);
                if (senderMb != -1 && userMb != -1 && dbC.IsUserInDialog(inMsg.DialogId, senderClientId))
                {
                    dbC.SaveInvitation(inMsg.DialogId, senderMb, userMb);
                    var message = new DispatcherMsg
                    {
                        Type = MessageType.DialogInvite,
                        DialogId = inMsg.DialogId,
                        SenderId = senderClientId,
                        UserName = userName,
                        Info = inMsg.Info,
                        subscriptionID = userMb
                    };
                    inMsg.ResponseStatus = ResponseStatus.OK;
                    inMsg.SendBack();
                    publishInterface.Send(message);
                    return;
                }
            }

            inMsg.ResponseStatus = ResponseStatus.Failed;
            inMsg.Info = dbC.GetLastError();
            inMsg.SendBack();
        }

        /// <summary>
        /// Returns silently, with no reply, when the dialog has no user list, UserId is not in it,
        /// or that user has no mailbox. Otherwise it removes the invitation keyed by the sender's
        /// mailbox and forwards a DialogReject to the user's mailbox.
        /// </summary>
        private void DialogReject(DispatcherMsg inMsg)
        {
            var userId = inMsg.UserId;
            var dialogId = inMsg.DialogId;

            var usersId = dbC.GetDialogUsersIds(inMsg.DialogId);
            if ((usersId == null) || (!usersId.Contains(userId)))
                return;

            var mb = dbC.GetUserMailBox(inMsg.UserId, -1);
            if (mb == -1)
                return;

            dbC.RemoveInvitation(dialogId, -1, dbC.GetUserMailBox(inMsg.SenderId, -1));

            var message = new DispatcherMsg
            {
                Type = MessageType.DialogReject,
                SenderId = inMsg.SenderId,
                DialogId = inMsg.DialogId,
                Info = inMsg.Info,
                subscriptionID = mb
            };
            publishInterface.Send(message);
        }

        /// <summary>
        /// Adds the sender to the dialog. The returned collection is the mailboxes to notify, and
        /// null means failure. On success the sender's invitation is cleared and every mailbox gets
        /// a DialogUserAdd naming who joined.
        /// </summary>
        private void DialogUserAdd(DispatcherMsg inMsg)
        {
            var dialogId = inMsg.DialogId;
            var userName = inMsg.UserName;
            var clientId = inMsg.SenderId;

            var usersId = dbC.AddUserToDialog(dialogId, clientId);
            // Read before knowing whether the add worked, but used only on the success path.
            var mb = dbC.GetUserMailBox(clientId, -1);
            if (usersId != null)
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.SendBack();
                dbC.RemoveInvitation(dialogId, -1, mb);

                foreach (var userMb in usersId)
                {
                    var message = new DispatcherMsg
                    {
                        Type = MessageType.DialogUserAdd,
                        DialogId = dialogId,
                        SenderId = clientId,
                        UserName = userName,
                        subscriptionID = userMb
                    };

                    publishInterface.Send(message);
                }
            }
            else
            {
                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
                inMsg.SendBack();
            }
        }

        /// <summary>
        /// Unlike the other handlers, this does not reply with SendBack. A new DialogUserRemove
        /// message carrying OK, or Failed with the error, is addressed to the sender's mailbox. On
        /// success every mailbox returned by RemoveUserFromDialog is also told who left.
        /// </summary>
        private void DialogUserRemove(DispatcherMsg inMsg)
        {
            var userName = inMsg.UserName;
            var senderId = inMsg.SenderId;
            var dialogId = inMsg.DialogId;

            var usersId = dbC.RemoveUserFromDialog(dialogId, senderId);
            var message = new DispatcherMsg
            {
                Type = MessageType.DialogUserRemove,
                DialogId = dialogId
            };
            if (usersId != null)
            {
                message.ResponseStatus = ResponseStatus.OK;
                message.subscriptionID = dbC.GetUserMailBox(senderId, -1);
                publishInterface.Send(message);

                foreach (var userMb in usersId)
                {
                    var msg = new DispatcherMsg
                    {
                        Type = MessageType.DialogUserRemove,
                        DialogId = dialogId,
                        SenderId = inMsg.SenderId,
                        UserName = userName,
                        subscriptionID = userMb
                    };

                    publishInterface.Send(msg);
                }
            }
            else
            {
                message.ResponseStatus = ResponseStatus.Failed;
                message.Info = dbC.GetLastError();
                message.subscriptionID = dbC.GetUserMailBox(senderId, -1);
                publishInterface.Send(message);
            }
        }

        /// <summary>
        /// Pending invitees are notified and all invitations cleared before the dialog is removed,
        /// so invitees are told even if removal then fails. A null result whose error type is
        /// OneUserInDialog is still answered OK, but no member notices go out. Any other null
        /// replies Failed.
        /// </summary>
        private void DialogRemove(DispatcherMsg inMsg)
        {
            var dialogId = inMsg.DialogId;
            var senderId = inMsg.SenderId;

            var mb = dbC.GetUserMailBox(senderId, -1);

            var inviteMbs = dbC.GetInvitations(dialogId, mb);
            if (!inviteMbs.IsNullOrEmpty())
            {
                foreach(var invMb in inviteMbs)
                {
                    var message = new DispatcherMsg
                    {
                        Type = MessageType.DialogRemove,
                        DialogId = dialogId,
                        subscriptionID = invMb
                    };
                    publishInterface.Send(message);
                }
            }

            dbC.RemoveAllInvitations(dialogId);

            var usersId = dbC.RemoveDialog(dialogId, senderId);
            if (usersId != null)
            {
                inMsg.ResponseStatus = ResponseStatus.OK;
                inMsg.SendBack();

                foreach (var userMb in usersId)
                {
                    var message = new DispatcherMsg
                    {
                        Type = MessageType.DialogRemove,
                        DialogId = dialogId,
                        subscriptionID = userMb
                    };
                    publishInterface.Send(message);
                }
            }
            else
            {
                // usersId is already null on this branch, so the outcome depends only on the error
                // type.
                if ((usersId == null) && (dbC.GetLastError().ErrorType == ErrorType.OneUserInDialog))
                {
                    inMsg.ResponseStatus = ResponseStatus.OK;
                    inMsg.SendBack();
                    return;
                }

                inMsg.ResponseStatus = ResponseStatus.Failed;
                inMsg.Info = dbC.GetLastError();
                inMsg.SendBack();
            }
        }

        /// <summary>
        /// On success each mailbox from GetDialogUsersMailBoxes gets a DialogUpdate with status
        /// Active and the request's Info.
        /// </summary>
        private void DialogUpdate(DispatcherMsg inMsg)
        {
            var inUserId = inMsg.UserId;
            var dialogId = inMsg.DialogId;
            var dialogInfo = inMsg.Info;

            var result = dbC.UpdateDialogInfo(dialogId, inUserId, dialogInfo);
            inMsg.ResponseStatus = result ? ResponseStatus.OK : ResponseStatus.Failed;
            inMsg.Info = result ? null : dbC.GetLastError();
            inMsg.SendBack();

            if (result)
                NotifyDialogUsers(new DialogInfo() { DialogId = dialogId,
                                                    DialogStatus = DialogStatus.Active,
                                                    Info = dialogInfo},
                                                    dbC.GetDialogUsersMailBoxes(dialogId));
        }

        /// <summary>
        /// Relays a chat message to the dialog's members other than the sender, and never replies
        /// to the sender. A null member list, or a dialog whose only mailbox is the sender's, sends
        /// nothing.
        /// </summary>
        private void Message(DispatcherMsg inMsg)
        {
            var usersMb = dbC.GetDialogUsersMailBoxes(inMsg.DialogId);
            if (usersMb != null)
            {
                // Exclude sender
                usersMb = usersMb.Where((t) => { return t != dbC.GetUserMailBox(inMsg.SenderId, -1); });
                // The Where filter is lazy, so Count() enumerates it once and the foreach again.
                // The sender's mailbox is therefore looked up for each element on each pass.
                if (usersMb.Count() == 0)
                    return;

                foreach (var userMb in usersMb)
                {
                    // Each copy keeps the request's Type and sender fields and changes only
                    // subscriptionID.
                    var message = new DispatcherMsg
                    {
                        Info = inMsg.Info,
                        SenderId = inMsg.SenderId,
                        DialogId = inMsg.DialogId,
                        Type = inMsg.Type,
                        UserName = inMsg.UserName,
                        UserId = inMsg.UserId,
                        subscriptionID = userMb
                    };
                    publishInterface.Send(message);
                }
            }
        }

        /// <summary>
        /// Sends one UserUpdate per subscriber mailbox; a null list sends nothing.
        /// </summary>
        private void NotifySubscribers(UserInfo userInfo, IEnumerable<int> userSubscribers)
        {
            if (userSubscribers != null)
            {
                foreach (var subscriber in userSubscribers)
                {
                    DispatcherMsg msg = new DispatcherMsg()
                    {
                        Type = MessageType.UserUpdate,
                        Info = userInfo,
                        subscriptionID = subscriber
                    };
                    publishInterface.Send(msg);
                }
            }
        }

        /// <summary>
        /// Same fan-out as NotifySubscribers, but with DialogUpdate messages.
        /// </summary>
        private void NotifyDialogUsers(DialogInfo info, IEnumerable<int> users)
        {
            if (users != null)
            {
                foreach (var user in users)
                {
                    DispatcherMsg msg = new DispatcherMsg()
                    {
                        Type = MessageType.DialogUpdate,
                        Info = info,
                        subscriptionID = user
                    };
                    publishInterface.Send(msg);
                }
            }
        }

        /// <summary>
        /// Runs when the interface raises MessageReceived and only queues, leaving all handling to
        /// Main. A message that is not a DispatcherMsg is dropped.
        /// </summary>
        public void OnMessageReceive(PelredexInterface sender, EventArgs<IntMessage> e)
        {
            var msg = e.Value as DispatcherMsg;
            if (msg != null)
                messageQueue.Enqueue(msg);
        }
    }
}
