/*
 * Stores users with local passwords, which are kept only as SHA-256 hex hashes, and issues random
 * tokens for them.
 */
using System;
using Pelredex.DBService;
using Pelredex.DBService.DBAttributes;
using Pelredex.InterfaceAPI;
using System.Security.Cryptography;

namespace Pelredex.Authentification.Users
{
    [DBContract]
    class InternalUser : AuthUser
    {
        [DBMember]
        public string Password { get; set; }
        [DBMember]
        public bool IsForced { get; set; }

        public InternalUser()
        {
        }

        internal InternalUser(string target, string name, string password, int userId)
            : base(name, userId)
        {
            AuthServer = new AuthObject(target);
            Password = Encode(password);
            IsForced = false;
        }

        /// <summary>
        /// Stores the value as given, so it must already be in Encode's hash form for
        /// ComparePassword to match.
        /// </summary>
        internal void SetCodedPassword(string password)
        {
            Password = password;
        }

        /// <summary>
        /// Setting a password this way also clears IsForced.
        /// </summary>
        internal void SetPass(string password)
        {
            Password = Encode(password);
            IsForced = false;
        }
        
        internal bool ComparePassword(string password)
            => Password == Encode(password);

        /// <summary>
        /// Tokens expire 100 years after the local current time, and each call replaces LastToken.
        /// </summary>
        internal  Token GenerateToken()
        {
            LastToken = new Token(AuthServer, UserId,
                NewTokenString(), DateTime.Now.AddYears(100));
            return LastToken;
        }

        private static string NewTokenString()
        {
            // 32 random bytes become 64 hex characters.
            byte[] bytes = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
