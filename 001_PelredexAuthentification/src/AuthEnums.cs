/*
 * Defines the kinds of authentication target and the numeric result codes returned in auth
 * messages. The three result enums give the same names to codes 0 to 3, so an int result holding
 * one of those failures reads the same under any of them.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.Authentification
{
    [DBContract]
    public enum AuthTargetType
    {
        Internal,
        OAuth2,
        VKontakte,
        Facebook
    }
}

namespace Pelredex.Authentification.AuthMessages
{
    public enum AuthError
    {
        DataBaseUnknownError,
        NotInternalUser,
        NotExternalUser,
        FeatureNotSupported,
        
        /// <summary>
        /// Success starts at 10 and request-specific failures start at 20, which keeps the groups
        /// apart inside the shared int result.
        /// </summary>
        NoError = 10,
        TokenExpired,

        WrongNameOrPassword = 20,
        WrongUserIdOrPassword,
        ClientIsNotLogged,
        AlreadyLoggedIn,
        NotLoggedIn,
        ExternalAuthServiceError,
        WrongToken,
        ClientIsAlreadyLogged,
        ClientDoesNotMatch,
        WrongPassword = WrongNameOrPassword
    }

    public enum RegError
    {
        DataBaseUnknownError,
        NotInternalUser,
        NotExternalUser,
        FeatureNotSupported,

        NoError = 10,
        WrongName = 20,
        WrongPassword,
        AlreadyRegistered
    }

    public enum TestResult
    {
        DataBaseUnknownError,
        NotInternalUser,
        NotExternalUser,
        FeatureNotSupported,

        TokenExpired = 11,
        True = 20,
        False,
        NoSuchUser,

        /// <summary>
        /// These are aliases: LoggedIn and NoError both equal True (20), and LoggedOut and
        /// NegativeTest both equal False (21).
        /// </summary>
        LoggedIn = True,
        LoggedOut = False,
        NoError = True,
        NegativeTest = False
    }
}
