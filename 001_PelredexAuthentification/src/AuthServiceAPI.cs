/*
 * Forms an abstract client for the "AuthService" interface that turns each call into a message and
 * waits for its answer. Each public or protected Send* method builds an AuthMSG with an
 * AuthMSGType and a target, sends it through subscribeInterface.Ask, and then reads the reply
 * fields from the same message object. The numeric result is cast into one of three shared
 * properties, LastAuthError, LastRegError or LastTestResult, and the method returns a bool, id,
 * token or name derived from it. Each call overwrites the property it uses, so read it straight
 * after the call. OAuth2 targets are resolved and registered through OAuthScanMSG and OAuthRegMsg
 * rather than AuthMSG.
 */
using System;

using Pelredex.Subcore;
using Pelredex.InterfaceAPI;
using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.SocialNetworks;

namespace Pelredex.Authentification
{
    public abstract class AuthServiceAPI : BaseAPI
    {
        /// <summary>
        /// This literal text forms the middle segment of every composite name built here, as in
        /// "OAuth2#DeveloperName#example".
        /// </summary>
        private const string DeveloperName="DeveloperName";
        
        /// <summary>
        /// Set by most Send* methods; only SendRegistration writes LastRegError, and only the
        /// IsLogged and IsForced requests write LastTestResult.
        /// </summary>
        public AuthError LastAuthError { get; protected set; }
        public RegError LastRegError { get; private set; }
        public TestResult LastTestResult { get; protected set; }

        protected AuthServiceAPI(MApp app)
            : base(app, "AuthService")
        {
            LastAuthError = AuthError.NoError;
            LastRegError = RegError.NoError;
            LastTestResult = TestResult.False;

            // The handler is hooked up in the constructor, so messages from the interface reach
            // the derived class's ProccessMessage from the start.
            subscribeInterface.MessageReceived += ProccessMessage;
        }
        public abstract event onAuthAPIEvent onLogOut;
        public abstract event onAuthAPIEvent onLogIn;

        protected abstract void ProccessMessage(PelredexInterface sender, EventArgs<IntMessage> e);

        /// <summary>
        /// Always yields an Internal target; for instance, target "users" gives Service
        /// "Internal#DeveloperName#users".
        /// </summary>
        public AuthObject GenerateTarget(string target)
        {
            return new AuthObject("Internal" + "#" + DeveloperName + "#" + target);
        }
        public AuthObject GenerateTarget(AuthTargetType target, string baseName)
        {
            switch (target)
            {
                case AuthTargetType.Internal:
                    return new AuthObject("Internal" + "#" + DeveloperName + "#" + baseName);

                case AuthTargetType.OAuth2:
                    // The name must be built exactly as in TryRegistrateOAuth2Provider, "OAuth2#"
                    // + DeveloperName + "#" + name, or a registered provider will not be found.
                    OAuthScanMSG mess = new OAuthScanMSG("OAuth2" + "#" + DeveloperName + "#" + baseName);
                    subscribeInterface.Ask(mess);

                    // An unknown provider yields null, so callers must check before using the
                    // target.
                    if (!mess.result)
                        return null;
                    // The service is the full composite name, not baseName alone.
                    return new AuthObject(target, mess.ProviderName);

                default:
                    // Any other type gets an empty service name from the single-argument
                    // constructor.
                    return new AuthObject(target);
            }
        }
        /// <summary>
        /// Returns the AuthObject supplied by the handler, or null when it answered with no object.
        /// </summary>
        public AuthObject TryRegistrateOAuth2Provider(string ProviderName, RedirectParser redirectParser, string OAuthLoginForCodeURL, string OAuthCodeForTokenURL, string OAuthRedirectURL, string clientId, string clientSecret, bool useToken, string[] miscParams)
        {
            OAuthRegMsg mess = new OAuthRegMsg("OAuth2" + "#" + DeveloperName + "#" + ProviderName, redirectParser, OAuthLoginForCodeURL, OAuthCodeForTokenURL, OAuthRedirectURL, clientId, clientSecret, useToken, miscParams);
            subscribeInterface.Ask(mess);
            return mess.result;
        }

        /// <summary>
        /// Returns the new user id, or -1 when LastRegError is not NoError.
        /// </summary>
        public int Registration(AuthObject target, string name, string password)
        {
            return SendRegistration(target, name, password);
        }

