using System;

namespace Pelredex.Authentification.SocialNetworks
{
    /// <summary>
    /// What a RedirectParser found in the provider's redirect: whether the sign-in succeeded, the
    /// code (or, in token flow, the access token) and the token's expiry.
    /// </summary>
    public class RedirectResult
    {
        public RedirectResult(SNLogInError result, string code = null, DateTime exp = default(DateTime))
        {
            this.result = result;
            this.code = code;
            this.exp = exp;
        }

        public SNLogInError result { get; private set; }
        public string code { get; private set; }
        public DateTime exp { get; private set; }
    }
}
