/*
 * Wraps a request/response messaging channel inherited from BaseAPI into a client-side API for
 * user accounts, subscriptions, invitations, dialogs and chat messages. Each operation fills a
 * DispatcherMsg and passes it to subscribeInterface. Ask is used when the caller needs the reply's
 * ResponseStatus, and Send is used when no reply is awaited. A non-OK reply has its Info stored in
 * _lastError, and the method then returns false, -1, null or an empty list. Notifications pushed
 * from the other side enter through ProccessMessage, which turns them into the matching events.
 * UserName and UserId hold the session identity that most requests stamp into SenderId or UserId,
 * so a login or registration should come before the other calls.
 */
using System;
using System.Collections.Generic;

namespace Pelredex.DispatcherAPI
{
    using Subcore;
    using InterfaceAPI;
    using DispatcherBaseObjects;

    /// <summary>
    /// Client facade over the dispatcher. All state is the session pair UserName/UserId plus
    /// _lastError, and every outgoing call goes through the subscribeInterface provided by the base
    /// class.
    /// </summary>
    [APIRestricts(APITargets.Modules)]
    public class DispatcherSAPI:BaseAPI
    {
        #region Fields

        /// <summary>
        /// Password sent by the Register, Login and AutoLogin overloads that take no password
        /// argument, so every such call sends this same value.
        /// </summary>
        const string Password = "Password";

        /// <summary>
        /// Последняя возникшая ошибка
        /// </summary>
        public ErrorInfo _lastError;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised from ProccessMessage when a Logoff notification arrives, with the user id carried
        /// in that message.
        /// </summary>
        public event UserIsLogoffEvent UserIsLogoff;
        /// <summary>
        /// Raised only for a pushed LoginByUserName message, after UserName and UserId have been
        /// replaced with the message's values.
        /// </summary>
        public event UserIsLoginEvent UserIsLogin;
        /// <summary>
        /// Arguments are the dialog id, the sender's id and the message payload, taken straight
        /// from the incoming DispatcherMsg.
        /// </summary>
        public event MessageEvent MessageRecieve;
        /// <summary>
        /// Carries message.Info cast to UserInfo, so the pushed payload must be a UserInfo or null.
        /// </summary>
        public event UserInfoEvent UserUpdate;
        /// <summary>
        /// Shared delegate type with UserUnsubscribe: both pass the SenderId of the notification
        /// and its Info payload.
        /// </summary>
        public event UserEvent UserSubscribe;
        public event UserEvent UserUnsubscribe;
        /// <summary>
        /// DialogInvite and DialogReject share one delegate type and get dialog id, sender id and
        /// Info in that order.
        /// </summary>
        public event DialogInviteEvent DialogInvite;
        public event DialogInviteEvent DialogReject;
        /// <summary>
        /// Join and leave notifications carry only the dialog id and the sender id, with no
        /// payload.
        /// </summary>
        public event DialogUserEvent DialogUserAdd;
        public event DialogUserEvent DialogUserRemove;
        /// <summary>
        /// Gets the removed dialog's id and the notification's Info.
        /// </summary>
        public event DialogEvent DialogRemove;

        #endregion Events

        #region Properties

        /// <summary>
        /// Set by a successful Register or Login and by a pushed LoginByUserName. A pushed Logoff
        /// resets them to "" and -1 when a logoff handler is attached. Before any of these, the
        /// property defaults leave UserName null and UserId 0.
        /// </summary>
        public string UserName { get; private set; }
        public int UserId { get; private set; }

        #endregion Properties