        public bool IsLogged(AuthObject target, string name) { return SendIsLogged(target, name); }
        public bool IsLogged(AuthObject target, int userId) { return SendIsLogged(target, userId); }
        public bool IsLogged(AuthObject target, Token token) { return SendIsLogged(target, token); }
        /// <summary>
        /// Returns the reply's userId as is; check LastAuthError to tell a failed lookup apart.
        /// </summary>
        public int GetUserId(AuthObject target, string name) { return SendUserIdRequest(target, name); }

        protected bool SendVerify(AuthObject target, string name, string password)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.Verify, target, name, password);
            // The reply fields are read straight after Ask, so the handler must fill them before
            // Ask returns.
            subscribeInterface.Ask(mess);

            // The reply code is cast straight to AuthError; NoError is the only success value.
            LastAuthError = (AuthError)mess.result;

            return LastAuthError == AuthError.NoError;
        }
        protected bool SendVerify(AuthObject target, int userId, string Password)
        {
            // Here the user is identified by userId and password, set in the initializer instead
            // of through constructor arguments.
            AuthMSG mess = new AuthMSG(AuthMSGType.Verify, target)
            {
                userId = userId,
                password = Password
            };

            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendVerify(AuthObject target, uint clientId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.Verify, target, clientId);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendVerify(AuthObject target, Token token)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.Verify, target, token);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }

        protected Token SendLogIn(AuthObject target, uint clientId, string name)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogIn, target, clientId, name);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;

            // On any error the token is discarded and null is returned.
            if (LastAuthError != AuthError.NoError)
                return null;
            return mess.token;
        }
        protected Token SendLogIn(AuthObject target, uint clientId, int userId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogIn, target)
            {
                userId = userId,
                clientId = clientId
            };

            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            if (LastAuthError != AuthError.NoError)
                return null;
            return mess.token;
        }
        /// <summary>
        /// Unlike the overloads above, this returns mess.token without checking the error, so
        /// callers must check LastAuthError themselves.
        /// </summary>
        protected Token SendLogIn(AuthObject target, uint clientId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogIn, target, clientId);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;

            return mess.token;
        }
        /// <summary>
        /// Sends the same LogIn request by client id but returns the reply's userId, with no error
        /// check.
        /// </summary>
        protected int SendLogInForUID(AuthObject target, uint clientId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogIn, target, clientId);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;

            return mess.userId;
        }
        /// <summary>
        /// Sends the same LogIn request by client id but returns the reply's userName, with no
        /// error check.
        /// </summary>
        protected string SendLogForUN(AuthObject target, uint clientId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogIn, target, clientId);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;

            return mess.userName;
        }

        protected bool SendLogIn(AuthObject target, uint clientId, Token token)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogIn, target, clientId, token);
            subscribeInterface.Ask(mess);

            // The assignment inside the comparison records the error and tests it in one step.
            return ((LastAuthError = (AuthError)mess.result) == AuthError.NoError);
        }
                
        /// <summary>
        /// Builds the same LogOut message by client id as SendLogOut(target, uint).
        /// </summary>
        protected bool SendClientLogOut(AuthObject target, uint clientId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogOut, target, clientId);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        
        protected bool SendLogOut(AuthObject target, string name)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogOut, target, name);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendLogOut(AuthObject target, uint ClientId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogOut, target, ClientId);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendLogOut(AuthObject target, Token token)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.LogOut, target, token);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendLogOut(AuthObject target, int UserId)
        {
            // The user is logged out by id, set in the initializer.
            AuthMSG mess = new AuthMSG(AuthMSGType.LogOut, target)
            {
                userId =UserId
            };
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }

        protected int SendRegistration(AuthObject target, string name, string password)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.Registration, target, name, password);
            subscribeInterface.Ask(mess);

            // Registration reports into LastRegError, and LastAuthError keeps its previous value.
            LastRegError = (RegError)mess.result;

            if (LastRegError != RegError.NoError)
                return -1;

            return mess.userId;
        }
        protected bool SendUnRegistration(AuthObject target, string name)
        {
            // Unregistration results go to LastAuthError, not LastRegError.
            AuthMSG mess = new AuthMSG(AuthMSGType.UnRegistration, target, name);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendUnRegistration(AuthObject target, int UserId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.UnRegistration, target)
            {
                userId = UserId
            };

            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendUnRegistration(AuthObject target, Token token)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.UnRegistration, target, token);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }

        protected bool SendSetPassword(AuthObject target, string name, string password)
        {
            // Sets a new password for the user found by name.
            AuthMSG mess = new AuthMSG(AuthMSGType.SetPassword, target, name, password);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendSetPassword(AuthObject target, int UserId, string Password)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.SetPassword, target)
            {
                userId = UserId,
                password = Password
            };

            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendSetPassword(AuthObject target, Token token, string password)
        {

            // The token identifies the user whose password is replaced.
            AuthMSG mess = new AuthMSG(AuthMSGType.SetPassword, target, token, password);

            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }

        protected bool SendForcePassword(AuthObject target, string name)
        {
            // Sends a ForcePassword request for the named user; success is a NoError reply.
            AuthMSG mess = new AuthMSG(AuthMSGType.ForcePassword, target, name);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendForcePassword(AuthObject target, int UserId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.ForcePassword, target)
            {
                userId = UserId
            };

            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }
        protected bool SendForcePassword(AuthObject target, Token token)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.ForcePassword, target, token);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;
            return LastAuthError == AuthError.NoError;
        }

        protected bool SendIsLogged(AuthObject target, string name)
        {
            // Writes LastTestResult and leaves LastAuthError untouched; returns true only when the
            // reply equals TestResult.True.
            AuthMSG mess = new AuthMSG(AuthMSGType.IsLogged, target, name);
            subscribeInterface.Ask(mess);

            LastTestResult = (TestResult)mess.result;
            return LastTestResult == TestResult.True;
        }
        protected bool SendIsLogged(AuthObject target, int UserId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.IsLogged, target)
            {
                userId = UserId
            };

            subscribeInterface.Ask(mess);
            LastTestResult = (TestResult)mess.result;
            return LastTestResult == TestResult.True;
        }
        protected bool SendIsLogged(AuthObject target, Token token)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.IsLogged, target, token);
            subscribeInterface.Ask(mess);

            LastTestResult = (TestResult)mess.result;
            return LastTestResult == TestResult.True;
        }

        protected bool SendIsForced(AuthObject target, string name)
        {
            // Asks whether the named user is marked by ForcePassword, reporting through
            // LastTestResult like IsLogged.
            AuthMSG mess = new AuthMSG(AuthMSGType.IsForced, target, name);
            subscribeInterface.Ask(mess);

            LastTestResult = (TestResult)mess.result;
            return LastTestResult == TestResult.True;
        }
        protected bool SendIsForced(AuthObject target, int UserId)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.IsForced, target)
            {
                userId = UserId
            };

            subscribeInterface.Ask(mess);
            LastTestResult = (TestResult)mess.result;
            return LastTestResult == TestResult.True;
        }
        protected bool SendIsForced(AuthObject target, Token token)
        {
            AuthMSG mess = new AuthMSG(AuthMSGType.IsForced, target, token);
            subscribeInterface.Ask(mess);

            LastTestResult = (TestResult)mess.result;
            return LastTestResult == TestResult.True;
        }

        protected int SendUserIdRequest(AuthObject target, string name)
        {
            // The reply's userId is read even when the request failed.
            AuthMSG mess = new AuthMSG(AuthMSGType.UserIdRequest, target, name);
            subscribeInterface.Ask(mess);

            LastAuthError = (AuthError)mess.result;

            return mess.userId;
        }

        protected bool SendSubscribe(AuthObject target, string name)
        {
            // Subscribes the named user's events on the target; the enum member's spelling must
            // match the one the handler tests.
            AuthMSG mess = new AuthMSG(AuthMSGType.Subscribtion, target, name);
            subscribeInterface.Ask(mess);

            return ((LastAuthError = (AuthError)mess.result) == AuthError.NoError);
        }
        protected bool SendSubscribe(AuthObject target, int userId)
        {
            // The user is subscribed by id, set in the initializer.
            AuthMSG mess = new AuthMSG(AuthMSGType.Subscribtion, target)
            {
                userId = userId
            };

            subscribeInterface.Ask(mess);

            return ((LastAuthError = (AuthError)mess.result) == AuthError.NoError);
        }
        protected bool SendSubscribe(AuthObject target, Token token)
        {
            // The token identifies the user to subscribe; the result is recorded in LastAuthError.
            AuthMSG mess = new AuthMSG(AuthMSGType.Subscribtion, target, token);
            subscribeInterface.Ask(mess);

            return ((LastAuthError = (AuthError)mess.result) == AuthError.NoError);
        }
    }
}
