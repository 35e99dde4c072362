/*
 * Stores users authenticated by an outside service, recording their target and token. Its IsLogged
 * hides the base property, so the value read depends on whether the reference is typed as
 * ExternalUser or AuthUser.
 */
using Pelredex.DBService;
using Pelredex.DBService.DBAttributes;

namespace Pelredex.Authentification.Users
{
    [DBContract]
    class ExternalUser : AuthUser
    {
        [DBMember]
        public new bool IsLogged { get; set; }

        public ExternalUser()
        {
        }
        
        internal ExternalUser(AuthObject target, string name, Token token, int userId)
            : base(name, userId)
        {
            AuthServer = target;
            LastToken = token;
        }
    }
}
