/*
 * Client side of a user and dialog dispatcher. Each public call builds a DisBase.DispatcherMsg and
 * passes it to the inherited subscribeInterface. Ask is used when the reply decides the result,
 * and Send is used when no reply is awaited. Messages pushed by the dispatcher arrive through
 * ProccessMessage, which turns each message type into one of the public events. The signed-in
 * user's name and id are shared state: Register, Login and login or logoff notifications fill
 * them, and later requests stamp them into the message as the caller. A failed Ask stores the
 * reply's payload in _lastError, and the method returns false, -1, null or an empty list.
 */
using System;
using System.Collections.Generic;
using Pelredex.InterfaceAPI;
using DisBase = Pelredex.DispatcherAPI.DispatcherBaseObjects;
using Pelredex.Subcore;
using System.Xml.Serialization;

namespace Pelredex.DispatcherAPI
{
    [APIRestricts(APITargets.PELREDEX_DEVELOPING)]
    public class DispatcherAPI : BaseAPI
    {
        /// <summary>
        /// Set by Register, both explicit Login overloads and a LoginByUserName notification. A
        /// Logoff notification resets it to the empty string. It is null until first assigned.
        /// </summary>
        public string UserName { get; private set; }
        /// <summary>
        /// Holds the id from the dispatcher's reply. A Logoff notification resets it to -1. Before
        /// any login it keeps the int default of 0.
        /// </summary>
        public int UserId { get; private set; }
        /// <summary>
        /// Fixed password used by the overloads that take no password, so an account made by
        /// Register(userName, info) is reached again by Login(userName) or AutoLogin(userName,
        /// info).
        /// </summary>
        private const string Password = "Password";
        /// <summary>
        /// Overwritten by every failed Ask reply and never cleared on success, so it may describe
        /// an earlier failure; read it right after a call returns its failure value.
        /// </summary>
        public ErrorInfo _lastError;


        /// <summary>
        /// These events are raised only from ProccessMessage, within the MessageReceived callback,
        /// each with the fields of the pushed message that its case picks.
        /// </summary>
        public event UserIsLogoffEvent UserIsLogoff;
        public event UserIsLoginEvent UserIsLogin;
        public event MessageEvent MessageRecieve;
        public event UserInfoEvent UserUpdate;
        public event UserEvent UserSubscribe;
        public event UserEvent UserUnsubscribe;
        public event DialogInviteEvent DialogInvite;
        public event DialogInviteEvent DialogReject;
        public event DialogUserEvent DialogUserAdd;
        public event DialogUserEvent DialogUserRemove;
        public event DialogEvent DialogRemove;


        /// <summary>
        /// Hooking ProccessMessage here means pushed dispatcher messages reach the events from
        /// construction on, before any login.
        /// </summary>
        public DispatcherAPI(MApp app, string boxName)
            : base(app, boxName)
        {
            subscribeInterface.MessageReceived += ProccessMessage;
        }

