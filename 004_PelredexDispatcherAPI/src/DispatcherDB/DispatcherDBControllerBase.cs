/*
 * Connects an external authentication service (ServiceAuthAPI) with a local dispatcher database
 * (DispatcherDB). It manages users, their online status, the mailboxes bound to client
 * connections, subscriptions between users, dialogs and dialog invitations. Register, Login and
 * Logoff first call the auth service and only then update the local user, status and mailbox
 * records. The auth service's onLogIn and onLogOut callbacks do the same bookkeeping and are
 * passed on as the inner login and logoff events. Failures are returned as
 * NullExtensions.NULL_INT, null or false, and the reason is written to the single shared LastError
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Pelredex;
using Pelredex.Authentification;
using Pelredex.Subcore;

using Pelredex.DispatcherAPI.DispatcherBaseObjects;
using Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects;


namespace Pelredex.DispatcherAPI.DispatcherDB
{
    class DispatcherDBControllerBase : DispatcherDBController
    {
        /// <summary>
        /// Name of the internal auth target that is created once in the constructor.
        /// </summary>
        private const string DispatcherNameConst = "DISPATCHER";

        /// <summary>
        /// Local store for users, statuses, mailboxes, subscriptions, dialogs, dialog info and
        /// invitations. Every public method reads or writes through it.
        /// </summary>
        private DispatcherDB db;
        /// <summary>
        /// Authentication service client. Registration, LogIn, LogOut and GetUserId calls all go
        /// through it with authObj as the target.
        /// </summary>
        private Pelredex.Authentification.ServiceAuthAPI auth;
        /// <summary>
        /// Auth target created once in the constructor and passed to every auth call, so all users
        /// of this controller belong to the same internal target.
        /// </summary>
        private Pelredex.Authentification.AuthObject authObj;

        /// <summary>
        /// A single error record shared by all methods. Each failure path overwrites ErrorType, and
        /// no shown code clears it after a success, so GetLastError is only meaningful right after
        /// a call that reported failure.
        /// </summary>
        private ErrorInfo LastError = new ErrorInfo();

        /// <summary>
        /// Raised from auth_onLogOut after the user's status and dialog links have been updated,
        /// with the user id and the client id cast to int.
        /// </summary>
        internal override event InnerDispUserIsLogoffEvent InnerUserIsLogoff;
        internal override event InnerDispUserIsLoginEvent InnerUserIsLogin;

        /// <summary>
        /// Both the auth client and the database are built from the same application object. The
        /// auth target must exist before the handlers are attached, because they call into auth
        /// indirectly.
        /// </summary>
        internal DispatcherDBControllerBase(DispatcherBase app)
        {
            auth = new ServiceAuthAPI(app);
            db = new DispatcherDB(app);
            

            // Created before any auth operation can run. Register, Login, LoginByClientId and
            // Logoff all depend on it.
            authObj = auth.GenerateTarget(AuthTargetType.Internal, DispatcherNameConst);

            // From here on, login and logout notifications from the auth service also update this
            // controller's status and mailbox records, in addition to the explicit Login and
            // Logoff methods.
            auth.onLogOut += new onAuthAPIEvent(auth_onLogOut);
            auth.onLogIn += auth_onLogIn;
        }

        /// <summary>
        /// Handles a logout that the auth service reports: the user is marked Offline, removed from
        /// all dialogs, and subscribers of InnerUserIsLogoff are then notified. The subscription id
        /// is not used.
        /// </summary>
        void auth_onLogOut(int userId, uint clientId, int subId)
        {
            UpdateUserStatus(userId, DispatcherUserStatus.Offline);
            db.RemoveUserToDialogs(userId);
            // Raised last so that listeners already see the Offline status and no dialog
            // membership when they react.
            InnerUserIsLogoff(userId,(int)clientId);

        }

        /// <summary>
        /// Handles a login that the auth service reports: the user is marked Online, a mailbox for
        /// the client is created or rebound to this user, and InnerUserIsLogin is then raised.
        /// </summary>
        void auth_onLogIn(int userId, uint clientId, int subId)
        {
            UpdateUserStatus(userId, DispatcherUserStatus.Online);
            // The existence check is by client id only, with NULL_INT in the user slot. A
            // reconnecting client therefore reuses its mailbox record instead of getting a second
            // one.
            if (!db.UserMailboxExists(NullExtensions.NULL_INT, (int)clientId))
            {
                var mailBox = new ActiveMailbox() {
                    UserId = userId, ClientId = (int)clientId, SubscriptionId = subId };
                db.SaveUserMailBox(mailBox);
            }
            else
            {
                // The client's existing mailbox is bound to the user who has just logged in.
                // LogOff detaches it again by passing NULL_INT as the user id.
                db.UpdateUserMailbox(userId, (int)clientId, NullExtensions.NULL_INT);
            }
            // Raised after the status and mailbox are in place, so listeners can look up the
            // user's mailbox straight away.
            InnerUserIsLogin(userId, (int)clientId);

        }

        //register/login/logoff/errror

        internal override int Register(DispatcherUser dUser)
        {
            // Registration takes two stages: the auth service assigns the user id, and then
            // AddUser writes the local records under that id. A null user fails at once with
            // UnknownError and NULL_INT.
            int userId = NullExtensions.NULL_INT;
            if (dUser == null)
            {
                LastError.ErrorType = ErrorType.UnknownError;
                return NullExtensions.NULL_INT;
            }
            /* register user on login service */
            string userName = dUser.UserInfo.UserName;
            int subscribtionId = dUser.ClientId;
            string password = dUser.Password;
            // The auth service is the source of user ids; NULL_INT means it refused the
            // registration and LastRegError holds the reason.
            userId = auth.Registration(authObj, userName, password);
            if (userId != NullExtensions.NULL_INT)
            {
                dUser.UserInfo.UserId = userId;
                // The id from the auth service is written into dUser.UserInfo before AddUser reads
                // it back, so local records use the same id. If the local save fails, NULL_INT is
                // returned even though the auth service already holds the registration.
                if (!AddUser(dUser))
                {
                    userId = NullExtensions.NULL_INT;
                    LastError.ErrorType = ErrorType.UnknownError;
                }
            }
            else
            {

                // Maps the auth service's registration errors to dispatcher error types; any other
                // reason becomes UnknownError.
                if (auth.LastRegError == Authentification.AuthMessages.RegError.AlreadyRegistered)
                    LastError.ErrorType = ErrorType.UserNameAlreadyExists;
                else if (auth.LastRegError == Authentification.AuthMessages.RegError.WrongName)
                    LastError.ErrorType = ErrorType.IncorrectUserName;
                else if (auth.LastRegError == Authentification.AuthMessages.RegError.WrongPassword)
                    LastError.ErrorType = ErrorType.IncorrectPassword;
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }

            return userId;
        }
        /// <summary>
        /// Authenticates with the auth service, resolves the local user id by name and then runs
        /// the private Login, which sets the status and makes sure a mailbox exists. Returns the
        /// user id, or NULL_INT with LastError set. Example: valid credentials for a name that has
        /// no local id mapping give NULL_INT and UnknownError, even though the auth service
        /// accepted the login.
        /// </summary>
        internal override int Login(string userName, string password, int clientId, int subscriptionId, DispatcherUserStatus status = DispatcherUserStatus.Online)
        {
            int userId = NullExtensions.NULL_INT;
            /* auth user on login service */
            bool isAuth = auth.LogIn(authObj, (uint)clientId, userName, password);
            if (isAuth)
            {
                /* if authentification is success */
                userId = db.GetUserId(userName);
                if (userId != NullExtensions.NULL_INT)
                {
                    /* if wth us has this user id - we log him in */
                    if (!Login(userId, clientId, subscriptionId, status))
                    {
                        userId = NullExtensions.NULL_INT;
                        LastError.ErrorType = ErrorType.UnknownError;
                    }
                }
                else
                {
                    LastError.ErrorType = ErrorType.UnknownError;
                }
            }
            else
            {
                // Only wrong credentials and an already active login have their own error types;
                // every other auth failure is reported as UnknownError.
                if (auth.LastAuthError == Authentification.AuthMessages.AuthError.WrongNameOrPassword)
                    LastError.ErrorType = ErrorType.IncorrectUserNameOrPassword;
                else if (auth.LastAuthError == Authentification.AuthMessages.AuthError.AlreadyLoggedIn)
                    LastError.ErrorType = ErrorType.UserIsAlreadyActive;
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }

            return userId;
        }
        /// <summary>
        /// Logs in a client that the auth service already knows, without credentials. The auth
        /// service returns the user name, and that name is returned to the caller; null is returned
        /// when the local login step fails.
        /// </summary>
        internal override string LoginByClientId(int clientId, int subscriptionId, DispatcherUserStatus status = DispatcherUserStatus.Online)
        {
            /* auth user on login service */
            string userName = auth.LogIn(authObj, (uint)clientId);
            /* if authentification is success */
            if (!userName.IsNullOrEmpty())
            {
                // The name-to-id mapping may be missing locally for users who were registered
                // elsewhere.
                int userId = db.GetUserId(userName);
                /* if wth us doesn't have this user id - we ask auth server to give us a user id and save in our db*/
                if (userId == NullExtensions.NULL_INT)
                {
                    // The id is fetched from the auth service and cached locally, so the next
                    // login by this client finds it with GetUserId.
                    userId = auth.GetUserId(authObj, userName);
                    db.SaveUserIdToUserName(new UserIdToUserName() {
                        UserId = userId, UserName = userName });
                }
                /* if wth us has this user id - we log him in */
                if (userId != NullExtensions.NULL_INT)
                {
                    if (!Login(userId, clientId, subscriptionId, status))
                    {
                        userName = null;
                        LastError.ErrorType = ErrorType.UnknownError;
                    }
                }
                else
                {
                    LastError.ErrorType = ErrorType.UnknownError;
                }
            }
            else
            {
                if (auth.LastAuthError == Authentification.AuthMessages.AuthError.ClientIsNotLogged)
                    LastError.ErrorType = ErrorType.ClientWasNotLoggedIn;
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }

            return userName;
        }
        /// <summary>
        /// Logs out at the auth service first and then runs the private LogOff, which sets the
        /// status, detaches the client's mailbox and removes the user from all dialogs.
        /// </summary>
        internal override bool Logoff(int clientId, int userId, int subscriptionId, DispatcherUserStatus status = DispatcherUserStatus.Offline)
        {
            bool isLogOff = true;
            // The auth logout is keyed by client id alone. userId is used only for the local
            // cleanup in LogOff.
            bool isAuth = auth.LogOut(authObj, (uint)clientId);
            if (isAuth)
            {
                // LogOff fails when UpdateUserStatus makes no change. For example, a user who is
                // already Offline gets false back with UnknownError set.
                if (!LogOff(userId, clientId, subscriptionId, status))
                {
                    isLogOff = false;
                    LastError.ErrorType = ErrorType.UnknownError;
                }
            }
            else
            {
                if (auth.LastAuthError == Authentification.AuthMessages.AuthError.ClientIsNotLogged)
                    LastError.ErrorType = ErrorType.ClientIsNotActive;
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            return isLogOff;
        }
        
        /// <summary>
        /// Builds a UserInfo from the stored name and the optional stored info object. Status is
        /// not filled in here. An unknown id gives UserIdDoesNotExist, and a known id with no
        /// stored name gives UnknownError.
        /// </summary>
        internal override UserInfo GetUserInfo(int userId)
        {
            UserInfo ans = null;
            if (db.UserIdExists(userId))
            {
                string name = db.GetUserName(userId);
                var usr = db.GetUser(userId);
                var userInfoObj = db.GetUserInfo(userId);
                
                // A stored name is required, while missing info only leaves Info null.
                if (!name.IsNullOrEmpty())
                {
                    ans = new UserInfo()  { 
                        UserName = name, 
                        UserId = userId,
                        Info = userInfoObj == null ? null : userInfoObj.Info 
                    };
                }
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return ans;
        }
        /// <summary>
        /// Resolves the name to an id and reuses the id-based overload, so both overloads fill the
        /// same fields.
        /// </summary>
        internal override UserInfo GetUserInfo(string userName)
        {
            if (db.UserNameExists(userName))
            {
                var userId = db.GetUserId(userName);
                if (userId != NullExtensions.NULL_INT)
                    return GetUserInfo(userId);
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.UserNameDoesNotExist;
            return null;
        }
        
        /// <summary>
        /// The userName argument identifies the caller: it must exist for every query type, but
        /// only the Subscribers query uses it, to find whose subscribers to list.
        /// </summary>
        internal override IEnumerable<UserInfo> GetUsers(UserQueryType type, string userName)
        {
            IEnumerable<UserInfo> ans = null;
            // This check covers All and Online too, so an unknown caller name gets
            // UserNameDoesNotExist even for queries that don't depend on it.
            if (db.UserNameExists(userName))
            {
                if (type == UserQueryType.All)
                    ans = GetAllUsers();
                else if (type == UserQueryType.Online)
                    ans = GetOnlineUsers();
                else if (type == UserQueryType.Subscribers)
                {
                    var userId = db.GetUserId(userName);
                    if (userId != NullExtensions.NULL_INT)
                        ans = GetSubscribers(userId);
                    else
                        LastError.ErrorType = ErrorType.UnknownError;
                }
            }
            else
                LastError.ErrorType = ErrorType.UserNameDoesNotExist;
            return ans;
        }

        /// <summary>
        /// Joins three tables by user id: name mappings drive the loop, user records supply the
        /// status, and info records supply optional Info. The whole result is null as soon as one
        /// mapped user has no user record.
        /// </summary>
        private IEnumerable<UserInfo> GetAllUsers()
        {
            List<UserInfo> users = null;
            // The same argument of 1 is passed to all three bulk reads, so they cover the same set
            // of rows.
            var usrsToNames = db.GetUserIdsToUserNames(1);
            var usrs = db.GetUsers(1);
            var usrsInfs = db.GetUsersInfos(1);
            if (usrsToNames != null && usrs != null)
            {
                // Both name mappings and user records must be present. If either is empty, the
                // result is null with NoUsers.
                if (usrsToNames.Count() > 0 && usrs.Count() > 0)
                {
                    users = new List<UserInfo>();
                    foreach (var u in usrsToNames)
                    {
                        var user = new UserInfo() {
                            UserId = u.UserId, 
                            UserName = u.UserName,
                        };
                        // The status is copied from the matching user record. Example: mappings
                        // for ids 3 and 5 with a user record only for 3 set UnknownError on id 5
                        // and return null, and the entry built for 3 is discarded.
                        var userAdd = usrs.ToList().Find(uu => uu.UserId == u.UserId);

                        if (userAdd != null)
                            user.Status = userAdd.UserStatus;
                        else
                        {
                            LastError.ErrorType = ErrorType.UnknownError;
                            return null;
                        }

                        // Info is optional, so a missing info record leaves Info null instead of
                        // failing.
                        var userInfoObj = usrsInfs.ToList().Find(uii => uii.UserId == u.UserId);
                        user.Info = userInfoObj != null ? userInfoObj.Info : null;
                        users.Add(user);
                    }
                }
                else
                    LastError.ErrorType = ErrorType.NoUsers;
            }
            else
                LastError.ErrorType = ErrorType.UnknownError;

            return users;
        }
        /// <summary>
        /// Lists users that the database reports as online. Names and infos are read only for those
        /// ids, and Status is set to Online directly instead of being read from the user records.
        /// </summary>
        private IEnumerable<UserInfo> GetOnlineUsers()
        {
            List<UserInfo> users = null;
            // A null id list means a database failure (UnknownError), while an empty list is a
            // normal NoOnlineUsers result.
            var userids = db.GetOnlineUsersIds();
            IEnumerable<UserIdToUserName> usrsToNames = null;
            IEnumerable<UserInfo> usrsInfs = null;
            if (userids != null)
            {
                if (userids.Count() > 0)
                {
                    usrsToNames = db.GetUserIdsToUserNames(userids);
                    usrsInfs = db.GetUsersInfos(userids);
                    if (usrsToNames != null)
                    {
                        users = new List<UserInfo>();
                        foreach (var u in usrsToNames)
                        {
                            // Status is fixed to Online because every id in this query came from
                            // the online list.
                            var user = new UserInfo() {
                                UserId = u.UserId, 
                                UserName = u.UserName, 
                                Status = DispatcherUserStatus.Online 
                            };

                            UserInfo userInfoObj = null;
                            // A missing info list is tolerated here and only leaves Info null on
                            // every entry.
                            if (usrsInfs != null)
                                userInfoObj = usrsInfs.ToList().Find(uu => uu.UserId == u.UserId);

                            user.Info = userInfoObj != null ? userInfoObj.Info : null;
                            users.Add(user);
                        }
                    }
                    else
                        LastError.ErrorType = ErrorType.UnknownError;
                }
                else
                    LastError.ErrorType = ErrorType.NoOnlineUsers;
            }
            else
                LastError.ErrorType = ErrorType.UnknownError;

            return users;
        }
        /// <summary>
        /// Same join as GetAllUsers, limited to the ids that subscribe to userId. One subscriber
        /// without a user record turns the whole result into null with UnknownError.
        /// </summary>
        private IEnumerable<UserInfo> GetSubscribers(int userId)
        {
            List<UserInfo> users = null; 
            if (db.UserIdExists(userId))
            {
                // Returns the ids of users that subscribe to userId; SubscribeUser stores such
                // pairs as UserToSubscriber records.
                var subIds = db.GetSubscibersIds(userId);
                IEnumerable<User> usrs = null;
                IEnumerable<UserIdToUserName> usrsToNames = null;
                IEnumerable<UserInfo> usrsInfs = null;  
                if (subIds != null)
                {
                    if (subIds.Count() > 0)
                    {
                        usrs = db.GetUsers(subIds);
                        usrsToNames = db.GetUserIdsToUserNames(subIds);
                        usrsInfs = db.GetUsersInfos(subIds); 
                        if (usrs != null && usrsToNames != null)
                        {
                            users = new List<UserInfo>();
                            foreach (var u in usrsToNames)
                            {
                                var user = new UserInfo() {
                                    UserId = u.UserId, 
                                    UserName = u.UserName,
                                };
                                // Status comes from the subscriber's user record. The record is
                                // required: without it the loop stops and null is returned.
                                var userAdd = usrs.ToList().Find(uu => uu.UserId == u.UserId);
                                if (userAdd != null)
                                    user.Status = userAdd.UserStatus;
                                else
                                {
                                    LastError.ErrorType = ErrorType.UnknownError;
                                    return null;
                                }
                                // Info is optional here as in the other list builders.
                                var userInfoObj = usrsInfs.ToList().Find(uu => uu.UserId == u.UserId);
                                user.Info = userInfoObj != null ? userInfoObj.Info : null;
                                users.Add(user);
                            }
                        }
                        else
                            LastError.ErrorType = ErrorType.UnknownError;
                    }
                    else
                        LastError.ErrorType = ErrorType.NoSubscribers;
                }
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;
            return users;
        }
        /// <summary>
        /// Returns the shared instance itself, so later failures change the object that callers
        /// already hold.
        /// </summary>
        internal override ErrorInfo GetLastError() { return LastError; }

        //info
        /// <returns>
        /// Return true if all operations are success on DB
        /// </returns>
        internal override bool UpdateUserInfo(int userId, object info)
        {
            // Only an existing and active user may change its info. A null info removes the stored
            // record instead of saving one.
            bool not_error = true;
            if (db.UserIdExists(userId))
            {
                if (db.IsUserActive(userId))
                {
                    // Passing null is the way to clear a user's info; the removal result becomes
                    // the return value.
                    if (info != null)
                    {
                        var userInfoObj = new UserInfo() {
                            UserId = userId,
                            Info = info,
                        };
                        // Update first; when it reports false, for example because no record
                        // exists yet, a new info record is saved instead.
                        if (!db.UpdateUserInfo(userInfoObj, userId))
                        {
                            db.SaveUserInfo(userInfoObj);
                        }
                    }
                    else
                        not_error = db.RemoveUserInfo(userId);
                }
                else
                {
                    LastError.ErrorType = ErrorType.UserIsNotActive;
                    not_error = false;
                }
            }
            else
            {
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;
                not_error = false;
            }
            return not_error;
        }
        /// <summary>
        /// A NULL_INT mailbox is reported as UserIsNotActive, because a user without a bound
        /// mailbox is treated here as not logged in. The default client id of NULL_INT looks the
        /// mailbox up by user id alone.
        /// </summary>
        internal override int GetUserMailBox(int userId, int clientId = NullExtensions.NULL_INT)
        {
            int mId = db.GetUserMailbox(userId, clientId);
            // NULL_INT is passed on to the caller unchanged, with the error type set as well.
            if (mId == NullExtensions.NULL_INT)
                LastError.ErrorType = ErrorType.UserIsNotActive;

            return mId;
        }
        /// <summary>
        /// Binds the mailbox of clientId to userId, the same call that auth_onLogIn makes for a
        /// known client.
        /// </summary>
        internal override void UpdateUserMailbox(int userId, int clientId)
        {
            db.UpdateUserMailbox(userId,clientId,NullExtensions.NULL_INT);
        }

        //sub/unsub 
        internal override IEnumerable<int> GetSubscribersMailBoxes(int userId)
        {
            // ans holds subscriber ids first and is then replaced by their mailboxes. When there
            // are no subscribers, the empty id sequence is returned with NoSubscribers set, not
            // null.
            IEnumerable<int> ans = null;
            if (db.UserIdExists(userId))
            {
                ans = db.GetSubscibersIds(userId);
                if (ans != null)
                {
                    if (ans.Count() > 0)
                    {
                        // Only subscribers that currently have a mailbox appear, so the result can
                        // be shorter than the subscriber list.
                        var mOxes = db.GetUsersMailboxes(ans);

                        if (mOxes != null)
                        {
                            // Subscribers exist but none has a mailbox, meaning none is logged in;
                            // this is reported as UsersAreNotActive with null.
                            if (mOxes.Count() == 0)
                            {
                                ans = null;
                                LastError.ErrorType = ErrorType.UsersAreNotActive;
                            }
                            else
                                ans = mOxes;
                        }
                        else
                        {
                            ans = null;
                            LastError.ErrorType = ErrorType.UnknownError;
                        }
                    }
                    else
                        LastError.ErrorType = ErrorType.NoSubscribers;
                }
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;
            return ans;
        }
        /// <summary>
        /// Records that subscriberId follows userId and returns userId's mailbox, so the caller can
        /// reach the followed user. Both ids must exist, only the subscriber has to be active, and
        /// a duplicate pair gives SubscriptionAlreadyExists.
        /// </summary>
        internal override int SubscribeUser(int subscriberId, int userId)
        {
            int mailbox = NullExtensions.NULL_INT;
            if (db.UserIdExists(userId) && (db.UserIdExists(subscriberId)))
            {
                if (db.IsUserActive(subscriberId))
                {
                    // Prevents a second identical UserToSubscriber record for the same pair.
                    if (!db.SubscriptionExists(subscriberId, userId))
                    {
                        var subscriber = new UserToSubscriber() {
                            UserId = userId, SubscriberId = subscriberId };
                        // The mailbox belongs to the followed user. If that user has no mailbox,
                        // the subscription stays saved while NULL_INT and UserIsNotActive come
                        // back.
                        if (db.SaveUserToSubscriber(subscriber))
                            mailbox = GetUserMailBox(userId);
                        else
                            LastError.ErrorType = ErrorType.UnknownError;
                    }
                    else
                        LastError.ErrorType = ErrorType.SubscriptionAlreadyExists;
                }
                else
                    LastError.ErrorType = ErrorType.UserIsNotActive;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return mailbox;
        }
        /// <summary>
        /// Resolves both names to ids and delegates to the id overload, which then performs all the
        /// remaining checks.
        /// </summary>
        internal override int SubscribeUser(string subscriberName, string userName)
        {
            int mailbox = NullExtensions.NULL_INT;
            if (db.UserNameExists(subscriberName) && (db.UserNameExists(userName)))
            {
                int subscriberId = db.GetUserId(subscriberName);
                int userId = db.GetUserId(userName);
                // Both names passed the existence check, so a NULL_INT here means the mapping read
                // failed; this is reported as UnknownError.
                if (subscriberId != NullExtensions.NULL_INT && userId != NullExtensions.NULL_INT)
                    mailbox = SubscribeUser(subscriberId, userId);
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.UserNameDoesNotExist;

            return mailbox;
        }
        /// <summary>
        /// Mirror of SubscribeUser: the pair must already exist, and on removal userId's mailbox is
        /// returned, or NULL_INT if that user has no mailbox.
        /// </summary>
        internal override int UnSubscribeUser(int subscriberId, int userId)
        {
            int mailbox = NullExtensions.NULL_INT;
            if (db.UserIdExists(userId) && (db.UserIdExists(subscriberId)))
            {
                if (db.IsUserActive(subscriberId))
                {
                    if (db.SubscriptionExists(subscriberId, userId))
                    {
                        
                        // The subscription is removed before the mailbox lookup, so a NULL_INT
                        // result does not mean that the removal failed.
                        if (db.RemoveSubscription(subscriberId, userId))
                            mailbox = GetUserMailBox(userId);
                        else
                            LastError.ErrorType = ErrorType.UnknownError;
                    }
                    else
                        LastError.ErrorType = ErrorType.SubscriptionDoesNotExist;
                }
                else
                    LastError.ErrorType = ErrorType.UserIsNotActive;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return mailbox;
        }

        //dialogs
        internal override int AddDialog(int userId)
        {
            // Creates a dialog in Creation status with userId as its only member and returns the
            // new dialog id. The user only has to exist, not be active.
            int dialogId = NullExtensions.NULL_INT;
            if(db.UserIdExists(userId))
            {
                // The database supplies a unique id, and NULL_INT means none could be obtained.
                dialogId = db.GetUniqDialogId();
                if (dialogId != NullExtensions.NULL_INT)
                {
                    Dialog dialog = new Dialog() { 
                        DialogId = dialogId,
                        DialogStatus = DialogStatus.Creation 
                    };
                    var dialogUser = new UserToDialog() { 
                        UserId = userId, DialogId = dialogId };
                    // The dialog is saved before the membership. Because of short-circuit
                    // evaluation, a failed dialog save means no membership is written, and either
                    // failure gives NULL_INT.
                    if (!(db.SaveDialog(dialog) && db.SaveUserToDialog(dialogUser)))
                    {
                        dialogId = NullExtensions.NULL_INT;
                        LastError.ErrorType = ErrorType.UnknownError;
                    }
                }
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return dialogId;
        }
        /// <summary>
        /// Moves a dialog to Active status and returns the mailboxes of the other members so they
        /// can be notified. The caller must exist, be active and be a member.
        /// </summary>
        internal override IEnumerable<int> ActivateDialog(int dialogId, int userId)
        {
            if (db.UserIdExists(userId))
            {
                if (db.IsUserActive(userId))
                {
                    if (db.DialogIdExists(dialogId))
                    {
                        if (db.IsUserInDialog(dialogId, userId))
                        {
                            // The status changes before the other members are checked. A dialog
                            // with only the caller in it is already Active when OneUserInDialog
                            // comes back.
                            if (UpdateDialogStatus(dialogId, DialogStatus.Active))
                            {
                                // The caller is left out, so the returned mailboxes are only those
                                // of the other members.
                                var userIds = db.GetDialogUserIds(dialogId).Where(u => u != userId);
                                if (userIds != null)
                                {
                                    // Example: members 4 and 9 with caller 4 leave {9}, and the
                                    // mailbox of 9 is returned; members {4} alone leave an empty
                                    // set and OneUserInDialog.
                                    if (userIds.Count() > 0)
                                    {
                                        var mailboxes = db.GetUsersMailboxes(userIds);
                                        if (mailboxes != null)
                                            return mailboxes;
                                        else
                                            LastError.ErrorType = ErrorType.UnknownError;
                                    }
                                    else
                                        LastError.ErrorType = ErrorType.OneUserInDialog;
                                }
                                else
                                    LastError.ErrorType = ErrorType.UnknownError;
                            }
                            else
                                LastError.ErrorType = ErrorType.UnknownError;
                        }
                        else
                            LastError.ErrorType = ErrorType.UserIsNotInDialog;
                    }
                    else
                        LastError.ErrorType = ErrorType.DialogDoesNotExist;
                }
                else
                    LastError.ErrorType = ErrorType.UserIsNotActive;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return null;
        }
        /// <summary>
        /// Returns false both for a real non-member and for an unknown user or dialog. Only in the
        /// last two cases is LastError set.
        /// </summary>
        internal override bool IsUserInDialog(int dialogId, int userId)
        {

            if (db.UserIdExists(userId))
            {
                if (db.DialogIdExists(dialogId))
                {
                    return db.IsUserInDialog(dialogId, userId);
                }
                else
                    LastError.ErrorType = ErrorType.DialogDoesNotExist;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return false;
        }
        /// <summary>
        /// On an empty membership, the empty sequence is returned with NoUsersInDialog set, not
        /// null.
        /// </summary>
        internal override IEnumerable<int> GetDialogUsersIds(int dialogId)
        {
            IEnumerable<int> usrIds = null;
            if (db.DialogIdExists(dialogId))
            {
                usrIds = db.GetDialogUserIds(dialogId);
                if (usrIds != null)
                {
                    if (usrIds.Count() > 0)
                        return usrIds;
                    else
                        LastError.ErrorType = ErrorType.NoUsersInDialog;
                }
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.DialogDoesNotExist;
            return usrIds;
        }
        /// <summary>
        /// Adds userId to the dialog and subscribes it to every existing member in both directions.
        /// It then returns the mailboxes of those earlier members, so they can be told about the
        /// newcomer.
        /// </summary>
        internal override IEnumerable<int> AddUserToDialog(int dialogId, int userId)
        {
            List<int> mailboxes = null;
            if (db.UserIdExists(userId))
            {
                if (db.IsUserActive(userId))
                {
                    if (db.DialogIdExists(dialogId))
                    {
                        if (!db.IsUserInDialog(dialogId, userId))
                        {
                            // The members are read before the new membership is saved, so the list
                            // holds only the earlier members. Despite its name, the list holds
                            // user ids until they are converted further down.
                            mailboxes = db.GetDialogUserIds(dialogId).ToList();
                            var dialogUser = new UserToDialog() {
                                DialogId = dialogId, UserId = userId };
                            if (db.SaveUserToDialog(dialogUser))
                            {
                                var mailBox = db.GetUserMailbox(userId, NullExtensions.NULL_INT);
                                if (mailboxes != null)
                                {
                                    // Each earlier member is linked both ways. Example: members 3
                                    // and 4 with newcomer 8 give the pairs 8→3, 3→8, 8→4 and 4→8.
                                    // The save results are not checked, so an existing pair does
                                    // not stop the loop.
                                    foreach (var id in mailboxes)
                                    {
                                        var subscriber1 = new UserToSubscriber() { 
                                            UserId = userId, 
                                            SubscriberId = id 
                                        };
                                        var subscriber2 = new UserToSubscriber() { 
                                            UserId = id, 
                                            SubscriberId = userId 
                                        };
                                        db.SaveUserToSubscriber(subscriber1);
                                        db.SaveUserToSubscriber(subscriber2);
                                    }
                                    // The member ids are replaced by their mailboxes. Members
                                    // without a mailbox drop out of the result.
                                    mailboxes = db.GetUsersMailboxes(mailboxes).ToList();
                                }
                                else
                                {
                                    // A null member list is answered with an empty list and
                                    // OneUserInDialog, while the new membership stays saved.
                                    mailboxes = new List<int>();
                                    LastError.ErrorType = ErrorType.OneUserInDialog;
                                }
                            }
                            else
                                LastError.ErrorType = ErrorType.UnknownError;
                        }
                        else
                            LastError.ErrorType = ErrorType.UserIsAlreadyInDialog;
                    }
                    else
                        LastError.ErrorType = ErrorType.DialogDoesNotExist;
                }
                else
                    LastError.ErrorType = ErrorType.UserIsNotActive;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return mailboxes;
        }
        /// <summary>
        /// Removes the membership of userId and returns the mailboxes of the members who remain, so
        /// they can be notified. If nobody remains, the result is null with NoUsersInDialog.
        /// </summary>
        internal override IEnumerable<int> RemoveUserFromDialog(int dialogId, int userId)
        {
            IEnumerable<int> mailboxes = null;

            if (db.UserIdExists(userId))
            {
                if (db.IsUserActive(userId))
                {
                    if (db.DialogIdExists(dialogId))
                    {
                        if (db.IsUserInDialog(dialogId, userId))
                        {
                            
                            // The membership is removed before the remaining members are read, so
                            // the user who left is not in the result.
                            if (db.RemoveUserToDialog(userId, dialogId))
                            {
                                // The dialog record itself stays even when the last member leaves;
                                // only RemoveDialog deletes it.
                                var userIds = db.GetDialogUserIds(dialogId);
                                if (userIds != null)
                                {
                                    if (userIds.Count() > 0)
                                    {
                                        mailboxes = db.GetUsersMailboxes(userIds);
                                        if (mailboxes == null)
                                            LastError.ErrorType = ErrorType.UnknownError;
                                    }
                                    else
                                        LastError.ErrorType = ErrorType.NoUsersInDialog;
                                }
                                else
                                    LastError.ErrorType = ErrorType.UnknownError;
                            }
                            else
                                LastError.ErrorType = ErrorType.UnknownError;
                        }
                        else
                            LastError.ErrorType = ErrorType.UserIsNotInDialog;
                    }
                    else
                        LastError.ErrorType = ErrorType.DialogDoesNotExist;
                }
                else
                    LastError.ErrorType = ErrorType.UserIsNotActive;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return mailboxes;
        }
        /// <summary>
        /// Deletes a dialog on request of one of its members and returns the mailboxes of the other
        /// members. The caller must exist, be active and be in the dialog.
        /// </summary>
        internal override IEnumerable<int> RemoveDialog(int dialogId, int userId)
        {
            IEnumerable<int> mailboxes = null;

            if (db.UserIdExists(userId))
            {
                if (db.IsUserActive(userId))
                {
                    if (db.DialogIdExists(dialogId))
                    {
                        if (db.IsUserInDialog(dialogId, userId))
                        {
                            // The members must be read before the links are deleted; afterwards
                            // the dialog has no members to look up.
                            var userIds = db.GetDialogUserIds(dialogId);
                            if (userIds!= null)
                            {
                                // Membership links go first and then the dialog record. If either
                                // removal fails, the result is UnknownError and dialog info stays
                                // in place.
                                if (db.RemoveUsersToDialogs(dialogId) && db.RemoveDialog(dialogId))
                                {
                                    // The result of the info removal is not checked, so a dialog
                                    // without info is still removed successfully.
                                    db.RemoveDialogInfo(dialogId);
                                    // The caller is one of the members, so a count of 1 means
                                    // nobody else needs notifying. The dialog is still deleted and
                                    // OneUserInDialog is set.
                                    if (userIds.Count() > 1)
                                    {
                                        mailboxes = db.GetUsersMailboxes(userIds);
                                        // Example: members 5, 7 and 9 with caller 7 give three
                                        // mailboxes. The one that belongs to 7 is filtered out,
                                        // leaving the two mailboxes of 5 and 9.
                                        int currM = db.GetUserMailbox(userId, NullExtensions.NULL_INT);
                                        if (mailboxes != null)
                                            mailboxes = mailboxes.Where(m => m != currM);
                                        else
                                            LastError.ErrorType = ErrorType.UnknownError;
                                    }
                                    else
                                        LastError.ErrorType = ErrorType.OneUserInDialog;
                                }
                                else
                                    LastError.ErrorType = ErrorType.UnknownError;
                            }
                            else
                                LastError.ErrorType = ErrorType.UnknownError;
                        }
                        else
                            LastError.ErrorType = ErrorType.UserIsNotInDialog;
                    }
                    else
                        LastError.ErrorType = ErrorType.DialogDoesNotExist;
                }
                else
                    LastError.ErrorType = ErrorType.UserIsNotActive;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;
            return mailboxes;
        }
        /// <summary>
        /// Returns the mailboxes of all dialog members, including any caller. Members without a
        /// mailbox do not appear, and no membership or activity check is made.
        /// </summary>
        internal override IEnumerable<int> GetDialogUsersMailBoxes(int dialogId)
        {
            IEnumerable<int> ans = null;
            if (db.DialogIdExists(dialogId))
            {
                var uIds = db.GetDialogUserIds(dialogId);
                if (uIds != null)
                {
                    // A null from the mailbox lookup is reported as UnknownError; an empty result
                    // is returned as it is.
                    ans = db.GetUsersMailboxes(uIds);
                    if (ans == null)
                        LastError.ErrorType = ErrorType.UnknownError;
                }
                else
                    LastError.ErrorType = ErrorType.UnknownError;
            }
            else
                LastError.ErrorType = ErrorType.DialogDoesNotExist;
            return ans;
        }
        /// <summary>
        /// Stores free-form info for a dialog. Only an active member of the dialog may do this. A
        /// null info is stored as it is, unlike UpdateUserInfo, which removes the record on null.
        /// </summary>
        internal override bool UpdateDialogInfo(int dialogId, int userId, object info)
        {
            if (db.UserIdExists(userId))
            {
                if (db.IsUserActive(userId))
                {
                    if (db.DialogIdExists(dialogId))
                    {
                        if (db.IsUserInDialog(dialogId, userId))
                        {
                            // If both the update and the save fail, false is returned without
                            // LastError being changed.
                            var dialogInfo = new DialogInfo()
                            {
                                Info = info,
                                DialogId = dialogId,
                            };
                            // Updates the existing info record; without one, a new record is saved.
                            bool isUpdated = db.UpdateDialogInfo(dialogInfo, dialogId) || db.SaveDialogInfo(dialogInfo);
                            if (isUpdated)
                                return true;
                        }
                        else
                            LastError.ErrorType = ErrorType.UserIsNotInDialog;
                    }
                    else
                        LastError.ErrorType = ErrorType.DialogDoesNotExist;
                }
                else
                    LastError.ErrorType = ErrorType.UserIsNotActive;
            }
            else
                LastError.ErrorType = ErrorType.UserIdDoesNotExist;

            return false;
        }

        /// <summary>
        /// Invitation methods pass straight through to the database with no existence or membership
        /// checks and without setting LastError.
        /// </summary>
        internal override void SaveInvitation(int dialogId, int inviterM, int userM)
        {
            db.SaveInvitation(dialogId, inviterM, userM);
        }

        internal override void RemoveInvitation(int dialogId, int inviterM, int userM)
        {
            db.RemoveInvitation(dialogId, inviterM, userM);
        }

        internal override void RemoveAllInvitations(int dialogId)
        {
            db.RemoveAllInvitations(dialogId);
        }

        /// <summary>
        /// Returns whatever list the database gives for this dialog and inviterM.
        /// </summary>
        internal override List<int> GetInvitations(int dialogId, int inviterM)
        {
            return db.GetInvitations(dialogId, inviterM);
        }

        //private methods
        private bool AddUser(DispatcherUser dUser)
        {
            // Writes the local records of a newly registered user under the id that the auth
            // service assigned: name mapping, user record with status, mailbox for the registering
            // client and, when present, the info object.
            bool not_error = true;
            var userId = dUser.UserInfo.UserId;
            var name = dUser.UserInfo.UserName;
            var subscriptionId = dUser.SubscribtionId;
            var status = dUser.UserInfo.Status;
            var info = dUser.UserInfo.Info;
            // The local name check is a second guard in addition to the auth service's
            // AlreadyRegistered check; it gives UserNameAlreadyExists.
            if (!db.UserNameExists(name))
            {
                // The saves run in order and stop at the first one that returns false, so later
                // records are not written after an earlier failure.
                if (db.SaveUserIdToUserName(new UserIdToUserName()
                {
                    UserId = userId,
                    UserName = name
                }) &&
                db.SaveUser(new User()
                {
                    UserId = userId,
                    UserStatus = status
                }) &&
                db.SaveUserMailBox(new ActiveMailbox() { 
                    UserId = userId, 
                    SubscriptionId = subscriptionId,
                    ClientId = dUser.ClientId
                }) &&
                info != null && !db.SaveUserInfo(new UserInfo()
                {
                    UserId = userId,
                    Info = info
                }))
                {
                    LastError.ErrorType = ErrorType.UnknownError;
                    not_error = false;
                }
            }
            else
            {
                LastError.ErrorType = ErrorType.UserNameAlreadyExists;
                not_error = false;
            }

            return not_error;
        }
        /// <summary>
        /// Local part of a login: sets the status and creates a mailbox only if the user has none
        /// yet. The result of UpdateUserStatus is ignored here, so an already online user still
        /// logs in successfully.
        /// </summary>
        private bool Login(int userId, int clientId, int subscriptionId, DispatcherUserStatus status)
        {
            bool isLogedIn = true;
            if (userId != NullExtensions.NULL_INT)
            {
                UpdateUserStatus(userId, status);
                // The lookup is by user id alone. An existing mailbox is kept as it is and is not
                // rebound to the new clientId or subscriptionId.
                if (!db.UserMailboxExists(userId, NullExtensions.NULL_INT))
                {
                    var usr = new ActiveMailbox()
                    {
                        UserId = userId,
                        ClientId = clientId,
                        SubscriptionId = subscriptionId
                    };
                    db.SaveUserMailBox(usr);
                }
            }
            else
            {
                LastError.ErrorType = ErrorType.UnknownError;
                isLogedIn = false;
            }

            return isLogedIn;
        }
        /// <summary>
        /// Local part of a logout. Unlike Login, it fails when the status does not actually change.
        /// </summary>
        private bool LogOff(int userId, int clientId, int subscriptionId, DispatcherUserStatus status)
        {
            if (userId != NullExtensions.NULL_INT)
            {
                // UpdateUserStatus returns false when the status was already the requested one,
                // or the write failed.
                if (!UpdateUserStatus(userId, status))
                {
                    LastError.ErrorType = ErrorType.UnknownError;
                    return false;
                }
                // The mailbox of this client is detached from any user by passing NULL_INT as the
                // user id, and the user leaves its dialogs.
                db.UpdateUserMailbox(NullExtensions.NULL_INT, clientId, NullExtensions.NULL_INT);
                db.RemoveUserToDialogs(userId);
            }
            else
            {
                LastError.ErrorType = ErrorType.UnknownError;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Switches a user only between Online and Offline and writes the record only when the
        /// status really flips. A missing user record is created with the requested status.
        /// </summary>
        private bool UpdateUserStatus(int userId, DispatcherUserStatus status)
        {
            var usr = db.GetUser(userId);
            if (usr != null)
            {
                // Example: stored Offline, requested Online gives a write and true. Stored Online,
                // requested Online gives false without a write, as does any pair that involves
                // another status value.
                if ((status == DispatcherUserStatus.Online && usr.UserStatus == DispatcherUserStatus.Offline) ||
                    (status == DispatcherUserStatus.Offline && usr.UserStatus == DispatcherUserStatus.Online))
                {
                    usr.UserStatus = status;
                    bool isUpdated = db.UpdateUser(usr, userId);
                    if (isUpdated)
                        return true;
                }
                return false;
            }
            else
            {
                // A user with no record yet gets one here, and true is returned whatever the save
                // reports.
                var newUsr = new User()
                {
                    UserId = userId,
                    UserStatus = status
                };
                db.SaveUser(newUsr);
                return true;
            }
        }
        /// <summary>
        /// Loads the dialog, sets the new status and writes it back. A missing dialog or a failed
        /// write both give false with UnknownError, so callers don't set the error themselves.
        /// </summary>
        private bool UpdateDialogStatus(int dialogId, DialogStatus status)
        {
            var dialog= db.GetDialog(dialogId);
            if (dialog != null)
            {
                dialog.DialogStatus = status;
                bool isUpdated = db.UpdateDialog(dialog, dialogId);
                if (isUpdated)
                    return true;
            }
            LastError.ErrorType = ErrorType.UnknownError;
            return false;
        }
    }
}