        /// <summary>
        /// Hooks ProccessMessage to the channel's MessageReceived in the constructor, so
        /// notifications are turned into events from the moment the object exists.
        /// </summary>
        public DispatcherSAPI(MApp app, string boxName) :
            base(app, boxName)
        {
            subscribeInterface.MessageReceived += ProccessMessage;
        }
        /// <summary>
        /// Dispatches pushed messages by Type. Anything that is not a DispatcherMsg fails the
        /// as-cast and is ignored. Each event is raised only when it has at least one handler.
        /// </summary>
        internal void ProccessMessage(PelredexInterface sender, EventArgs<IntMessage> e)
        {
            DispatcherMsg message = e.Value as DispatcherMsg;
            if (message != null)
                switch (message.Type)
                {
                    // These types are the ones this class sends with Ask, so a pushed message of
                    // any of them raises nothing here.
                    case MessageType.LoginByClientId:
                    case MessageType.Register:
                    case MessageType.UserInfo:
                    case MessageType.UserList:
                    case MessageType.DialogCreate:
                    case MessageType.DialogActivate:
                    case MessageType.DialogUpdate:
                        break;
                    case MessageType.Logoff:
                        // UserName and UserId are reset only inside this handler check. With no
                        // UserIsLogoff subscriber, a Logoff notification leaves the session values
                        // unchanged.
                        if (UserIsLogoff != null)
                        {
                            UserName = "";
                            // -1 matches the value the lookup requests below send in UserId when
                            // no id applies.
                            UserId = -1;
                            // The id passed on comes from the message, not from the UserId
                            // property that was just reset.
                            UserIsLogoff(message.UserId);

                        }
                        break;
                    case MessageType.Message:
                        if (MessageRecieve != null)
                            MessageRecieve(message.DialogId, message.SenderId, message.Info);
                        break;
                    case MessageType.UserUpdate:
                        if (UserUpdate != null)
                            UserUpdate((UserInfo)message.Info);
                        break;
                    case MessageType.UserSubscribe:
                        if (UserSubscribe != null)
                            UserSubscribe(message.SenderId, message.Info);
                        break;
                    case MessageType.UserUnsubscribe:
                        if (UserUnsubscribe != null)
                            UserUnsubscribe(message.SenderId, message.Info);
                        break;
                    case MessageType.DialogInvite:
                        if (DialogInvite != null)
                            DialogInvite(message.DialogId, message.SenderId, message.Info);
                        break;
                    case MessageType.DialogReject:
                        if (DialogReject != null)
                            DialogReject(message.DialogId, message.SenderId, message.Info);
                        break;
                    case MessageType.DialogUserAdd:
                        if (DialogUserAdd != null)
                            DialogUserAdd(message.DialogId, message.SenderId);
                        break;
                    case MessageType.DialogUserRemove:
                        if (DialogUserRemove != null)
                            DialogUserRemove(message.DialogId, message.SenderId);
                        break;
                    case MessageType.DialogRemove:
                        if (DialogRemove != null)
                            DialogRemove(message.DialogId, message.Info);
                        break;
                    // A pushed LoginByUserName adopts the name and id from the message, but only
                    // when UserIsLogin has a handler. Otherwise the session values stay as they
                    // were.
                    case MessageType.LoginByUserName:
                        if (UserIsLogin != null)
                        {
                            UserName = message.UserName;
                            UserId = message.UserId;
                            UserIsLogin(message.UserId, message.UserName);
                        }
                        break;
                }
        }

        #region Методы управления юзером

        #region Авторизация/регистрация/выход

        /// <summary>
        /// Зарегистрировать Юзера
        /// </summary>
        /// <param name="userName">Имя юзера</param>
        /// <param name="password">Пароль</param>
        /// <param name="info">Доп. информация</param>
        /// <returns>Ответ сервера</returns>
        public bool Register(string userName, string password, object info)
        {
            // Registration carries this client's id, narrowed from App.ClientID with an int cast,
            // together with the credentials and the optional profile data in Info.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.Register,
                ClientId = (int)App.ClientID,
                UserName = userName,
                Password = password,
                Info = info,
            };