        /// <summary>
        /// Messages that are not DispatcherMsg are dropped. Types with no case here, such as
        /// DialogUpdate or DialogCreate, fall through the switch and do nothing.
        /// </summary>
        internal void ProccessMessage(PelredexInterface sender, System.EventArgs<IntMessage> e)
        {
            DisBase.DispatcherMsg msg = e.Value as DisBase.DispatcherMsg;
            if (msg != null)
            {
                switch (msg.Type)
                {
                    case DisBase.MessageType.Logoff:
                        // The local reset sits inside the handler check, so with no UserIsLogoff
                        // subscriber UserName and UserId keep their values after a logoff
                        // notification.
                        if (UserIsLogoff != null)
                        {
                            UserName = "";  //  уведоляю оболочку, 
                            UserId = -1;    // что я оффнулся
                            UserIsLogoff.Invoke(msg.UserId);
                        }
                        break;
                    case DisBase.MessageType.LoginByUserName:
                        // As with logoff, UserName and UserId are taken from the notification only
                        // when a UserIsLogin handler is attached.
                        if (UserIsLogin != null)
                        {
                            UserName = msg.UserName;    //  инициилизирую ID and name
                            UserId = msg.UserId;
                            UserIsLogin.Invoke(msg.UserId, msg.UserName);
                        }
                        break;
                    case DisBase.MessageType.Message:
                        if (MessageRecieve != null)
                        {
                            // Arguments are the dialog id, the sending user's id and the payload,
                            // passed on untouched.
                            MessageRecieve.Invoke(msg.DialogId, msg.SenderId, msg.Info);
                        }
                        break;
                    case DisBase.MessageType.UserUpdate:
                    //Info type UserInfo
                        if (UserUpdate != null)
                        {
                            // A plain cast: a null Info reaches the handler as null, while a
                            // payload of another type throws InvalidCastException inside the
                            // callback.
                            UserUpdate.Invoke((UserInfo)msg.Info);
                        }
                        break;
                    case DisBase.MessageType.UserSubscribe:
                        if (UserSubscribe != null)
                        {
                            // UserSubscribe and UserUnsubscribe pass the subscribing user's id and
                            // the payload that user sent with SubscribeToUser or
                            // UnsubscribeFromUser.
                            UserSubscribe.Invoke(msg.SenderId, msg.Info);
                        }
                        break;
                    case DisBase.MessageType.UserUnsubscribe:
                        if (UserUnsubscribe != null)
                        {
                            UserUnsubscribe.Invoke(msg.SenderId, msg.Info);
                        }
                        break;
                    case DisBase.MessageType.DialogInvite:
                        if (DialogInvite != null)
                        {
                            DialogInvite.Invoke(msg.DialogId, msg.SenderId, msg.Info);
                        }
                        break;
                    case DisBase.MessageType.DialogReject:
                        if (DialogReject != null)
                        {
                            DialogReject.Invoke(msg.DialogId, msg.SenderId, msg.Info);
                        }
                        break;
                    case DisBase.MessageType.DialogUserAdd:
                        if (DialogUserAdd != null)
                        {
                            // Add and remove notifications carry no payload, only the dialog and
                            // the user who joined or left.
                            DialogUserAdd.Invoke(msg.DialogId, msg.SenderId);
                        }
                        break;
                    case DisBase.MessageType.DialogUserRemove:
                        if (DialogUserRemove != null)
                        {
                            DialogUserRemove.Invoke(msg.DialogId, msg.SenderId);
                        }
                        break;
                    case DisBase.MessageType.DialogRemove:
                        if (DialogRemove != null)
                        {
                            // Removal passes the dialog id and payload but no sender id.
                            DialogRemove.Invoke(msg.DialogId, msg.Info);
                        }
                        break;
                }
            }
        }

        #region REGISTER

        /// <summary>
        /// On an OK reply the name passed in and the id assigned by the dispatcher become the
        /// current user. On any other status, the reply's Info is cast to ErrorInfo and the method
        /// returns false without touching UserName or UserId.
        /// </summary>
        public bool Register(string userName, string password, object info)
        {
            DisBase.DispatcherMsg regMsg = new DisBase.DispatcherMsg();
            regMsg.Type = DisBase.MessageType.Register;
            // Every registration and login request also carries App.ClientID, narrowed to int.
            // Login() relies on that id alone to find the user.
            regMsg.ClientId = (int)App.ClientID;
            regMsg.UserName = userName;
            regMsg.Password = password;
            regMsg.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(regMsg) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                UserName = userName;
                UserId = msg.UserId;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }

            return true;
        }

        public bool Register(string userName, object info)
        {
            return Register(userName, Password, info);
        }

        #endregion

        #region LOGIN

