/*
 * Performs an OAuth 2 login against a social network for an authentication message and reports the
 * outcome back through the owner. LogIn sends a GET to the authorization URL and hands the
 * response, with the message's user name and password, to the injected redirect parser. On success
 * it either exchanges the returned code for a token with a form POST or uses the parser's value as
 * the token directly. The token is attached to a new or existing external user, the user is saved,
 * and the message is retranslated with its result set.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.Users;

namespace Pelredex.Authentification.SocialNetworks
{
    internal class OAuth2Worker : SNWorker
    {
        readonly string OAuthCodeForTokenURL;
        readonly string OAuthLoginForCodeURL;
        /// <summary>
        /// Holds a ready-made "&amp;redirect_uri=..." fragment, or null when no redirect URL is
        /// given; string.Format renders null as empty text, so both requests then omit the
        /// parameter.
        /// </summary>
        readonly string OAuthRedirectURL;
        readonly string clientId;
        readonly string clientSecret;

        readonly RedirectParser redirectParser;
        /// <summary>
        /// Either "token" or "code", chosen by useToken; LogIn compares against "code" to decide
        /// whether the code-for-token exchange runs.
        /// </summary>
        readonly string responseType;

        /// <summary>
        /// Set only when the array is not null, e.g. {"a=1","b=2"} becomes "a=1&amp;b=2".
        /// </summary>
        private string miscParams;

        public OAuth2Worker(AuthObject Target, RedirectParser redirectParser, string OAuthLoginForCodeURL,
                            string OAuthCodeForTokenURL, string OAuthRedirectURL, string clientId, string clientSecret,
                            bool useToken, string[] miscParams) : base(Target)
        {
            this.OAuthLoginForCodeURL = OAuthLoginForCodeURL;
            this.OAuthCodeForTokenURL = OAuthCodeForTokenURL;
            if (!string.IsNullOrEmpty(OAuthRedirectURL))
                this.OAuthRedirectURL = "&redirect_uri=" + OAuthRedirectURL;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.redirectParser = redirectParser;
            responseType = useToken ? "token" : "code";
            if (miscParams != null)
                this.miscParams = string.Join("&", miscParams);
        }

        public override async Task LogIn(AuthMSG OriginalMessage, ExternalUser User, string scope)
        {
            try
            {
                // With scope "email" and response type "code" the URL reads
                // "...?scope=email&redirect_uri=...&response_type=code&client_id=...".
                var request =
                    WebRequest.Create(string.Format("{0}?scope={1}{2}&response_type={3}&client_id={4}",
                                                    OAuthLoginForCodeURL,
                                                    scope, OAuthRedirectURL, responseType, clientId)) as HttpWebRequest;
                var parser = redirectParser;
                var webResponse = await request.GetResponseAsync();
                // The parser's result field picks the path below; its code field holds the
                // authorization code or, for the token response type, the token itself.
                RedirectResult RedirectResult = await parser(webResponse, OriginalMessage.userName,
                                                       OriginalMessage.password);
                // AuthorizationFailed is passed through as such; every other parser error becomes
                // Error, and the method stops after reporting.
                if (RedirectResult.result != SNLogInError.Success)
                {
                    if (RedirectResult.result == SNLogInError.AuthorizationFailed)
                    {
                        OriginalMessage.result = AMResult.AuthorizationFailed;
                        Owner.RetranslateMessage(OriginalMessage);
                    }
                    else
                    {
                        OriginalMessage.result = AMResult.Error;
                        Owner.RetranslateMessage(OriginalMessage);
                    }
                    return;
                }
                string token;
                DateTime exp;
                if (responseType == "code")
                {
                    request = WebRequest.Create(OAuthCodeForTokenURL) as HttpWebRequest;
                    request.Method = "POST";
                    var data =
                        System.Text.Encoding.UTF8.GetBytes(string.Format(
                            "code={0}&client_id={1}&client_secret={2}{3}&grant_type=authorization_code",
                            RedirectResult.code, clientId, clientSecret, OAuthRedirectURL));
                    request.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength is set before the body is written to the request stream.
                    request.ContentLength = data.Length;
                    request.GetRequestStream().Write(data, 0, data.Length);
                    webResponse = await request.GetResponseAsync();
                    var responseStream = new System.IO.StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                    var answer = await responseStream.ReadToEndAsync();
                    // The token is found by text search: 16 is the length of the quoted key with
                    // its colon and opening quote, so for {"access_token":"abc","expires_in":3600}
                    // the token is "abc". A missing key counts as failed authorization.
                    int tokenIndex = answer.IndexOf("\"access_token\":\"", StringComparison.Ordinal);
                    if (tokenIndex < 0)
                    {
                        OriginalMessage.result = AMResult.AuthorizationFailed;
                        Owner.RetranslateMessage(OriginalMessage);
                        return;
                    }
                    tokenIndex += 16;
                    token = answer.Substring(tokenIndex, answer.IndexOf('"', tokenIndex) - tokenIndex);

                    // 13 skips the quoted key and colon; the number runs up to the first comma,
                    // carriage return or closing brace, so "3600}" means one hour from now.
                    // Without the key the token is given a 100-year expiry.
                    tokenIndex = answer.IndexOf("\"expires_in\":", StringComparison.Ordinal);
                    if (tokenIndex < 0)
                        exp = DateTime.Now.AddYears(100);
                    else
                    {
                        string sTemp = answer.Substring(tokenIndex + 13);
                        exp = DateTime.Now.AddSeconds(int.Parse(sTemp.Substring(0,
                                                                                sTemp.IndexOfAny(new[] {',', '\r', '}'}))));
                    }
                    // The token starts with user id 0; the real id is copied in only after the
                    // user is saved.
                    var usTokenn = new Token(Target, 0, token, exp);

                    // A null user means a first login, so a new external user is created with an
                    // id from DBM.TakeFreeUserId; otherwise only its last token is replaced.
                    if (User == null)
                        User = new ExternalUser(Target, OriginalMessage.userName, usTokenn, DBM.TakeFreeUserId());
                    else
                        User.LastToken = usTokenn;

                    if (DBM.SaveUser(User))
                    {
                        // The chained assignment copies the saved user's id into both the token
                        // and the message.
                        User.LastToken.UserId = OriginalMessage.userId = User.UserId;
                        OriginalMessage.result = AMResult.UserExternalAuthOK;
                        Owner.RetranslateMessage(OriginalMessage);
                    }
                    else
                    {
                        // A failed save is reported with the default AMResult value.
                        OriginalMessage.result = default(AMResult);
                        Owner.RetranslateMessage(OriginalMessage);
                    }
                }
                else
                {
                    // For the token response type no second request is made: the parser's code and
                    // expiry are used as they are.
                    token = RedirectResult.code;
                    exp = RedirectResult.exp;

                    var usTokenn = new Token(Target, 0, token, exp);

                    if (User == null)
                        User = new ExternalUser(Target, OriginalMessage.userName, usTokenn, DBM.TakeFreeUserId());
                    else
                        User.LastToken = usTokenn;

                    if (DBM.SaveUser(User))
                    {
                        User.LastToken.UserId = OriginalMessage.userId = User.UserId;
                        OriginalMessage.result = AMResult.UserExternalAuthOK;
                        Owner.RetranslateMessage(OriginalMessage);
                    }
                    else
                    {
                        OriginalMessage.result = default(AMResult);
                        Owner.RetranslateMessage(OriginalMessage);
                    }
                }
                return;
            }
            catch (Exception)
            {
                // Any exception from either request, the parser, parsing or saving is reported as
                // Error.
                OriginalMessage.result = AMResult.Error;
                Owner.RetranslateMessage(OriginalMessage);
            }
        }
    }
}
