/*
 * Wraps the base class's Send* calls for a client-side caller that can act on any user of an
 * AuthObject target, not only on itself. Login and client logout first verify the calling app's
 * own ClientID and only then act. The other operations pass a name, user id or token straight
 * through. ProccessMessage routes incoming AuthAPIEventMsg messages to the private logout and
 * login delegates, which the overriding events fill. No login state is kept here, so each result
 * comes only from the base calls.
 */
using System;
using PelredexInterface = Pelredex.InterfaceAPI.PelredexInterface;
using APIRestricts =  Pelredex.InterfaceAPI.APIRestricts;
using APITargets =  Pelredex.InterfaceAPI.APITargets;
using MApp = Pelredex.Subcore.MApp;
using IntMessage = Pelredex.InterfaceAPI.IntMessage;
using AuthError = Pelredex.Authentification.AuthMessages.AuthError;
using AuthAPIEventType = Pelredex.Authentification.AuthMessages.AuthAPIEventType;
using AuthAPIEventMsg = Pelredex.Authentification.AuthMessages.AuthAPIEventMsg;

namespace Pelredex.Authentification
{
    [APIRestricts(APITargets.ClientOnly)]
    public sealed class AdminClientAuthAPI : AuthServiceAPI
    {
        /// <summary>
        /// Backing delegates for the overridden events. They stay null until a handler is added,
        /// which is why ProccessMessage checks them before invoking.
        /// </summary>
        private onAuthAPIEvent _onLogOut;
        private onAuthAPIEvent _onLogIn;

        #region API methodes
        public AdminClientAuthAPI(MApp app)
            : base(app)
        {
        }
        /// <summary>
        /// Only LogOut and LogIn events are raised. Any other AuthAPIEventType is ignored, and the
        /// user, client and subscription ids are forwarded unchanged.
        /// </summary>
        protected override void ProccessMessage(PelredexInterface sender, EventArgs<IntMessage> e)
        {
            var msg = e.Value as AuthAPIEventMsg;
            // Messages that are not an AuthAPIEventMsg are dropped without a response.
            if (msg == null) return;
            switch (msg.Type)
            {
                case AuthAPIEventType.LogOut:
                    if (_onLogOut != null) _onLogOut(msg.UserId, msg.ClientId, msg.SubId);
                    break;
                case AuthAPIEventType.LogIn:
                    if (_onLogIn != null) _onLogIn(msg.UserId, msg.ClientId, msg.SubId);
                    break;
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so a failed verification sends no login request. Success
        /// only means the returned token was non-null; the token itself is discarded.
        /// </summary>
        public bool LogIn(AuthObject target, string name, string password)
        {
            return SendVerify(target, name, password) && SendLogIn(target, App.ClientID, name) != null;
        }

        public bool LogIn(AuthObject target, int userId, string password)
        {
            return SendVerify(target, userId, password) && SendLogIn(target, App.ClientID, userId) != null;
        }

        /// <summary>
        /// Verifies and logs in as the app's own ClientID. A null result covers both a failed
        /// verification and a failed login.
        /// </summary>
        public Token LogIn(AuthObject target)
        {
            if (!SendVerify(target, App.ClientID)) return null;
            return SendLogIn(target, App.ClientID);
        }

        /// <summary>
        /// Returns -1 when verification fails; otherwise the value comes straight from
        /// SendLogInForUID.
        /// </summary>
        public int LogInForUID(AuthObject target)
        {
            if (!SendVerify(target, App.ClientID)) return -1;
            return SendLogInForUID(target, App.ClientID);
        }

        public bool IsForced(AuthObject target, string name)
        {
            return SendIsForced(target, name);
        }

        public bool IsForced(AuthObject target, int userId)
        {
            return SendIsForced(target, userId);
        }

        public bool IsForced(AuthObject target, Token token)
        {
            return SendIsForced(target, token);
        }

        /// <summary>
        /// Ends the session bound to this app's ClientID, and only after that client verifies. The
        /// name, id and token overloads below skip verification.
        /// </summary>
        public bool LogOut(AuthObject target)
        {
            return SendVerify(target, App.ClientID) && SendClientLogOut(target, App.ClientID);
        }

        public bool LogOut(AuthObject target, string name)
        {
            return SendLogOut(target, name);
        }


        public bool LogOut(AuthObject target, int userId)
        {
            return SendLogOut(target, userId);
        }

        public bool LogOut(AuthObject target, Token token)
        {
            return SendLogOut(target, token);
        }


        public bool UnRegistration(AuthObject target, string name)
        {
            return SendUnRegistration(target, name);
        }

        public bool UnRegistration(AuthObject target, int userId)
        {
            return SendUnRegistration(target, userId);
        }

        public bool UnRegistration(AuthObject target, Token token)
        {
            return SendUnRegistration(target, token);
        }

        public bool SetPassword(AuthObject target, string name, string password)
        {
            return SendSetPassword(target, name, password);
        }

        public bool SetPassword(AuthObject target, int userId, string password)
        {
            return SendSetPassword(target, userId, password);
        }

        public bool SetPassword(AuthObject target, Token token, string password)
        {
            return SendSetPassword(target, token, password);
        }

        public bool ForcePassword(AuthObject target, string name)
        {
            return SendForcePassword(target, name);
        }

        public bool ForcePassword(AuthObject target, int userId)
        {
            return SendForcePassword(target, userId);
        }

        public bool ForcePassword(AuthObject target, Token token)
        {
            return SendForcePassword(target, token);
        }
        #endregion

        #region API Events
        /// <summary>
        /// The explicit add/remove accessors store handlers in the private delegates, so
        /// ProccessMessage can raise them directly.
        /// </summary>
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
