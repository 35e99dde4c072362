// Stand-in for the sign-in services 001 Authentification signs its users in at: VKontakte,
// Facebook and any OAuth2 provider an app registers (sign-in services are not rebuilt here). It is
// a small OAuth2 provider on loopback with the code flow the workers use: under any path,
// "<path>/authorize" answers a login page whose form posts "email" and "pass" (the fields of the
// VKontakte and Facebook forms) with its hidden inputs to "<path>/login", which redirects to the
// redirect_uri with a code when the user and password are known and shows the page again when not;
// "<path>/access_token" takes a code once, for the client it was given to, and answers
// {"access_token":"...","expires_in":3600}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace OAuth2Provider
{
    public sealed class Provider : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<string, string> _users;
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private readonly List<string> _issued = new List<string>();

        /// <summary>
        /// Serves on 127.0.0.1 at the port (a free one for 0) for the users given as login and
        /// password.
        /// </summary>
        public Provider(int port, IDictionary<string, string> users)
        {
            _users = users;
            if (port == 0)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        /// <summary>
        /// The tokens given out, as "path login token".
        /// </summary>
        public IList<string> Issued
        {
            get { lock (_issued) return _issued.ToList(); }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.Url.AbsolutePath;
            NameValueCollection fields = request.QueryString;
            if (request.HttpMethod == "POST")
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    fields = HttpUtility.ParseQueryString(reader.ReadToEnd());

            if (path.EndsWith("/authorize"))
                Write(response, 200, "text/html", Page(fields, ""));
            else if (path.EndsWith("/login"))
            {
                string password;
                string login = fields["email"] ?? "";
                if (!_users.TryGetValue(login, out password) || password != fields["pass"])
                {
                    Write(response, 200, "text/html", Page(fields, "<p>Wrong login or password</p>"));
                    return;
                }
                string code = NewString();
                lock (_codes)
                    _codes[code] = fields["client_id"] + " " + login;
                string redirect = fields["redirect_uri"] ?? "";
                response.StatusCode = 302;
                response.RedirectLocation = redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code;
            }
            else if (path.EndsWith("/access_token"))
            {
                string owner;
                lock (_codes)
                {
                    if (!_codes.TryGetValue(fields["code"] ?? "", out owner) || owner.Split(' ')[0] != fields["client_id"])
                    {
                        Write(response, 400, "application/json", "{\"error\":\"invalid_grant\"}");
                        return;
                    }
                    _codes.Remove(fields["code"]);
                }
                string token = NewString();
                lock (_issued)
                    _issued.Add(path + " " + owner.Split(' ')[1] + " " + token);
                Write(response, 200, "application/json", "{\"access_token\":\"" + token + "\",\"expires_in\":3600}");
            }
            else
                Write(response, 404, "text/plain", "Not found");
        }

        /// <summary>
        /// The login page: the form keeps the client, the redirect address and the state of the
        /// authorize request in hidden inputs.
        /// </summary>
        private static string Page(NameValueCollection fields, string message)
        {
            var page = new StringBuilder("<html><body>" + message + "<form method=\"post\" action=\"login\">");
            foreach (string name in new[] { "client_id", "redirect_uri", "state" })
                page.Append("<input type=\"hidden\" name=\"" + name + "\" value=\"" + WebUtility.HtmlEncode(fields[name] ?? "") + "\">");
            page.Append("<input type=\"text\" name=\"email\"><input type=\"password\" name=\"pass\"><input type=\"submit\" value=\"Log in\"></form></body></html>");
            return page.ToString();
        }

        private static void Write(HttpListenerResponse response, int status, string type, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        private static string NewString()
        {
            byte[] bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