        /// <summary>
        /// Logs in by client id only, taking both name and id from the reply. The explicit overload
        /// instead keeps the name the caller passed.
        /// </summary>
        public bool Login()
        {
            // An empty name is the state a Logoff notification leaves, and then false comes back
            // without a request and without touching _lastError. A null UserName, from before any
            // login, passes the check.
            if (UserName == "")
                return false;
            DisBase.DispatcherMsg regMsg = new DisBase.DispatcherMsg();
            regMsg.Type = DisBase.MessageType.LoginByClientId;
            regMsg.ClientId = (int)App.ClientID;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(regMsg) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                UserName = msg.UserName;
                UserId = msg.UserId;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same reply handling as Register, but with the LoginByUserName type. On success the local
        /// name is the argument, not a name echoed by the dispatcher.
        /// </summary>
        public bool Login(string userName, string password)
        {
            DisBase.DispatcherMsg regMsg = new DisBase.DispatcherMsg();
            regMsg.Type = DisBase.MessageType.LoginByUserName;
            regMsg.ClientId = (int)App.ClientID;
            regMsg.UserName = userName;
            regMsg.Password = password;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(regMsg) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                UserName = userName;
                UserId = msg.UserId;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }

            return true;
        }

        public bool Login(string userName)
        {
            return Login(userName, Password);
        }

        #endregion

        /// <summary>
        /// The || short-circuits, so Register runs only when Login fails. For example, if the name
        /// is unknown, Login returns false, Register creates the account and AutoLogin returns
        /// true. If both fail, _lastError holds Register's error.
        /// </summary>
        public bool AutoLogin(string name, string password, object info)
        {
            return Login(name, password) || Register(name, password, info);
        }
        public bool AutoLogin(string userName, object info)
        {
            return AutoLogin(userName, Password, info);
        }

        /// <summary>
        /// Sends the current id and name. A successful reply changes no local state; UserName and
        /// UserId are reset only by a Logoff notification reaching ProccessMessage with a handler
        /// attached.
        /// </summary>
        public bool Logoff()
        {
            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.Logoff;
            logoffMessage.ClientId = (int)App.ClientID;
            logoffMessage.UserId = UserId;
            logoffMessage.UserName = UserName;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lookup by name: UserId -1 marks the id as unused. The reply's Info is cast to UserInfo,
        /// and null is returned on failure.
        /// </summary>
        public UserInfo GetUserInfo(string userName)
        {
            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.UserInfo;
            logoffMessage.UserName = userName;
            logoffMessage.UserId = -1;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return (UserInfo)msg.Info;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return null;
            }
        }

