using System;

using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.SocialNetworks;
using Pelredex.Authentification.Users;
using Pelredex.InterfaceAPI;

namespace Pelredex.Authentification.DBManagers
{
    /// <summary>
    /// Users of an outside sign-in service (VKontakte, Facebook or an OAuth2 provider): a name and
    /// password are checked by the service through the worker, which stores the user with the
    /// token it got; the other requests are answered here.
    /// </summary>
    internal class ExternalDB : DBManagerBase
    {
        readonly SNWorker Worker;

        /// <summary>
        /// The stored users indexed are those of the worker's target, which it saves them with.
        /// </summary>
        internal ExternalDB(string name, SNWorker worker, AuthService service, PelredexInterface publishInterface)
            : base(worker.Target.Service, worker.Target.Type, service, publishInterface)
        {
            Worker = worker;
            worker.DBM = this;
            worker.Owner = service;
        }

        /// <summary>
        /// The user a message names by token, id, name or else its client; answers the error and
        /// gives null when there is none.
        /// </summary>
        AuthUser FindUser(AuthMSG msg)
        {
            int userId;
            if (msg.token != null)
            {
                if (!TokenUserId.TryGetValue(msg.token.StrToken, out userId))
                {
                    msg.Respond(AuthError.WrongToken);
                    return null;
                }
            }
            else if (msg.userId != -1)
                userId = msg.userId;
            else if (!msg.userName.IsNullOrEmpty())
            {
                if (!UserNameUserId.TryGetValue(msg.userName, out userId))
                {
                    msg.Respond(AuthError.WrongNameOrPassword);
                    return null;
                }
            }
            else if (!ClientUser.TryGetValue(msg.clientId, out userId))
            {
                msg.Respond(AuthError.ClientIsNotLogged);
                return null;
            }
            AuthUser user = UserDBId.ContainsKey(userId) ? GetUser(UserDBId[userId]) : null;
            if (user == null)
                msg.Respond(AuthError.WrongUserIdOrPassword);
            return user;
        }

        internal override void onVerify(AuthMSG msg)
        {
            AuthUser user = null;
            if (msg.token == null && (msg.userId != -1 || !msg.userName.IsNullOrEmpty()))
            {
                if (msg.userId != -1)
                {
                    if ((user = FindUser(msg)) == null)
                        return;
                    msg.userName = user.UserName;
                }
                else if (UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                    user = GetUser(UserDBId[UserNameUserId[msg.userName]]);
                // The service checks the password: the worker signs in there and hands the message
                // back through AuthService.RetranslateMessage.
                Worker.Owner.AwaitForMessage();
                Worker.LogIn(msg, user as ExternalUser, "");
                return;
            }
            if ((user = FindUser(msg)) == null)
                return;
            if (msg.token != null && msg.token.StrToken != user.LastToken.StrToken)
                msg.Respond(AuthError.WrongToken);
            else if (user.LastToken.Expiration <= DateTime.Now)
                msg.Respond(AuthError.TokenExpired);
            else
                msg.Respond(AuthError.NoError);
        }

        internal override void onLogIn(AuthMSG msg)
        {
            AuthUser user = FindUser(msg);
            if (user == null)
                return;
            // A message with only a client asks who is logged in there.
            if (msg.token != null || msg.userId != -1 || !msg.userName.IsNullOrEmpty())
            {
                if (LoggedUsers.Contains(user.UserId))
                {
                    msg.Respond(AuthError.AlreadyLoggedIn);
                    return;
                }
                if (ClientUser.ContainsKey(msg.clientId))
                {
                    msg.Respond(AuthError.ClientIsAlreadyLogged);
                    return;
                }
                ClientUser.Add(msg.clientId, user.UserId);
                LoggedUsers.Add(user.UserId);
                TokenUserId[user.LastToken.StrToken] = user.UserId;
                user.ClientId = msg.clientId;
                user.IsLogged = true;
                SaveUser(user);
            }
            msg.userId = user.UserId;
            msg.userName = user.UserName;
            msg.Respond(AuthError.NoError, user.LastToken);
        }

        internal override void onLogOut(AuthMSG msg)
        {
            AuthUser user = FindUser(msg);
            if (user == null)
                return;
            if (!LoggedUsers.Remove(user.UserId))
            {
                msg.Respond(AuthError.NotLoggedIn);
                return;
            }
            ClientUser.Remove(user.ClientId);
            user.ClientId = 0;
            user.IsLogged = false;
            SaveUser(user);
            msg.Respond(AuthError.NoError);
        }

        /// <summary>
        /// An outside user is registered by its first sign-in.
        /// </summary>
        internal override void onRegistration(AuthMSG msg)
        {
            msg.Respond(RegError.NotInternalUser);
        }

        internal override void onUnRegistration(AuthMSG msg)
        {
            AuthUser user = FindUser(msg);
            if (user == null)
                return;
            msg.Respond(RemoveUser(user) ? AuthError.NoError : AuthError.DataBaseUnknownError);
        }

        /// <summary>
        /// Passwords of outside users are kept by their sign-in service.
        /// </summary>
        internal override void onSetPassword(AuthMSG msg)
        {
            msg.Respond(AuthError.NotInternalUser);
        }

        internal override void onForcePassword(AuthMSG msg)
        {
            msg.Respond(AuthError.NotInternalUser);
        }

        internal override void onIsForced(AuthMSG msg)
        {
            msg.Respond(TestResult.NotInternalUser);
        }
    }
}