            // Ask waits for the reply; the as-cast gives null if the reply is not a DispatcherMsg.
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            // On a non-OK status, the reply's Info is expected to be an ErrorInfo, which becomes
            // _lastError.
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                // The name is kept from the argument, while the id comes from the reply, since
                // only the dispatcher assigns ids.
                this.UserName = userName;
                this.UserId = Response.UserId;
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;
        }

        /// <summary>
        /// Зарегистрировать Юзера
        /// </summary>
        /// <param name="userName">Имя юзера</param>
        /// <param name="info">Доп. информация</param>
        /// <returns>Ответ сервера</returns>
        public bool Register(string userName, object info)
        {
            // Registers with the shared default Password constant, so a later Login(userName) or
            // AutoLogin(userName, info) with the same name sends the matching password.
            return Register(userName, Password, info);
        }

        /// <summary>
        /// Вход в систему
        /// </summary>
        /// <returns>Результат Входа</returns>
        public bool Login()
        {
            // Re-login by client id alone. It returns false without any request only when UserName
            // is exactly "", the value a handled Logoff notification sets. The initial null passes
            // this check.
            if (UserName == "") return false;
            // No credentials are sent; the dispatcher is asked to identify the user from ClientId
            // alone.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.LoginByClientId,
                ClientId = (int)App.ClientID,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                // Both name and id are taken from the reply, because this request carried neither.
                this.UserName = Response.UserName;
                this.UserId = Response.UserId;
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;


        }

        /// <summary>
        /// Вход в систему
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <returns>Результат Входа</returns>
        public bool Login(string userName, string password)
        {
            // Name/password login. The same message type also arrives as a notification in
            // ProccessMessage.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.LoginByUserName,
                ClientId = (int)App.ClientID,
                UserName = userName,
                Password = password,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                // On success, the name comes from the argument and the id from the reply, as in
                // Register.
                this.UserName = userName;
                this.UserId = Response.UserId;
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;


        }

        /// <summary>
        /// Вход в систему
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <returns>Результат Входа</returns>
        public bool Login(string userName)
        {
            // Uses the default Password constant, pairing with Register(userName, info).
            return Login(userName, Password);
        }

        /// <summary>
        /// Попробовать Войти, а в случае неудачи Зарегистрироваться
        /// </summary>
        /// <param name="name">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <param name="info">Доп. информация такая как Ник, Имя, Фамилию и т.д.</param>
        /// <returns>True в случае успешного выполнения, иначе False</returns>
        public bool AutoLogin(string name, string password, object info)
        {
            // Short-circuit OR: Register runs only when Login fails. If both fail, _lastError
            // holds the Register error, because it overwrites the one Login stored. Example: Login
            // fails with error A, then Register fails with error B, so the method returns false
            // with _lastError set to B.
            return Login(name, password) || Register(name, password, info);
        }

        /// <summary>
        /// Попробовать Войти, а в случае неудачи Зарегистрироваться
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="info">Доп. информация такая как Ник, Имя, Фамилию и т.д.</param>
        /// <returns>True в случае успешного выполнения, иначе False</returns>
        public bool AutoLogin(string userName, object info)
        {
            // Default-password variant, so both attempts send the Password constant.
            return AutoLogin(userName, Password, info);
        }

