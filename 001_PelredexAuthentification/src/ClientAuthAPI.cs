/*
 * Keeps one login session for the calling client, with CurToken and Logged recording the current
 * state. Most calls check Logged first and refuse with AuthError.AlreadyLoggedIn or NotLoggedIn
 * instead of sending anything. A successful login stores the token and subscribes with it, and
 * ProccessMessage turns the AuthAPIEventMsg messages that arrive into delegate calls. Logout and
 * delete events clear Logged, so a later LogIn is allowed again. Password and deregistration calls
 * act on CurToken rather than on a name or id.
 */
using System;
using PelredexInterface = Pelredex.InterfaceAPI.PelredexInterface;
using APIRestricts =  Pelredex.InterfaceAPI.APIRestricts;
using APITargets =  Pelredex.InterfaceAPI.APITargets;
using MApp = Pelredex.Subcore.MApp;
using AuthError = Pelredex.Authentification.AuthMessages.AuthError;
using AuthAPIEventType = Pelredex.Authentification.AuthMessages.AuthAPIEventType;
using AuthAPIEventMsg = Pelredex.Authentification.AuthMessages.AuthAPIEventMsg;
using IntMessage = Pelredex.InterfaceAPI.IntMessage;

namespace Pelredex.Authentification
{
    [APIRestricts(APITargets.ClientOnly)]
    public sealed class ClientAuthAPI : AuthServiceAPI
    {
        /// <summary>
        /// These are public delegate fields, unlike onLogIn and onLogOut, which are events over
        /// private backing delegates. Every one of them is null until a handler is set.
        /// </summary>
        public onAuthAPIEvent onDelete;
        private onAuthAPIEvent _onLogOut;
        private onAuthAPIEvent _onLogIn;
        public onAuthAPIEvent onPasswordChange;
        public onAuthAPIEvent onPasswordForce;

        #region API Methodes
        public ClientAuthAPI(MApp app)
            : base(app)
        {
            CurToken = null;
            Logged = false;
        }
        protected override void ProccessMessage(PelredexInterface sender, EventArgs<IntMessage> e)
        {
            var msg = e.Value as AuthAPIEventMsg;
            if (msg == null) return;
            switch (msg.Type)
            {
                // Forwarded events pass 0 as the client id, except the login event, which keeps
                // msg.ClientId.
                case AuthAPIEventType.LogOut:
                    Logged = false;
                    if (_onLogOut != null) _onLogOut(msg.UserId, 0, msg.SubId);
                    break;
                case AuthAPIEventType.LogIn:
                    if (_onLogIn != null) _onLogIn(msg.UserId, msg.ClientId, msg.SubId);
                    break;
                case AuthAPIEventType.Delete:
                    Logged = false;
                    if (onDelete != null) onDelete(msg.UserId, 0, msg.SubId);
                    break;
                case AuthAPIEventType.ChangePassword:
                    if (onPasswordChange != null) onPasswordChange(msg.UserId, 0, msg.SubId);
                    break;
                case AuthAPIEventType.Force:
                    if (onPasswordForce != null) onPasswordForce(msg.UserId, 0, msg.SubId);
                    break;
            }
        }
        public bool LogIn(AuthObject target, string name, string password)
        {
            if (!Logged)
            {
                // Verification runs first, and CurToken is assigned only when it succeeds. Logged
                // becomes true only for a non-null token. Example: verification passes but login
                // returns null, so Logged is false, no subscription is sent, and the method
                // returns false.
                Logged = SendVerify(target, name, password) &&
                         (CurToken = SendLogIn(target, App.ClientID, name)) != null;
                if (Logged) SendSubscribe(target, CurToken);
                return CurToken != null;
            }
            LastAuthError = AuthError.AlreadyLoggedIn;
            return false;
        }

        public bool LogIn(AuthObject target, int userId, string password)
        {
            CurToken = null;
            if (!Logged)
            {
                Logged = SendVerify(target, userId, password) &&
                         (CurToken = SendLogIn(target, App.ClientID, userId)) != null;
                if (Logged) SendSubscribe(target, CurToken);
                return CurToken != null;
            }
            LastAuthError = AuthError.AlreadyLoggedIn;
            return false;
        }
        public bool LogIn(AuthObject target)
        {
            if (!Logged)
            {
                Logged = SendVerify(target, App.ClientID) &&
                         (CurToken = SendLogIn(target, App.ClientID)) != null;
                // Unlike the overloads above, the return value depends on Logged alone.
                if (!Logged) return false;
                SendSubscribe(target, CurToken);
                return true;
            }
            LastAuthError = AuthError.AlreadyLoggedIn;
            return false;
        }
        public int LogInForUID(AuthObject target)
        {
            if (!Logged)
            {
                // Logged is set from verification alone, before any login request is sent.
                if (!(Logged = SendVerify(target, App.ClientID))) return -1;
                CurToken = SendLogIn(target, App.ClientID);
                SendSubscribe(target, CurToken);
                return CurToken.UserId;
            }
            LastAuthError = AuthError.AlreadyLoggedIn;
            return -1;
        }

        /// <summary>
        /// Returns !Logged, which is true after a successful logout and also when the client was
        /// already logged out; in the second case LastAuthError is set to NotLoggedIn. If logout
        /// fails, Logged stays true and CurToken is kept.
        /// </summary>
        public bool LogOut(AuthObject target)
        {
            if (Logged)
            {
                if (!(Logged = !SendLogOut(target, App.ClientID))) CurToken = null;
            }
            else LastAuthError = AuthError.NotLoggedIn;
            return !Logged;
        }

        public bool UnRegistration(AuthObject target)
        {
            // Logged becomes false exactly when deregistration succeeds, and the returned value
            // mirrors that.
            if (Logged)
                return !(Logged = !SendUnRegistration(target, CurToken));
            LastAuthError = AuthError.NotLoggedIn;
            return false;
        }

        public bool SetPassword(AuthObject target, string newPassword)
        {
            if (Logged)
                return SendSetPassword(target, CurToken, newPassword);
            LastAuthError = AuthError.NotLoggedIn;
            return false;
        }

        /// <summary>
        /// There is no Logged check here, so a null CurToken is passed to the base call as it is.
        /// </summary>
        public bool IsLogged(AuthObject target)
        {
            return (SendIsLogged(target, CurToken));
        }

        public bool IsForced(AuthObject target)
        {
            return (SendIsForced(target, CurToken));
        }

        /// <summary>
        /// Set only by this class. It is null before the first successful login and after a
        /// successful LogOut.
        /// </summary>
        public Token CurToken { get; private set; }
        public bool Logged { get; private set; }
        #endregion

        #region APIEvents

        public override event onAuthAPIEvent onLogOut
        {
            add { _onLogOut += value; }
            remove { _onLogOut -= value; }
        }

        public override event onAuthAPIEvent onLogIn
        {
            add { _onLogIn += value; }
            remove { _onLogIn -= value; }
        }
        #endregion


    }
}
