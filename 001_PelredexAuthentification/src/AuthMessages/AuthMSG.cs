/*
 * Carries one authentication request through the messaging layer and back. A constructor records
 * the action, the target and whichever credentials that action needs. A handler then supplies the
 * outcome, and a Respond overload writes the result code and returns the message to its sender
 * through SendBack. The result is kept as a plain int, so codes from AuthError, RegError and
 * TestResult can share one field. When retranslate is set, AuthService sends the message back on
 * its next pass instead of dispatching it again.
 */
using System;
using Pelredex.InterfaceAPI;

namespace Pelredex.Authentification.AuthMessages
{
    /// <summary>
    /// Each value selects one handler on the chosen database manager in AuthService's dispatch
    /// switch; Subscribtion routes to onSubscribe.
    /// </summary>
    enum AuthMSGType
    {
        Verify,
        LogIn,
        LogOut,
        Registration,
        UnRegistration,
        SetPassword,
        ForcePassword,
        IsLogged,
        IsForced,
        UserIdRequest,
        Subscribtion
    }

    enum AuthAPIEventType
    {
        LogOut,
        LogIn,
        Delete,
        Force,
        ChangePassword,
        TokenExpiration
    }

    class AuthMSG : IntMessage
    {
        internal AuthMSGType action { get; set; }
        internal AuthObject target { get; set; }
        internal string userName { get; set; }
        internal int userId { get; set; }
        internal uint clientId { get; set; }
        internal string password { get; set; }
        /// <summary>
        /// Set only by Respond, as the int value of whichever result enum was passed to it.
        /// </summary>
        internal int result { get; set; }
        internal Token token { get; set; }
        /// <summary>
        /// Set by AuthService.RetranslateMessage; a queued message carrying this flag skips
        /// dispatch and goes straight back to its sender.
        /// </summary>
        internal bool retranslate { get; set; }

        /// <summary>
        /// Every constructor starts userId at -1 and token at null; fields a constructor does not
        /// name keep their defaults, so clientId is 0 and the strings are null unless set.
        /// </summary>
        internal AuthMSG(AuthMSGType Type, AuthObject Target, uint ClientId, string UserName, string Password)
        {
            action = Type;
            target = Target;
            userName = UserName;
            password = Password;
            clientId = ClientId;
            userId = -1;
            token = null;
            retranslate = false;
        }
        
        internal AuthMSG(AuthMSGType Type, AuthObject Target, string UserName, string Password)
        {
            action = Type;
            target = Target;
            clientId = 0;
            userId = -1;
            userName = UserName;
            password = Password;
            token = null;
            retranslate = false;
        }

        /// <summary>
        /// Used when no password is involved; password becomes an empty string rather than null.
        /// </summary>
        internal AuthMSG(AuthMSGType Type, AuthObject Target, uint ClientId, string UserName)
        {
            action = Type;
            target = Target;
            clientId = ClientId;
            userId = -1;
            userName = UserName;
            password = "";
            token = null;
            retranslate = false;
        }

        internal AuthMSG(AuthMSGType Type, AuthObject Target, uint ClientId)
        {
            action = Type;
            target = Target;
            clientId = ClientId;
            userId = -1;
            userName = "";
            password = "";
            token = null;
            retranslate = false;
        }

        /// <summary>
        /// Unlike the overload above, this one leaves password null and clientId at 0.
        /// </summary>
        internal AuthMSG(AuthMSGType Type, AuthObject Target, string UserName)
        {
            action = Type;
            target = Target;
            userId = -1;
            userName = UserName;
            token = null;
            retranslate = false;
        }

        internal AuthMSG(AuthMSGType Type, AuthObject Target)
        {
            action = Type;
            target = Target;
            userId = -1;
            token = null;
            retranslate = false;
        }
    
        internal AuthMSG(AuthMSGType Type, AuthObject Target, Token token)
        {
            action = Type;
            target = Target;
            userId = -1;
            this.token = token;
            retranslate = false;
        }

        internal AuthMSG(AuthMSGType Type, AuthObject Target, uint ClientId, Token token)
        {
            action = Type;
            target = Target;
            clientId = ClientId;
            userId = -1;
            this.token = token;
            retranslate = false;
        }
        
        /// <summary>
        /// Pairs a token with a password, and fixes clientId at 0.
        /// </summary>
        internal AuthMSG(AuthMSGType Type, AuthObject Target, Token token, string Password)
        {
            action = Type;
            target = Target;
            clientId = 0;
            userId = -1;
            password = Password;
            this.token = token;
            retranslate = false;
        }

        /// <summary>
        /// Stores the code and then replies; the message object itself is the reply, so every other
        /// field goes back exactly as the handler left it.
        /// </summary>
        internal void Respond(AuthError Result)
        {
            result = (int)Result;
            base.SendBack();
        }
        
        internal void Respond(RegError Result)
        {
            result = (int)Result;
            base.SendBack();
        }
        
        internal void Respond(TestResult Result)
        {
            result = (int)Result;
            base.SendBack();
        }

        /// <summary>
        /// Also replaces token, so the reply can carry a newly issued token.
        /// </summary>
        internal void Respond(AuthError Result, Token Token)
        {
            result = (int)Result;
            token = Token;
            base.SendBack();
        }
        
        internal void Respond(RegError Result, Token Token)
        {
            result = (int)Result;
            token = Token;
            base.SendBack();
        }
        
        internal void Respond(TestResult Result, Token Token)
        {
            result = (int)Result;
            token = Token;
            base.SendBack();
        }
    }
}
