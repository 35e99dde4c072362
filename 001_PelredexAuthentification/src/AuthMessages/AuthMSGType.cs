/*
 * Lists the operation codes that AuthServiceAPI puts into each AuthMSG to choose which request the
 * auth service handles.
 */
using Pelredex.DBService.DBMessages;

namespace Pelredex.Authentification.AuthMessages
{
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

        Subscribtion,
    }
}