        /// <summary>
        /// Lookup by id: here UserName carries the caller's own name, not the target's.
        /// </summary>
        public UserInfo GetUserInfo(int userId)
        {
            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.UserInfo;
            logoffMessage.UserName = UserName;
            logoffMessage.UserId = userId;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return (UserInfo)msg.Info;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return null;
            }

        }

        #region INFO
        /// <summary>
        /// Same empty-name guard as Login(). The caller's own id and name go with the new info, and
        /// the dispatcher later pushes UserUpdate notifications that ProccessMessage casts to
        /// UserInfo.
        /// </summary>
        public bool UpdateUserInfo(object info)
        {
            if (UserName == "")
                return false;

            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.UserUpdate;
            logoffMessage.UserId = UserId;
            logoffMessage.UserName = UserName;
            logoffMessage.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }

        /// <summary>
        /// SenderId is the caller and UserId the target, while UserName is the caller's own name.
        /// The by-name overload below uses UserName for the target instead.
        /// </summary>
        public bool SubscribeToUser(int userId, object info)
        {
            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.UserSubscribe;
            logoffMessage.SenderId = UserId;
            logoffMessage.UserName = UserName;
            logoffMessage.UserId = userId;
            logoffMessage.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }

        /// <summary>
        /// Target is chosen by name, with UserId -1 so the dispatcher goes by the name.
        /// </summary>
        public bool SubscribeToUser(string userName, object info)
        {
            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.UserSubscribe;
            logoffMessage.SenderId = UserId;
            logoffMessage.UserName = userName;
            logoffMessage.UserId = -1;
            logoffMessage.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }

        /// <summary>
        /// Mirrors SubscribeToUser by id, with the UserUnsubscribe type.
        /// </summary>
        public bool UnsubscribeFromUser(int userId, object info)
        {
            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.UserUnsubscribe;
            logoffMessage.SenderId = UserId;
            logoffMessage.UserName = UserName;
            logoffMessage.UserId = userId;
            logoffMessage.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Makes two requests: CreateDialog and then the invite. For example, a new dialog 7 with
        /// an accepted invite returns 7. A refused invite returns -1, and dialog 7 stays created
        /// with no call here to remove it.
        /// </summary>
        public int InviteUser(int userId, object info)
        {
            // -1 means that the dialog could not be created or the invite failed; _lastError
            // then holds the error.
            int dialogId = CreateDialog();

            if (dialogId != -1)
            {
                dialogId = InviteUser(dialogId, userId, info);
            }
            return dialogId;
        }

        /// <summary>
        /// Returns the dialogId passed in on success, so the result of the one-argument overloads
        /// is the dialog the user was invited to.
        /// </summary>
        public int InviteUser(int dialogId, int userId, object info)
        {
            DisBase.DispatcherMsg inviteMessage = new DisBase.DispatcherMsg();
            inviteMessage.Type = DisBase.MessageType.DialogInvite;
            inviteMessage.SenderId = UserId;
            // As in the other by-id requests, UserName carries the caller's own name.
            inviteMessage.UserName = UserName;
            inviteMessage.UserId = userId;
            inviteMessage.DialogId = dialogId;
            inviteMessage.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(inviteMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return dialogId;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return -1;
            }

        }

        /// <summary>
        /// Sent with Send, so no reply is read, nothing is returned and _lastError is left
        /// unchanged. Unlike most requests, UserName is not filled in.
        /// </summary>
        public void RejectInvitation(int dialogId, int userId, object info)
        {
            DisBase.DispatcherMsg rejectMessage = new DisBase.DispatcherMsg();
            rejectMessage.Type= DisBase.MessageType.DialogReject;
            rejectMessage.SenderId = UserId;
            rejectMessage.UserId = userId;
            rejectMessage.DialogId = dialogId;
            rejectMessage.Info = info;

            subscribeInterface.Send(rejectMessage);
        }

        /// <summary>
        /// By-name counterpart of InviteUser(int, object), with the same two requests and -1
        /// results.
        /// </summary>
        public int InviteUser(string userName, object info)
        {
            // As above, -1 when the dialog could not be created or the invite failed.
            int dialogId = CreateDialog();

            if (dialogId != -1)
            {
                dialogId = InviteUser(dialogId, userName, info);
            }
            return dialogId;
        }

        /// <summary>
        /// UserName names the invitee here, and UserId -1 tells the dispatcher to go by the name.
        /// </summary>
        public int InviteUser(int dialogId, string userName, object info)
        {
            DisBase.DispatcherMsg inviteMessage = new DisBase.DispatcherMsg();
            inviteMessage.Type = DisBase.MessageType.DialogInvite;
            inviteMessage.SenderId = UserId;
            inviteMessage.UserName = userName;
            inviteMessage.UserId = -1;
            inviteMessage.DialogId = dialogId;
            inviteMessage.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(inviteMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return dialogId;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return -1;
            }

        }

        /// <summary>
        /// Joins with the DialogUserAdd type, the same type the dispatcher pushes to other members,
        /// where ProccessMessage raises DialogUserAdd.
        /// </summary>
        public bool JoinDialog(int dialogId)
        {
            DisBase.DispatcherMsg joinMessage = new DisBase.DispatcherMsg();
            joinMessage.Type = DisBase.MessageType.DialogUserAdd;
            joinMessage.SenderId = UserId;
            joinMessage.UserName = UserName;
            joinMessage.DialogId = dialogId;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(joinMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }

        /// <summary>
        /// Leaving is sent with Send, so the caller learns nothing about whether it took effect.
        /// </summary>
        public void RemoveFromDialog(int dialogId)
        {
            DisBase.DispatcherMsg removeMessage = new DisBase.DispatcherMsg();
            removeMessage.Type = DisBase.MessageType.DialogUserRemove;
            removeMessage.SenderId = UserId;
            removeMessage.UserName = UserName;
            removeMessage.DialogId = dialogId;

            subscribeInterface.Send(removeMessage);
        }

        /// <summary>
        /// Unlike leaving, removing a whole dialog waits for the reply and reports failure through
        /// _lastError.
        /// </summary>
        public bool RemoveDialog(int dialogId)
        {
            DisBase.DispatcherMsg removeMessage = new DisBase.DispatcherMsg();
            removeMessage.Type = DisBase.MessageType.DialogRemove;
            removeMessage.SenderId = UserId;
            removeMessage.DialogId = dialogId;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(removeMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }

        /// <summary>
        /// Unlike the other dialog requests, the caller's id goes in UserId rather than SenderId.
        /// DialogUpdate has no case in ProccessMessage, so no event follows from it here.
        /// </summary>
        public bool UpdateDialogInfo(int dialogId, object info)
        {
            DisBase.DispatcherMsg updateMessage = new DisBase.DispatcherMsg();
            updateMessage.Type = DisBase.MessageType.DialogUpdate;
            updateMessage.UserId = UserId;
            updateMessage.UserName = UserName;
            updateMessage.DialogId = dialogId;
            updateMessage.Info = info;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(updateMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }

        /// <summary>
        /// A null message is silently dropped. Any other message is sent with Send, so there is no
        /// delivery result and no error record.
        /// </summary>
        public void SendMessage(int dialogId, object message)
        {
            if (message != null)
            {
                DisBase.DispatcherMsg msgMessage = new DisBase.DispatcherMsg();
                msgMessage.Type = DisBase.MessageType.Message;
                msgMessage.DialogId = dialogId;
                msgMessage.SenderId = UserId;
                msgMessage.Info = message;

                subscribeInterface.Send(msgMessage);
            }
        }

        /// <summary>
        /// The query kind travels in Info. An OK reply with null Info and a failed reply both give
        /// an empty list, and only the failure writes _lastError.
        /// </summary>
        public List<UserInfo> GetUserList(UserQueryType type)
        {
            DisBase.DispatcherMsg logoffMessage = new DisBase.DispatcherMsg();
            logoffMessage.Type = DisBase.MessageType.UserList;
            logoffMessage.SenderId = UserId;
            logoffMessage.UserName = UserName;
            logoffMessage.Info = type;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(logoffMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                if (msg.Info == null)
                    return new List<UserInfo>();
                return (List<UserInfo>)msg.Info;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return new List<UserInfo>();
            }
        }

        /// <summary>
        /// Returns the dispatcher's new dialog id from the reply's DialogId, or -1 with _lastError
        /// set. The InviteUser overloads without a dialog id check for that -1 before inviting.
        /// </summary>
        private int CreateDialog()
        {
            DisBase.DispatcherMsg createDialogMessage = new DisBase.DispatcherMsg();
            createDialogMessage.Type = DisBase.MessageType.DialogCreate;
            createDialogMessage.SenderId = UserId;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(createDialogMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return msg.DialogId;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return -1;
            }
        }

        /// <summary>
        /// Asks the dispatcher to activate a dialog on the caller's behalf, returning true only on
        /// an OK reply.
        /// </summary>
        private bool ActivateDialog(int dialogId)
        {
            DisBase.DispatcherMsg activateDialogMessage = new DisBase.DispatcherMsg();
            activateDialogMessage.Type = DisBase.MessageType.DialogActivate;
            activateDialogMessage.SenderId = UserId;
            activateDialogMessage.DialogId = dialogId;

            DisBase.DispatcherMsg msg = subscribeInterface.Ask(activateDialogMessage) as DisBase.DispatcherMsg;

            if (msg.ResponseStatus == DisBase.ResponseStatus.OK)
            {
                return true;
            }
            else
            {
                _lastError = (ErrorInfo)msg.Info;
                return false;
            }
        }
    }
}
