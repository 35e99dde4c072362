using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Pelredex.Attributes;
using Pelredex.Authentification;
using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.SocialNetworks;
using Pelredex.Graphics;

[assembly: PelredexUID("56117075-ff0b-482c-9dbc-6eb19f1baebc")]

namespace Pelredex.AuthTestApp
{
    /// <summary>
    /// An app that signs its users in with AuthService through the three client APIs, and traces
    /// each result as "Auth job: result". The OAuth2 provider it registers is the one at the address
    /// in PELREDEX_TEST_PROVIDER.
    /// </summary>
    [AppDescription("Auth Test App")]
    public class AuthTestApp : MExtendedThreadApp
    {
        private readonly List<string> _events = new List<string>();

        protected override async Task MainOverride()
        {
            var service = new ServiceAuthAPI(this);
            var client = new ClientAuthAPI(this);
            var admin = new AdminClientAuthAPI(this);
            admin.onLogIn += (user, clientId, sub) => _events.Add("LogIn " + user);
            admin.onLogOut += (user, clientId, sub) => _events.Add("LogOut " + user);
            client.onPasswordChange += (user, clientId, sub) => _events.Add("ChangePassword");
            client.onPasswordForce += (user, clientId, sub) => _events.Add("Force");
            client.onDelete += (user, clientId, sub) => _events.Add("Delete");
            AuthObject users = service.GenerateTarget("users");
            if (service.GetUserId(users, "mira") != -1)
            {
                // The engine started again on the main directory where mira logged in and out.
                Report("restart", () => client.LogIn(users, "mira", "lantern7") + " " + client.LastAuthError + " " + client.CurToken.StrToken + " "
                    + service.IsLogged(users, client.CurToken) + " " + client.SetPassword(users, "lantern8"));
                Trace("Auth done");
                while (true)
                    await Wait();
            }
            int ann = -1;
            Token token = null;

            Report("register", () => (ann = service.Registration(users, "ann", "pw1")) + " " + service.Registration(users, "zed", "pz"));
            Report("register again", () => service.Registration(users, "ann", "other") + " " + service.LastRegError);
            // The admin's subscription logs in on this app's client first, so it hears the logins
            // and logouts of the client API there.
            Report("admin login", () => admin.LogIn(users, "zed", "pz") + " " + admin.LogOut(users));
            Report("login", () => client.LogIn(users, "ann", "pw1") + " " + ((token = client.CurToken).UserId == ann) + " " + token.StrToken.Length);
            await Until("LogIn " + ann);
            Report("wrong password", () => service.LogIn(users, 7, "ann", "bad") + " " + (service.LastAuthError == AuthError.WrongPassword));
            Report("is logged", () => client.IsLogged(users) + " " + admin.IsLogged(users, "ann") + " " + service.IsLogged(users, ann));
            Report("user id", () => service.GetUserId(users, "ann") == ann);
            Report("set password", () => client.SetPassword(users, "pw2"));
            await Until("ChangePassword");
            Report("force password", () => admin.ForcePassword(users, "ann") + " " + admin.IsForced(users, "ann") + " " + client.IsForced(users));
            await Until("Force");
            Report("logout", () => client.LogOut(users) + " " + client.IsLogged(users) + " " + service.IsLogged(users, "ann"));
            await Until("LogOut " + ann);
            Report("token after logout", () => service.LogIn(users, 8, token) + " " + service.LastAuthError + " " + service.IsLogged(users, token));
            Report("new password", () => service.LogIn(users, 8, "ann", "pw1") + " " + service.LogIn(users, 8, "ann", "pw2"));
            // A logout of a user that no API subscribed to keeps it logged, so its token verifies
            // and logs in again on another client.
            Report("verify token", () => service.LogOut(users, "ann") + " " + service.LogIn(users, 9, token));
            Report("unregister", () => client.LogIn(users, "zed", "pz") + " " + admin.UnRegistration(users, "zed") + " " + service.GetUserId(users, "zed"));
            // mira takes zed's freed id, and logs in and out once the events are traced.
            int mira = service.Registration(users, "mira", "lantern7");
            await Until("Delete");
            Trace("Auth events: " + string.Join(", ", _events));
            Report("mira", () => (mira != -1) + " " + client.LogIn(users, "mira", "lantern7") + " " + client.CurToken.StrToken + " " + client.LogOut(users));

            string provider = Environment.GetEnvironmentVariable("PELREDEX_TEST_PROVIDER");
            AuthObject registered = null;
            Report("oauth2 register", () => (registered = service.TryRegistrateOAuth2Provider("stand", SignIn, provider + "oauth/authorize",
                provider + "oauth/access_token", provider + "done", "app1", "secret1", false, null)).Type + " " + registered.Service);
            Report("oauth2 scan", () => (service.GenerateTarget(AuthTargetType.OAuth2, "stand") == registered) + " " + (service.GenerateTarget(AuthTargetType.OAuth2, "none") == null));
            Report("oauth2 sign-in", () => client.LogIn(registered, "eve", "pe") + " " + client.CurToken.StrToken + " " + Math.Round((client.CurToken.Expiration - DateTime.Now).TotalMinutes));
            Report("oauth2 wrong password", () => service.LogIn(registered, 30, "eve", "bad") + " " + (service.LastAuthError == AuthError.WrongPassword));
            Report("vkontakte", () => service.LogIn(service.GenerateTarget(AuthTargetType.VKontakte, null), 31, "vic", "pv"));
            Report("facebook", () => service.LogIn(service.GenerateTarget(AuthTargetType.Facebook, null), 32, "fay", "pf"));
            Trace("Auth done");

            while (true)
                await Wait();
        }

        /// <summary>
        /// Handles what comes in until the event is there, for ten seconds at most.
        /// </summary>
        private async Task Until(string evt)
        {
            var end = DateTime.Now.AddSeconds(10);
            Schedule(200, () => DateTime.Now < end);
            while (!_events.Contains(evt) && DateTime.Now < end)
                await Wait();
        }

        /// <summary>
        /// The app's RedirectParser for its provider: posts the login form with the user's login
        /// and password and takes the code from the redirect.
        /// </summary>
        private static async Task<RedirectResult> SignIn(WebResponse page, string login, string password)
        {
            string html = await new StreamReader(page.GetResponseStream()).ReadToEndAsync();
            var fields = Regex.Matches(html, "name=\"(\\w+)\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
            var request = (HttpWebRequest)WebRequest.Create(new Uri(page.ResponseUri, "login"));
            request.Method = "POST";
            request.AllowAutoRedirect = false;
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] data = Encoding.UTF8.GetBytes(string.Join("&", fields) + "&email=" + Uri.EscapeDataString(login) + "&pass=" + Uri.EscapeDataString(password));
            using (var stream = await request.GetRequestStreamAsync())
                stream.Write(data, 0, data.Length);
            using (var response = await request.GetResponseAsync())
            {
                string location = response.Headers["Location"];
                if (location == null)
                    return new RedirectResult(SNLogInError.AuthorizationFailed);
                return new RedirectResult(SNLogInError.Success, location.Substring(location.IndexOf("code=") + 5));
            }
        }

        private void Report(string job, Func<object> run)
        {
            string result;
            try
            {
                result = Convert.ToString(run());
            }
            catch (Exception e)
            {
                result = e.ToString();
            }
            Trace("Auth " + job + ": " + result);
        }
    }
}
