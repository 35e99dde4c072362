/*
 * Declares the redirect-parsing callback handed to OAuth2 workers and the possible outcomes of a
 * social network login attempt.
 */
using System.Threading.Tasks;

namespace Pelredex.Authentification.SocialNetworks
{
    public delegate Task<RedirectResult> RedirectParser(System.Net.WebResponse Redirrect, string login, string password);
    public enum SNLogInError{
        AuthFormNotRecieved,
        AuthorizationFailed,
        RedirectExpected,
        FormError,
        Success
    }
}
