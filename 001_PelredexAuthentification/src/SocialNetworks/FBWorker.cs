using System;

namespace Pelredex.Authentification.SocialNetworks
{
    /// <summary>
    /// Signs in at Facebook with its OAuth2 code flow. The provider's address is the setting
    /// PELREDEX_FB_URL (an environment variable of the engine, by default
    /// https://graph.facebook.com/oauth), under which it serves /authorize and /access_token; the
    /// Facebook app's id and secret are PELREDEX_FB_CLIENT_ID and PELREDEX_FB_CLIENT_SECRET.
    /// </summary>
    internal class FBWorker : OAuth2Worker
    {
        static readonly string URL = Environment.GetEnvironmentVariable("PELREDEX_FB_URL") ?? "https://graph.facebook.com/oauth";

        public FBWorker(AuthObject Target)
            : base(Target, LoginForm.Parse, URL + "/authorize", URL + "/access_token", "https://www.facebook.com/connect/login_success.html",
                   Environment.GetEnvironmentVariable("PELREDEX_FB_CLIENT_ID"), Environment.GetEnvironmentVariable("PELREDEX_FB_CLIENT_SECRET"), false, null)
        {
        }
    }
}
