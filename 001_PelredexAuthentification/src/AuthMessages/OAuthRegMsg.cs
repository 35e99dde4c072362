/*
 * Defines the request that asks the auth service to register an OAuth2 provider. It carries the
 * provider's URLs, client credentials, redirect parser, token flag and extra parameters. The
 * handler answers through one of the two Respond overloads, which store the outcome in result
 * before sending the message back. A null result means no provider object was produced, and
 * TryRegistrateOAuth2Provider returns that null to its caller unchanged.
 */
using Pelredex.InterfaceAPI;
using Pelredex.Authentification.SocialNetworks;

namespace Pelredex.Authentification.AuthMessages
{
    class OAuthRegMsg : IntMessage
    {
        public OAuthRegMsg(string ProviderName, RedirectParser redirectParser, string OAuthLoginForCodeURL, string OAuthCodeForTokenURL, string OAuthRedirectURL, string clientId, string clientSecret, bool useToken, string[] miscParams)
        {
            this.ProviderName = ProviderName;
            this.OAuthLoginForCodeURL = OAuthLoginForCodeURL;
            this.OAuthCodeForTokenURL = OAuthCodeForTokenURL;
            this.OAuthRedirectURL = OAuthRedirectURL;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.redirectParser = redirectParser;
            this.useToken = useToken;
            this.miscParams = miscParams;
        }

        internal string ProviderName { get; private set; }
        internal RedirectParser redirectParser { get; private set; }
        internal string OAuthLoginForCodeURL { get; private set; }
        internal string OAuthCodeForTokenURL { get; private set; }
        internal string OAuthRedirectURL { get; private set; }
        internal string clientId { get; private set; }
        internal string clientSecret { get; private set; }
        internal string[] miscParams { get; private set; }
        internal bool useToken { get; private set; }
        /// <summary>
        /// Stays null until Respond(AuthObject) is called; Respond() explicitly resets it to null.
        /// </summary>
        internal AuthObject result { get; private set; }

        public void Respond()
        {
            // Clearing result first makes a reply with no object read as failure, even if the
            // message was answered before.
            result = null;
            SendBack();
        }
        public void Respond(AuthObject result)
        {
            // The result is stored before SendBack so the sender sees it as soon as the reply
            // arrives.
            this.result = result;
            SendBack();
        }
    }
}
