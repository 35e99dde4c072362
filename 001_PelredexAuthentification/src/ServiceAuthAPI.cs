/*
 * Wraps the base class's Send* calls for a service caller, which names the client id explicitly
 * instead of using its own app's ClientID. Login overloads verify the given credentials or client
 * first and only then send the login. Client logout likewise verifies before logging out. Other
 * operations forward a name, user id or token unchanged. ProccessMessage turns LogIn and LogOut
 * AuthAPIEventMsg messages into calls on the private delegates behind the overridden events, and
 * no session state is kept.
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
    [APIRestricts(APITargets.ServiceOnly)]
    public sealed class ServiceAuthAPI : AuthServiceAPI
    {
        /// <summary>
        /// Backing delegates for the events below. They are null until a handler is added, hence
        /// the checks before invoking them.
        /// </summary>
        private onAuthAPIEvent _onLogOut;
        private onAuthAPIEvent _onLogIn;

        #region API methodes
        public ServiceAuthAPI(MApp app)
            : base(app)
        {
        }
        protected override void ProccessMessage(PelredexInterface sender, EventArgs<IntMessage> e)
        {
            var msg = e.Value as AuthAPIEventMsg;
            if (msg == null) return;
            // Other event types are ignored, and the user, client and subscription ids are passed
            // through unchanged.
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
        /// The &amp;&amp; short-circuits, so a failed verification sends no login. The token
        /// returned by SendLogIn is only tested for null.
        /// </summary>
        public bool LogIn(AuthObject target, uint clientId, string name, string password)
        {
            return SendVerify(target, name, password) && SendLogIn(target, clientId, name) != null;
        }

        public bool LogIn(AuthObject target, uint clientId, int userId, string password)
        {
            return SendVerify(target, userId, password) && SendLogIn(target, clientId, userId) != null;
        }

        /// <summary>
        /// Here SendLogIn returns a bool rather than a token, so its result is combined directly.
        /// </summary>
        public bool LogIn(AuthObject target, uint clientId, Token token)
        {
            return SendVerify(target, token) && SendLogIn(target, clientId, token);
        }
        /// <summary>
        /// Returns null when verification fails; otherwise it returns whatever SendLogForUN gives
        /// for that client.
        /// </summary>
        public string LogIn(AuthObject target, uint clientId)
        {
            if (!SendVerify(target, clientId)) return null;
            return SendLogForUN(target, clientId);
        }
        /// <summary>
        /// A result of -1 means verification failed; otherwise the base call's result is returned
        /// unchanged.
        /// </summary>
        public int LogInForUID(AuthObject target, uint clientId)
        {
            if (!SendVerify(target, clientId)) return -1;
            return SendLogInForUID(target, clientId);
        }

        /// <summary>
        /// The client is verified first. The name, token and user-id logouts below skip
        /// verification.
        /// </summary>
        public bool LogOut(AuthObject target, uint clientId)
        {
            return SendVerify(target, clientId) && SendClientLogOut(target, clientId);
        }

        public bool LogOut(AuthObject target, string name)
        {
            return SendLogOut(target, name);
        }

        public bool LogOut(AuthObject target, Token token)
        {
            return SendLogOut(target, token);
        }

        public bool LogOutByUID(AuthObject target, int userId)
        {
            return SendLogOut(target, userId);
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
        /// The explicit accessors route handlers into the private delegates, so ProccessMessage can
        /// raise them.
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
