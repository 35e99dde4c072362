using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace Pelredex.Authentification.SocialNetworks
{
    /// <summary>
    /// The RedirectParser of VKWorker and FBWorker: fills the provider's login page as a user
    /// would, posting its hidden inputs with the login as "email" and the password as "pass" (the
    /// fields of both providers' forms), and reads the code from the redirect it answers.
    /// </summary>
    static class LoginForm
    {
        internal static async Task<RedirectResult> Parse(WebResponse page, string login, string password)
        {
            string html;
            using (var reader = new StreamReader(page.GetResponseStream(), Encoding.UTF8))
                html = await reader.ReadToEndAsync();
            Match form = Regex.Match(html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            if (!form.Success)
                return new RedirectResult(SNLogInError.AuthFormNotRecieved);
            var fields = new StringBuilder("email=" + HttpUtility.UrlEncode(login) + "&pass=" + HttpUtility.UrlEncode(password));
            foreach (Match input in Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\"", RegexOptions.IgnoreCase))
                fields.Append("&" + input.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(input.Groups[2].Value)));

            var uri = new Uri(page.ResponseUri, HttpUtility.HtmlDecode(form.Groups[1].Value));
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] data = Encoding.UTF8.GetBytes(fields.ToString());
            request.ContentLength = data.Length;
            request.AllowAutoRedirect = false;
            using (var stream = await request.GetRequestStreamAsync())
                stream.Write(data, 0, data.Length);
            string location;
            using (var response = await request.GetResponseAsync())
                location = response.Headers["Location"];
            // A page instead of a redirect is the login form again: the password was refused.
            if (location == null)
                return new RedirectResult(SNLogInError.AuthorizationFailed);
            var query = HttpUtility.ParseQueryString(new Uri(uri, location).Query);
            if (query["code"] != null)
                return new RedirectResult(SNLogInError.Success, query["code"]);
            if (query["error"] != null)
                return new RedirectResult(SNLogInError.AuthorizationFailed);
            return new RedirectResult(SNLogInError.RedirectExpected);
        }
    }
}
