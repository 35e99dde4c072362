/*
 * Answers authentication requests for users whose passwords this service stores itself: verify,
 * log in, log out, register, unregister, set or force a password, and test the forced flag. Each
 * handler finds a user in the request by token, user id, user name or client id through lookup
 * maps held by the base class. It then loads the record with GetUser and answers through
 * msg.Respond with an error code. TokenUserId and UserNameUserId give a user id, UserDBId turns a
 * user id into the key GetUser reads, and ClientUser links a client to its user. LoggedUsers and
 * ClientToSubs track open sessions and each client's subscriptions. Changes are written back with
 * SaveUser, and other subscriptions hear of them through PublishInterface.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.Users;
using Pelredex.InterfaceAPI;
using Pelredex.DBService.DBAttributes;
namespace Pelredex.Authentification.DBManagers
{
    /// <summary>
    /// Manager for the Internal target type. Every handler is an override that takes one request
    /// message, changes the shared maps and the loaded user, and replies through msg.Respond rather
    /// than returning a value.
    /// </summary>
    [DBContract]
    internal class InternalDB : DBManagerBase
    {
        /// <summary>
        /// Fixes the target type to AuthTargetType.Internal. The name, service and publish
        /// interface are handed on to the base unchanged.
        /// </summary>
        internal InternalDB(string name, AuthService service, PelredexInterface publishInterface)
            : base(name, AuthTargetType.Internal, service, publishInterface) { }

        #region INTERNAL OPERATIONS
        /// <summary>
        /// Checked by onRegistration before the duplicate-name test, so its result decides whether
        /// RegError.WrongName is sent.
        /// </summary>
        protected bool IsName(string name) { return true; }
        /// <summary>
        /// Checked by onRegistration right after IsName; a false result gives
        /// RegError.WrongPassword.
        /// </summary>
        protected bool IsPassword(string password) { return true; }
        #endregion

        /// <summary>
        /// Checks credentials without changing any state. If a token is given, it is the only thing
        /// checked. Otherwise a user name or id is checked against the stored password. With
        /// neither, the client id alone must belong to a logged internal user.
        /// </summary>
        internal override void onVerify(AuthMSG msg)
        {
            AuthUser user = null;
            if (msg.token != null)
            {
                // A token is resolved in two steps, token to user id and user id to record key. A
                // token whose user id has no record entry is answered WrongToken, not as a
                // database error.
                if (!TokenUserId.ContainsKey(msg.token.StrToken) || !UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                {
                    msg.Respond(AuthError.WrongToken);
                    return;
                }
                if ((user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]])) == null)
                {
                    msg.Respond(AuthError.DataBaseUnknownError);
                    return;
                }
                // A token that is still in the map is rejected unless it is the user's current
                // LastToken.
                if (msg.token.StrToken != user.LastToken.StrToken)
                {
                    msg.Respond(AuthError.WrongToken);
                    return;
                }
                // The comparison is <=, so a token whose expiration equals the current time
                // already counts as expired.
                if (user.LastToken.Expiration <= DateTime.Now)
                {
                    msg.Respond(AuthError.TokenExpired);
                    return;
                }
                // The token checks pass before the session is looked at. A valid, unexpired token
                // of a logged-out user therefore gets NotLoggedIn rather than WrongToken.
                if (!user.IsLogged)
                {
                    msg.Respond(AuthError.NotLoggedIn);
                    return;
                }
                // The session must belong to the asking client. Example: a valid token sent from
                // client 7 for a user bound to client 3 gives ClientDoesNotMatch.
                if (user.ClientId != msg.clientId)
                    msg.Respond(AuthError.ClientDoesNotMatch);
                else
                    msg.Respond(AuthError.NoError);
            }
            else
            {
                // A userId of -1 means no id was given. If both a name and an id are set, the name
                // is used and the id is ignored.
                if (msg.userId != -1 || !msg.userName.IsNullOrEmpty())
                {
                    if (!msg.userName.IsNullOrEmpty())
                    {
                        if (!UserNameUserId.ContainsKey(msg.userName) || !UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                        {
                            msg.Respond(AuthError.WrongNameOrPassword);
                            return;
                        }
                        user = GetUser(UserDBId[UserNameUserId[msg.userName]]);
                    }
                    else
                    {
                        if (!UserDBId.ContainsKey(msg.userId))
                        {
                            msg.Respond(AuthError.WrongUserIdOrPassword);
                            return;
                        }
                        user = GetUser(UserDBId[msg.userId]);
                    }
                    if (user.IsNull())
                    {
                        msg.Respond(AuthError.DataBaseUnknownError);
                        return;
                    }
                    // Only internal users carry a password here. This type test is what keeps the
                    // InternalUser cast from failing.
                    if (user.AuthServer.Type == AuthTargetType.Internal)
                    {
                        msg.Respond(((InternalUser)user).ComparePassword(msg.password) ? AuthError.NoError : AuthError.WrongPassword);
                        return;
                    }
                    msg.Respond(AuthError.NotInternalUser);
                    return;
                }
                else
                { //use clientID
                    // No name, id or token: the request is judged only by whether its client id is
                    // bound to a user in ClientUser.
                    if (!ClientUser.ContainsKey(msg.clientId) || !UserDBId.ContainsKey(ClientUser[msg.clientId]))
                    {
                        msg.Respond(AuthError.ClientIsNotLogged);
                        return;
                    }
                    if ((user = GetUser(UserDBId[ClientUser[msg.clientId]])) == null)
                    {
                        msg.Respond(AuthError.DataBaseUnknownError);
                        return;
                    }
                    // No password is involved on this path. Any client bound to an internal user
                    // gets NoError.
                    msg.Respond(user.AuthServer.Type == AuthTargetType.Internal ? AuthError.NoError : AuthError.NotInternalUser);
                }
            }
        }
        /// <summary>
        /// Logs a user in and binds it to the requesting client. The user is found by id, then
        /// name, then token; this order differs from onVerify, which looks at the token first. With
        /// none of these, the client's existing session is reported back and its subscription is
        /// recorded.
        /// </summary>
        internal override void onLogIn(AuthMSG msg)
        {
            // The token is tested with IsNotNull here, whereas onVerify compares it with null.
            if (msg.userId != -1 || !msg.userName.IsNullOrEmpty() || (msg.token.IsNotNull()))
            {
                AuthUser user;
                if (msg.userId != -1)
                {
                    if (!UserDBId.ContainsKey(msg.userId))
                    {
                        msg.Respond(AuthError.WrongUserIdOrPassword);
                        return;
                    }
                    user = GetUser(UserDBId[msg.userId]);
                }
                else if (!msg.userName.IsNullOrEmpty())
                {
                    if (!UserNameUserId.ContainsKey(msg.userName) || !UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                    {
                        msg.Respond(AuthError.WrongNameOrPassword);
                        return;
                    }
                    user = GetUser(UserDBId[UserNameUserId[msg.userName]]);
                }
                else
                {
                    if (!TokenUserId.ContainsKey(msg.token.StrToken) || !UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                    {
                        msg.Respond(AuthError.WrongToken);
                        return;
                    }
                    user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]]);
                }
                if (user.IsNull())
                {
                    msg.Respond(AuthError.DataBaseUnknownError);
                    return;
                }
                // Whether a new session starts depends on LoggedUsers, not on the user's own
                // IsLogged flag.
                var IsLogged = LoggedUsers.Contains(user.UserId);
                if (!IsLogged)
                {
                    // One session per client: a client already in ClientUser is refused, even if
                    // it is bound to another user. This check also keeps the Add below from
                    // meeting a duplicate key.
                    if (ClientUser.Any(uu => uu.Key == msg.clientId))
                    {
                        msg.Respond(AuthError.ClientIsAlreadyLogged);
                        return;
                    }
                    ClientUser.Add(msg.clientId, user.UserId);
                    LoggedUsers.Add(user.UserId);
                    user.ClientId = msg.clientId;
                    user.IsLogged = true;
                    // An unexpired token is returned unchanged, so repeated logins within its
                    // lifetime share one token. Otherwise the old token's entry is dropped first,
                    // so the stale string stops resolving, and a fresh token is generated.
                    if (user.LastToken.StrToken == null || user.LastToken.Expiration <= DateTime.Now)
                    {
                        if (user.LastToken.StrToken != null)
                            TokenUserId.Remove(user.LastToken.StrToken);
                        msg.token = ((InternalUser)user).GenerateToken();
                        // The new entry is keyed by user.LastToken after GenerateToken has run.
                        // onVerify later compares against that same LastToken.
                        TokenUserId.Add(user.LastToken.StrToken, user.UserId);
                    }
                    else
                        msg.token = user.LastToken;
                    // The client binding, login flag and token are saved before the reply is sent.
                    SaveUser(user);
                    // Records the requesting subscription under its client. A list is created on
                    // first use, and an id already present is not added twice.
                    if (ClientToSubs.ContainsKey(msg.clientId))
                    {
                        var cts = ClientToSubs[msg.clientId];
                        if (!cts.Contains(msg.subscriptionID))
                            cts.Add(msg.subscriptionID);
                    }
                    else
                        ClientToSubs.Add(msg.clientId, new List<int> { msg.subscriptionID });
                    // The reply carries the stored name and id, whichever identifier the request
                    // used.
                    msg.userName = user.UserName;
                    msg.userId = user.UserId;
                    msg.Respond(AuthError.NoError);
                    // Publish 
                    List<int> subIds = new List<int>();
                    // Other subscriptions of the same client are told of the login; the
                    // requester's own is left out. Example: subscriptions [4, 9] with the request
                    // coming from 9 send one LogIn event, to 4. With a single subscription nothing
                    // is sent.
                    if (ClientToSubs[msg.clientId].Count > 1)
                    {
                        subIds.AddRange(ClientToSubs[msg.clientId]);
                        subIds.Remove(msg.subscriptionID);
                    }
                    if (subIds.IsNullOrEmpty())
                        return;
                    foreach (int subId in subIds)
                    {
                        this.PublishInterface.Send(new AuthAPIEventMsg(subId, AuthAPIEventType.LogIn)
                        {
                            UserId = user.UserId,
                            ClientId = msg.clientId,
                            SubId = subId
                        });
                    }
                    return;
                }
                else
                {
                    // Any user already in LoggedUsers is refused, even when the request comes from
                    // the client that holds the session.
                    msg.Respond(AuthError.AlreadyLoggedIn);
                    return;
                }
            }
            else
            { //use clientID
                // Without an identifier, the request stands for the client's existing session and
                // is answered with that session's user.
                if (!ClientUser.ContainsKey(msg.clientId))
                {
                    msg.Respond(AuthError.ClientIsNotLogged);
                    return;
                }
                int userId = ClientUser[msg.clientId];
                // Finds the name by a linear scan of UserNameUserId for the user id, and takes the
                // first match. An empty result means the id has no name entry.
                var uns = from uu in UserNameUserId where uu.Value == userId select uu;
                var un = uns.ToList();
                if (un.IsNullOrEmpty())
                {
                    msg.Respond(AuthError.DataBaseUnknownError);
                    return;
                }
                // These fields are written into the message before the shared code below sends
                // NoError.
                msg.userId = userId;
                msg.userName = un[0].Key;
            }
            // Only the client-id branch reaches this point, because both outcomes of the login
            // branch return. Subscriptions are recorded here as in the login path, but no events
            // are published.
            if (ClientToSubs.ContainsKey(msg.clientId))
            {
                var cts = ClientToSubs[msg.clientId];
                if (!cts.Contains(msg.subscriptionID))
                    cts.Add(msg.subscriptionID);
            }
            else
                ClientToSubs.Add(msg.clientId, new List<int> { msg.subscriptionID });
            // Marks the client's user as logged in if it is missing from LoggedUsers.
            if (LoggedUsers.IsNotNull())
                if (!LoggedUsers.Contains(msg.userId)) LoggedUsers.Add(msg.userId);
            msg.Respond(AuthError.NoError);
        }
        /// <summary>
        /// Ends a user's session. The user is found by token, id, name or client id, in that order.
        /// The session's client is then taken from the user record, and the matching ClientUser and
        /// LoggedUsers entries are removed.
        /// </summary>
        internal override void onLogOut(AuthMSG msg)
        {
            AuthUser user = null;
            if (msg.token.IsNotNull())
            {
                if (!TokenUserId.ContainsKey(msg.token.StrToken) || !UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                {
                    msg.Respond(AuthError.WrongToken);
                    return;
                }
                user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]]);
            }
            else if (msg.userId != -1)
            {
                if (!UserDBId.ContainsKey(msg.userId))
                {
                    msg.Respond(AuthError.WrongUserIdOrPassword);
                    return;
                }
                user = GetUser(UserDBId[msg.userId]);
            }
            else if (!msg.userName.IsNullOrEmpty())
            {
                if (!UserNameUserId.ContainsKey(msg.userName) || !UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                {
                    msg.Respond(AuthError.WrongNameOrPassword);
                    return;
                }
                user = GetUser(UserDBId[UserNameUserId[msg.userName]]);
            }
            else if (msg.clientId != 0)
            {
                if (!ClientUser.ContainsKey(msg.clientId) || !UserDBId.ContainsKey(ClientUser[msg.clientId]))
                {
                    msg.Respond(AuthError.ClientIsNotLogged);
                    return;
                }
                user = GetUser(UserDBId[ClientUser[msg.clientId]]);
            }
            // Also reached when the request names no user at all, because user stays null.
            if (user == null)
            {
                msg.Respond(AuthError.DataBaseUnknownError);
                return;
            }
            if (!LoggedUsers.Contains(user.UserId))
            {
                msg.Respond(AuthError.NotLoggedIn);
                return;
            }
            LoggedUsers.Remove(user.UserId);
            // msg.clientId is overwritten with the client bound to the user. The ClientUser
            // removal and the events below then use the session's client, even when the user was
            // found by token, id or name.
            msg.clientId = user.ClientId;
            ClientUser.Remove(msg.clientId);
            if (user.Subscribed) user.IsLogged = false;
            // The subscription flag and client binding are reset and saved before the reply.
            // ClientToSubs keeps its entry for the client.
            user.Subscribed = false;
            user.ClientId = 0;
            SaveUser(user);
            msg.Respond(AuthError.NoError);
            List<int> subIds = new List<int>();
            // Same rule as login: only the client's other subscriptions are told. These LogOut
            // events set UserId and ClientId but no SubId.
            if (ClientToSubs.ContainsKey(msg.clientId) && ClientToSubs[msg.clientId].Count > 1)
            {
                subIds.AddRange(ClientToSubs[msg.clientId]);
                subIds.Remove(msg.subscriptionID);
            }
            if (subIds.IsNullOrEmpty())
                return;
            foreach (int subId in subIds)
            {
                this.PublishInterface.Send(new AuthAPIEventMsg(subId, AuthAPIEventType.LogOut)
                {
                    UserId = user.UserId,
                    ClientId = msg.clientId
                });
            }
        }
        /// <summary>
        /// Registers an internal user under a new id from TakeFreeUserId and saves it. The reply
        /// carries the new id in msg.userId.
        /// </summary>
        internal override void onRegistration(AuthMSG msg)
        {
            if (!IsName(msg.userName))
            {
                msg.Respond(RegError.WrongName);
                return;
            }
            if (!IsPassword(msg.password))
            {
                msg.Respond(RegError.WrongPassword);
                return;
            }
            // A name counts as taken only if it resolves through both maps. A name whose user id
            // has no record entry can be registered again.
            if (UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
            {
                msg.Respond(RegError.AlreadyRegistered);
                return;
            }
            // The id is taken before the save. If SaveUser fails, the reply is
            // DataBaseUnknownError and msg.userId is left unchanged.
            AuthUser tempUser = new InternalUser(msg.target.Service, msg.userName, msg.password, this.TakeFreeUserId());
            if (!SaveUser((tempUser)))
            {
                msg.Respond(RegError.DataBaseUnknownError);
                return;
            }
            msg.userId = tempUser.UserId;
            msg.Respond(RegError.NoError);
        }
        /// <summary>
        /// Deletes a user found by token, then id, then name. If the user is subscribed under a
        /// subscription other than the requester's, a Delete event goes to that subscription before
        /// the user is removed. RemoveUser's result decides the reply.
        /// </summary>
        internal override void onUnRegistration(AuthMSG msg)
        {
            AuthUser user;
            if (msg.token != null)
            {
                if (!TokenUserId.ContainsKey(msg.token.StrToken) || !UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                {
                    msg.Respond(AuthError.WrongToken);
                    return;
                }
                if ((user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]])) == null)
                {
                    msg.Respond(AuthError.DataBaseUnknownError);
                    return;
                }
                // The requester's own subscription gets no event, because it already receives the
                // direct reply.
                if (user.Subscribed && msg.subscriptionID != user.SubscribtionId)
                    this.PublishInterface.Send(new AuthAPIEventMsg(user.SubscribtionId, AuthAPIEventType.Delete));
                user.Subscribed = false;
                msg.Respond(RemoveUser(user) ? AuthError.NoError : AuthError.DataBaseUnknownError);
            }
            else
            {
                if (msg.userId != -1)
                {
                    if (!UserDBId.ContainsKey(msg.userId))
                    {
                        msg.Respond(AuthError.WrongUserIdOrPassword);
                        return;
                    }
                    if ((user = GetUser(UserDBId[msg.userId])) == null)
                    {
                        msg.Respond(AuthError.DataBaseUnknownError);
                        return;
                    }
                    if (user.Subscribed && msg.subscriptionID != user.SubscribtionId)
                        this.PublishInterface.Send(new AuthAPIEventMsg(user.SubscribtionId, AuthAPIEventType.Delete));
                    user.Subscribed = false;
                    msg.Respond(RemoveUser(user) ? AuthError.NoError : AuthError.DataBaseUnknownError);
                }
                else
                {
                    // A name that does not resolve, including the empty string, is answered
                    // WrongNameOrPassword.
                    if (msg.userName != "" && UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                    {
                        if ((user = GetUser(UserDBId[UserNameUserId[msg.userName]])) == null)
                        {
                            msg.Respond(AuthError.DataBaseUnknownError);
                            return;
                        }
                        if (user.Subscribed && msg.subscriptionID != user.SubscribtionId)
                            this.PublishInterface.Send(new AuthAPIEventMsg(user.SubscribtionId, AuthAPIEventType.Delete));
                        user.Subscribed = false;
                        msg.Respond(RemoveUser(user) ? AuthError.NoError : AuthError.DataBaseUnknownError);
                    }
                    else
                        msg.Respond(AuthError.WrongNameOrPassword);
                }
            }
        }
        /// <summary>
        /// Stores msg.password for an internal user found by token, id or name, and saves the user.
        /// A subscribed user's subscription is then sent ChangePassword.
        /// </summary>
        internal override void onSetPassword(AuthMSG msg)
        {
            AuthUser user = null;
            if (msg.token.IsNotNull())
            {
                if (!TokenUserId.ContainsKey(msg.token.StrToken) || !UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                {
                    msg.Respond(AuthError.WrongToken);
                    return;
                }
                if ((user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]])) == null)
                {
                    msg.Respond(AuthError.DataBaseUnknownError);
                    return;
                }
            }
            else if (msg.userId != -1)
            {
                if (!UserDBId.ContainsKey(msg.userId))
                {
                    msg.Respond(AuthError.WrongUserIdOrPassword);
                    return;
                }
                if ((user = GetUser(UserDBId[msg.userId])) == null)
                {
                    msg.Respond(AuthError.DataBaseUnknownError);
                    return;
                }
            }
            else if (!msg.userName.IsNullOrEmpty())
            {
                if (!UserNameUserId.ContainsKey(msg.userName) || !UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                {
                    msg.Respond(AuthError.WrongNameOrPassword);
                    return;
                }
                user = GetUser(UserDBId[UserNameUserId[msg.userName]]);
            }
            // Catches a missing record and also a request with no token, id or name, since user
            // stays null.
            if (user == null)
            {
                msg.Respond(AuthError.DataBaseUnknownError);
                return;

            }
            // The InternalUser cast below depends on this type check.
            if (user.AuthServer.Type != AuthTargetType.Internal)
            {
                msg.Respond(AuthError.NotInternalUser);
                return;
            }
            ((InternalUser)user).SetPass(msg.password);
            SaveUser(user);
            // The event goes to the user's own subscription, even if that is the one making the
            // request.
            if (user.Subscribed)
                this.PublishInterface.Send(new AuthAPIEventMsg(user.SubscribtionId,
                                                                                        AuthAPIEventType.ChangePassword));
            msg.Respond(AuthError.NoError);
        }
        /// <summary>
        /// Sets IsForced on an internal user, saves it, and sends Force to the user's subscription
        /// when it has one. The token, id and name branches repeat the same steps, so a change to
        /// one branch must be made in all three to keep them alike.
        /// </summary>
        internal override void onForcePassword(AuthMSG msg)
        {
            AuthUser user;
            if (msg.token != null)
            {
                // An unresolved token gives WrongToken, as in the other handlers; only the nesting
                // differs.
                if (TokenUserId.ContainsKey(msg.token.StrToken) && UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                {
                    if ((user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]])) != null)
                    {
                        if (user.AuthServer.Type == AuthTargetType.Internal)
                        {
                            ((InternalUser)user).IsForced = true;
                            SaveUser(user);
                            if (user.Subscribed)
                                this.PublishInterface.Send(
                                    new AuthAPIEventMsg(user.SubscribtionId, AuthAPIEventType.Force));
                            msg.Respond(AuthError.NoError);
                        }
                        else
                            msg.Respond(AuthError.NotInternalUser);
                    }
                    else
                        msg.Respond(AuthError.DataBaseUnknownError);
                }
                else
                    msg.Respond(AuthError.WrongToken);
            }
            else
            {
                if (msg.userId != -1)
                {
                    if (UserDBId.ContainsKey(msg.userId))
                    {
                        if ((user = GetUser(UserDBId[msg.userId])) != null)
                        {
                            if (user.AuthServer.Type == AuthTargetType.Internal)
                            {
                                ((InternalUser)user).IsForced = true;
                                SaveUser(user);
                                if (user.Subscribed)
                                    this.PublishInterface.Send(new AuthAPIEventMsg(user.SubscribtionId, AuthAPIEventType.Force));
                                msg.Respond(AuthError.NoError);
                            }
                            else
                                msg.Respond(AuthError.NotInternalUser);
                        }
                        else
                            msg.Respond(AuthError.DataBaseUnknownError);
                    }
                    else
                        msg.Respond(AuthError.WrongUserIdOrPassword);
                }
                else
                {
                    // The name branch is used only when no token and no id were given; an
                    // unresolved or empty name gives WrongNameOrPassword.
                    if (msg.userName != "" && UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                    {
                        if ((user = GetUser(UserDBId[UserNameUserId[msg.userName]])) != null)
                        {
                            if (user.AuthServer.Type == AuthTargetType.Internal)
                            {
                                ((InternalUser)user).IsForced = true;
                                SaveUser(user);
                                if (user.Subscribed)
                                    this.PublishInterface.Send(new AuthAPIEventMsg(user.SubscribtionId, AuthAPIEventType.Force));
                                msg.Respond(AuthError.NoError);
                            }
                            else
                                msg.Respond(AuthError.NotInternalUser);
                        }
                        else
                            msg.Respond(AuthError.DataBaseUnknownError);
                    }
                    else
                        msg.Respond(AuthError.WrongNameOrPassword);
                }
            }
        }
        /// <summary>
        /// Reports IsForced as a TestResult: NoError when the flag is set, NegativeTest when it is
        /// clear. An unresolved token, id or name gives NoSuchUser, and a non-internal user gives
        /// NotInternalUser.
        /// </summary>
        internal override void onIsForced(AuthMSG msg)
        {
            AuthUser user;
            if (msg.token != null)
            {
                if (TokenUserId.ContainsKey(msg.token.StrToken) && UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                {
                    if ((user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]])) != null)
                    {
                        if (user.AuthServer.Type == AuthTargetType.Internal)
                            msg.Respond(((InternalUser)user).IsForced ?
                                                                TestResult.NoError :
                                                                TestResult.NegativeTest);
                        else
                            msg.Respond(TestResult.NotInternalUser);
                    }
                    else
                        msg.Respond(TestResult.DataBaseUnknownError);
                }
                else
                    msg.Respond(TestResult.NoSuchUser);
            }
            else
            {
                if (msg.userId != -1)
                {
                    if (UserDBId.ContainsKey(msg.userId))
                    {
                        if ((user = GetUser(UserDBId[msg.userId])) != null)
                        {
                            if (user.AuthServer.Type == AuthTargetType.Internal)
                                msg.Respond(((InternalUser)user).IsForced ?
                                                                    TestResult.NoError :
                                                                    TestResult.NegativeTest);
                            else
                                msg.Respond(TestResult.NotInternalUser);
                        }
                        else
                            msg.Respond(TestResult.DataBaseUnknownError);
                    }
                    else
                        msg.Respond(TestResult.NoSuchUser);
                }
                else
                {
                    // In the name branch, a name that resolves but whose GetUser returns null also
                    // ends in NoSuchUser. The token and id branches answer that case with
                    // DataBaseUnknownError.
                    if (msg.userName != "" && UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                    {
                        if ((user = GetUser(UserDBId[UserNameUserId[msg.userName]])) != null)
                        {
                            if (user.AuthServer.Type == AuthTargetType.Internal)
                                msg.Respond(((InternalUser)user).IsForced ?
                                                                        TestResult.NoError :
                                                                        TestResult.NegativeTest);
                            else
                                msg.Respond(TestResult.NotInternalUser);
                            // This return keeps a found user from falling through to the
                            // NoSuchUser reply below.
                            return;
                        }
                    }
                    msg.Respond(TestResult.NoSuchUser);
                }
            }
        }

    }
}
