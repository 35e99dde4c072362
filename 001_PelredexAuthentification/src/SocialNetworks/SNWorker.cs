/*
 * Base for workers that log users in through an external network for one AuthObject target, which
 * is fixed at construction. DBM and Owner are fields set from outside, and each subclass supplies
 * the asynchronous LogIn.
 */
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.DBManagers;
using Pelredex.Authentification.Users;
using Pelredex.InterfaceAPI;

namespace Pelredex.Authentification.SocialNetworks
{
    abstract class SNWorker
    {
        internal ExternalDB DBM;
        internal AuthService Owner;
        public AuthObject Target { get; private set; }

        protected SNWorker(AuthObject target)
        {
            Target = target;
        }
        public abstract Task LogIn(AuthMSG OriginalMessage, ExternalUser User, string scope);
    }
}