        /// <summary>
        /// Выход из системы
        /// </summary>
        /// <returns>True если успешно</returns>
        public bool Logoff()
        {
            // The request names the current session, but this method does not clear UserName or
            // UserId itself. That happens only when a Logoff notification comes back and
            // UserIsLogoff has a handler.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.Logoff,
                ClientId = (int)App.ClientID,
                UserId = UserId,
                UserName = UserName
            };
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;
        }


        #endregion Авторизация/регистрация/выход

        #region Работа с информацией о пользователе

        /// <summary>
        /// Получить информацию о пользователе
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <returns>Информация о пользователе</returns>
        public UserInfo GetUserInfo(String userName)
        {
            // UserId -1 marks a lookup by name. Unlike login and registration, no ClientId is set
            // on this request.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.UserInfo,
                UserName = userName,
                UserId = -1
            };
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                // On OK, Info must be a UserInfo for the cast; on failure, the method returns null
                // and the error goes to _lastError.
                return (UserInfo)Response.Info;
            }
            _lastError = (ErrorInfo)Response.Info;
            return null;
        }

        /// <summary>
        /// Получить информацию о пользователе
        /// </summary>
        /// <param name="userId">Id пользователя</param>
        /// <returns>Информация пользователя</returns>
        public UserInfo GetUserInfo(int userId)
        {
            // Lookup by id. Here the UserName field carries the caller's own session name, not the
            // target's, whereas the by-name overload puts the target's name there.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.UserInfo,
                UserName = UserName,
                UserId = userId
            };
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return (UserInfo)Response.Info;
            }
            _lastError = (ErrorInfo)Response.Info;
            return null;
        }

        /// <summary>
        /// Обновить информацию о зарегистрированом пользователе
        /// </summary>
        /// <param name="info">Информация о пользователе</param>
        /// <returns>Результат операции</returns>
        public bool UpdateUserInfo(Object info)
        {
            // Same empty-name guard as Login(): it refuses without a request only after a handled
            // Logoff has set UserName to "".
            if (UserName == "") return false;
            // Identifies the caller through UserId and UserName rather than SenderId, and sends
            // the new profile data in Info.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.UserUpdate,
                UserId = UserId,
                UserName = UserName,
                Info = info,
            };
            DispatcherMsg Response = (subscribeInterface.Ask(Request) as DispatcherMsg);
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            else
            { _lastError = (ErrorInfo)Response.Info; return false; }
        }

        #endregion Работа с информацией о пользователе

        #region Работа с подпиской на пользователя

        /// <summary>
        /// Подписаться на пользователя
        /// </summary>
        /// <param name="userId">Id пользователя</param>
        /// <param name="info">Информация о подписке</param>
        /// <returns>Результат операции</returns>
        public bool SubscribeToUser(int userId, object info)
        {
            // SenderId is the caller's own id and UserId is the target, while UserName carries the
            // caller's name.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.UserSubscribe,
                SenderId = UserId,
                UserName = UserName,
                UserId = userId,
                Info = info,
            };
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;

        }


        /// <summary>
        /// Подписаться на пользователя
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="info">Информация о подписке</param>
        /// <returns>Результат операции</returns>
        public bool SubscribeToUser(string userName, object info)
        {
            // By-name variant: UserName holds the target's name, and UserId -1 tells the
            // dispatcher that no target id is given.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.UserSubscribe,
                SenderId = UserId,
                UserName = userName,
                UserId = -1,
                Info = info,
            };
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;
        }

        /// <summary>
        /// Отписаться от пользователя
        /// </summary>
        /// <param name="userId">Id пользователя</param>
        /// <param name="info">Информация об отписке</param>
        /// <returns>Результат операции</returns>
        public bool UnsubscribeFromUser(int userId, object info)
        {
            // Same field layout as the by-id subscribe, only with the unsubscribe type; there is
            // no by-name counterpart in this class.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.UserUnsubscribe,
                SenderId = UserId,
                UserName = UserName,
                UserId = userId,
                Info = info
            };
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;

        }

        #endregion Работа с подпиской на пользователя

        #region Работа с приглашениями пользователя

        #region Работа с приглашениями по UserId

        /// <summary>
        /// Пригласить пользователя в группу
        /// </summary>
        /// <param name="userId">Id пользователя</param>
        /// <param name="info">Информация о сообщении</param>
        /// <returns>Id группы, в которую был пользователь приглашён</returns>
        public int InviteUser(int userId, object info)
        {
            // Creates a fresh dialog first, then invites into it. The result of the invite is
            // discarded, so the return is the new dialog id even if the invite fails, and -1 only
            // when creation fails. Example: CreateDialog returns 42 and the invite is refused, so
            // the method returns 42 and _lastError holds the invite error.
            int dialogId = CreateDialog();
            if (dialogId != -1)
                InviteUser(dialogId, userId, info);
            return dialogId;
        }

        /// <summary>
        /// Пригласить пользователя в группу
        /// </summary>
        /// <param name="dialogId">Id группы</param>
        /// <param name="userId">Id пользователя</param>
        /// <param name="info">Информация о сообщении</param>
        /// <returns>Id группы, или -1 в случае ошибки</returns>
        public int InviteUser(int dialogId, int userId, object info)
        {
            // The caller is the inviter (SenderId) and userId is the invitee, in the dialog given.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogInvite,
                SenderId = UserId,
                UserId = userId,
                DialogId = dialogId,
                Info = info,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                // On success, the method echoes back the dialogId it was given, so success is
                // recognised by the result not being -1.
                return dialogId;
            }
            _lastError = (ErrorInfo)Response.Info; return -1;
        }

        /// <summary>
        /// Отказаться от приглашения
        /// </summary>
        /// <param name="dialogId">Id группы</param>
        /// <param name="info">Информация о сообщении</param>
        public void RejectInvitation(int dialogId, int userId, object info)
        {
            // Uses Send, not Ask, so there is no reply, no result and no _lastError update. userId
            // and info are passed through as given.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogReject,
                SenderId = UserId,
                UserId = userId,
                DialogId = dialogId,
                Info = info,
            };
            subscribeInterface.Send(Request);

        }



        #endregion Работа с приглашениями по UserId

        #region Работа с приглашениями по UserName

        /// <summary>
        /// Пригласить пользователя в группу
        /// </summary>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="info">Информация о сообщении</param>
        /// <returns>Id группы, в которую был пользователь приглашён</returns>
        public int InviteUser(string userName, object info)
        {
            // Same two-step flow as the by-id overload: the dialog id is returned whether or not
            // the by-name invite succeeds.
            int dialogId = CreateDialog();
            if (dialogId != -1)
                InviteUser(dialogId, userName, info);
            return dialogId;
        }

        /// <summary>
        /// Пригласить пользователя в группу
        /// </summary>
        /// <param name="dialogId">Id группы</param>
        /// <param name="userName">Имя пользователя</param>
        /// <param name="info">Информация о сообщении</param>
        /// <returns>Id группы, или -1 в случае ошибки</returns>
        public int InviteUser(int dialogId, string userName, object info)
        {
            // UserId -1 marks that the invitee is identified by UserName.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogInvite,
                SenderId = UserId,
                UserName = userName,
                UserId = -1,
                DialogId = dialogId,
                Info = info,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return dialogId;
            }
            _lastError = (ErrorInfo)Response.Info; return -1;

        }



        #endregion Работа с приглашениями по UserName

        #endregion Работа с приглашениями пользователя

        #endregion Методы управления юзером

        #region Методы управления группой (Подразумевается, что юзер уже приглашён в группу)

        /// <summary>
        /// Зайти в группу
        /// </summary>
        /// <param name="dialogId">Id группы</param>
        /// <returns>Результат операции</returns>
        public bool JoinDialog(int dialogId)
        {
            // Joining sends DialogUserAdd with the caller as sender, the same type that arrives as
            // the DialogUserAdd notification.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogUserAdd,
                SenderId = UserId,
                UserName = UserName,
                DialogId = dialogId,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;
        }

        /// <summary>
        /// Покинуть группу
        /// </summary>
        /// <param name="dialogId">Id группы</param>
        public void RemoveFromDialog(int dialogId)
        {
            // Leaving is sent without waiting for a reply, so failures are not reported to the
            // caller or recorded in _lastError.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogUserRemove,
                SenderId = UserId,
                UserName = UserName,
                DialogId = dialogId,
            };

            subscribeInterface.Send(Request);
        }

        /// <summary>
        /// Удалить группу
        /// </summary>
        /// <param name="dialogId">Id группы</param>
        /// <returns>Результат операции</returns>
        public bool RemoveDialog(int dialogId)
        {
            // Only the caller's id and the dialog id are sent, and the reply decides the result.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogRemove,
                SenderId = UserId,
                DialogId = dialogId,
            };


            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;

        }

        /// <summary>
        /// Обновить информацию о группе
        /// </summary>
        /// <param name="info">Информация о группе</param>
        /// <returns>Результат операции</returns>
        public bool UpdateDialogInfo(int dialogId, object info)
        {
            // Like UpdateUserInfo, the caller is put in UserId rather than SenderId, with the new
            // dialog data in Info.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogUpdate,
                UserId = UserId,
                UserName = UserName,
                DialogId = dialogId,
                Info = info,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }

            _lastError = (ErrorInfo)Response.Info; return false;
        }

        #endregion Методы управления группой (Подразумевается, что юзер уже приглашён в группу)

        #region Методы управления сообщениями

        /// <summary>
        /// Отправить сообщение в группу
        /// </summary>
        /// <param name="message">Собственно сообщение</param>
        public void SendMessage(int dialogId, object message)
        {
            // A null message is dropped silently. Otherwise it goes out with Send, so delivery is
            // never confirmed and _lastError is untouched.
            if (message != null)
            {
                DispatcherMsg Request = new DispatcherMsg()
                {
                    Type = MessageType.Message,
                    DialogId = dialogId,
                    SenderId = UserId,
                    Info = message,
                };


                subscribeInterface.Send(Request);
            }

        }

        /// <summary>
        /// Сделать запрос на список пользователей
        /// </summary>
        /// <param name="type">Тип запроса</param>
        /// <returns>Список пользователей, если ошибка то пустой список</returns>
        public List<UserInfo> GetUserList(UserQueryType type)
        {
            // The query type is boxed into Info, since the message has no dedicated field for it.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.UserList,
                SenderId = UserId,
                UserName = UserName,
                Info = (object)type,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                // An OK reply with no Info is mapped to an empty list, so callers never receive
                // null.
                if (Response.Info == null)
                    return new List<UserInfo>();
                else
                    return (List<UserInfo>)Response.Info;
            }
            // Errors also yield an empty list. _lastError is only ever assigned on failure and
            // never cleared, so it may hold an older error after later successes.
            _lastError = (ErrorInfo)Response.Info;
            return new List<UserInfo>();

        }

        #endregion Методы управления сообщениями

        #region Методы управления группой, которые не используются в DialogSAPI

        /// <summary>
        /// Создать группу
        /// </summary>
        /// <returns>Id созданной группы, или -1 в случае ошибки</returns>
        private int CreateDialog()
        {
            // Only SenderId is set; the dispatcher is expected to return the new dialog's id in
            // the reply's DialogId.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogCreate,
                SenderId = UserId
            };
            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return Response.DialogId;
            }
            // -1 is the failure marker checked by both parameterless-dialog InviteUser overloads.
            _lastError = (ErrorInfo)Response.Info; return -1;

        }

        /// <summary>
        /// Назначить группу активной
        /// </summary>
        /// <param name="dialogId">Id группы</param>
        /// <returns>Результат операции</returns>
        private bool ActivateDialog(int dialogId)
        {
            // Marks the dialog active for the caller. The reply status is the result, and the
            // error is kept in _lastError as in the other Ask calls.
            DispatcherMsg Request = new DispatcherMsg()
            {
                Type = MessageType.DialogActivate,
                SenderId = UserId,
                DialogId = dialogId,
            };

            DispatcherMsg Response = subscribeInterface.Ask(Request) as DispatcherMsg;
            if (Response.ResponseStatus == ResponseStatus.OK)
            {
                return true;
            }
            _lastError = (ErrorInfo)Response.Info; return false;

        }

        #endregion Методы управления группой, которые не используются в DialogSAPI
    }
}
