using System;

namespace Pelredex.Authentification
{
    /// <summary>
    /// The token a login hands out for one user of one auth target: its string, which later calls
    /// name the user by, and the time it expires.
    /// </summary>
    public class Token
    {
        internal Token(AuthObject target, int userId, string strToken, DateTime expiration)
        {
            UserId = userId;
            StrToken = strToken;
            Expiration = expiration;
        }

        public int UserId { get; internal set; }
        public string StrToken { get; private set; }
        public DateTime Expiration { get; private set; }
    }
}
