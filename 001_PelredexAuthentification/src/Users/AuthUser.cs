/*
 * Defines the stored user record shared by internal and external accounts. It holds identity,
 * login state, owning client, auth server, subscription and the last issued token, plus a SHA-256
 * helper that subclasses use to hash passwords.
 */
using System;
using Pelredex.DBService;
using Pelredex.DBService.DBAttributes;
using System.Security.Cryptography;
using Pelredex.InterfaceAPI;
using System.Text;

namespace Pelredex.Authentification.Users
{
    [DBContract]
    class AuthUser
    {
        [DBMember]
        public int UserId { get; set; }
        [DBMember]
        public string UserName { get; set; }
        [DBMember]
        public bool IsLogged { get; set; }
        [DBMember]
        public uint ClientId { get; set; }
        [DBMember]
        public int DBId { get; set; }
        [DBMember]
        public long _LastTokenExp;
        [DBMember]
        public string _LastTokenStr;
        [DBMember]
        public AuthObject AuthServer { get; set; }

        /// <summary>
        /// Only the token's string and expiry ticks are stored. The getter builds a new Token on
        /// every read, so its server and user id always come from this user.
        /// </summary>
        internal Token LastToken
        {
            get
            {
                return new Token(AuthServer, UserId, _LastTokenStr, new DateTime(_LastTokenExp));
            }
            set
            {
                _LastTokenStr = value.StrToken;
                _LastTokenExp = value.Expiration.Ticks;
            }
        }

        [DBMember]
        public bool Subscribed { get; set; }

        [DBMember]
        public int SubscribtionId { get; set; }

        public AuthUser()
        {
            IsLogged = false;
            Subscribed = false;
        }

        static SHA256 Encoder = SHA256.Create();
        /// <summary>
        /// Hashes the text's Encoding.Default bytes and returns 64 uppercase hex characters, with
        /// the dashes BitConverter inserts removed.
        /// </summary>
        protected static string Encode(string str)
            => BitConverter.ToString(Encoder.ComputeHash(Encoding.Default.GetBytes(str))).Replace("-", "");

        internal AuthUser(string name, int userId)
        {
            UserName = name;
            DBId = -1;
            Subscribed = false;
            IsLogged = false;
            UserId = userId;
        }
    }
}
