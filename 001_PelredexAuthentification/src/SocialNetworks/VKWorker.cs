using System;

namespace Pelredex.Authentification.SocialNetworks
{
    /// <summary>
    /// Signs in at VKontakte with its OAuth2 code flow. The provider's address is the setting
    /// PELREDEX_VK_URL (an environment variable of the engine, by default https://oauth.vk.com),
    /// under which it serves /authorize and /access_token; the VKontakte app's id and secret are
    /// PELREDEX_VK_CLIENT_ID and PELREDEX_VK_CLIENT_SECRET.
    /// </summary>
    internal class VKWorker : OAuth2Worker
    {
        static readonly string URL = Environment.GetEnvironmentVariable("PELREDEX_VK_URL") ?? "https://oauth.vk.com";

        public VKWorker(AuthObject Target)
            : base(Target, LoginForm.Parse, URL + "/authorize", URL + "/access_token", URL + "/blank.html",
                   Environment.GetEnvironmentVariable("PELREDEX_VK_CLIENT_ID"), Environment.GetEnvironmentVariable("PELREDEX_VK_CLIENT_SECRET"), false, null)
        {
        }
    }
}
