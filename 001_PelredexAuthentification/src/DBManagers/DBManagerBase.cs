/*
 * Holds one authentication target's user records in a database, together with in-memory indexes
 * that map name, token, user id and client id to those records, and hands out user ids. The
 * constructor calls IndexDB, which rebuilds the indexes from this target's stored AuthUser objects
 * and reloads saved recycled ids. SaveUser and RemoveUser keep the indexes in step with database
 * writes. FreeUserId and TakeFreeUserId keep maxUserId and the recycled list consistent.
 * Subclasses implement the per-request handlers, while the shared onIsLogged, onUserIdRequest and
 * onSubscribe look users up through the indexes and answer through msg.Respond.
 */
using System.Collections.Generic;
using System.Linq;
using Pelredex.Authentification.AuthMessages;
using Pelredex.Authentification.Users;
using Pelredex.DBService;
using Pelredex.InterfaceAPI;
using DBAPI = Pelredex.DBService.DBAPI<Pelredex.Authentification.AuthService>;
using MApp = Pelredex.Subcore.MApp;

namespace Pelredex.Authentification.DBManagers
{
    abstract class DBManagerBase
    {
        protected readonly List<int> LoggedUsers = new List<int>();
        protected readonly Dictionary<uint, List<int>> ClientToSubs = new Dictionary<uint, List<int>>();
        /// <summary>
        /// Ids freed below maxUserId that are waiting for reuse. They are mirrored in UIDRDB, and
        /// IndexDB reloads them from there.
        /// </summary>
        private readonly List<UserIdRecycler> recicledUserIds = new List<UserIdRecycler>();

        #region fields
        protected readonly Dictionary<string, int> UserNameUserId;//<userName, userId>
        protected readonly Dictionary<string, int> TokenUserId;//<token, userId>
        /// <summary>
        /// UserDBId is the hub: every lookup by name or token goes through it to reach the database
        /// id that GetUser needs.
        /// </summary>
        protected readonly Dictionary<int, int> UserDBId;//<UserId, UserDBId>

        #region Nets
        protected readonly Dictionary<uint, int> ClientUser;//<ClientId, UserId>
        protected readonly Dictionary<uint, int> TempClientUser;//<ClientId, UserId>
        #endregion

        protected readonly DBAPI DataBase;
        protected readonly PelredexInterface PublishInterface;
        /// <summary>
        /// A separate DBAPI instance that stores only UserIdRecycler objects.
        /// </summary>
        private readonly DBAPI UIDRDB;
        /// <summary>
        /// Highest user id seen while indexing or handed out since. It starts at 0, so with no
        /// users and no recyclers the first id taken is 1.
        /// </summary>
        private int maxUserId;
        #endregion

        #region Constructor
        internal DBManagerBase(string name, AuthTargetType targetType, AuthService service, PelredexInterface publishInterface)
        {
            Name = name;
            PublishInterface = publishInterface;
            UserNameUserId = new Dictionary<string, int>();
            TokenUserId = new Dictionary<string, int>();
            UserDBId = new Dictionary<int, int>();
            ClientUser = new Dictionary<uint, int>();
            DataBase = new DBAPI(service);
            TempClientUser = new Dictionary<uint, int>();
            UIDRDB = new DBAPI(service);
            // Must run last, after every dictionary and both DBAPI instances exist, because
            // IndexDB fills them.
            IndexDB(new AuthObject(targetType, name));
        }
        #endregion

        #region Internal Methodes
        /// <summary>
        /// With no recycled ids, the next id is one above the maximum. Otherwise, entries above
        /// maxUserId are stale, left behind when FreeUserId lowered the maximum, and are discarded
        /// until a usable one appears. Example: maxUserId 5 with recycled [7, 3] removes 7, then
        /// takes and removes 3. With only [7], it removes 7 and returns 6.
        /// </summary>
        public int TakeFreeUserId()
        {
            if (recicledUserIds.Count <= 0)
                return ++maxUserId;
            UserIdRecycler tmp;
            do
            {
                tmp = recicledUserIds[0];
            } while (tmp.id > maxUserId && RemoveRecycler(tmp) && recicledUserIds.Count > 0);
            if (tmp.id > maxUserId)
                return ++maxUserId;
            RemoveRecycler(tmp);
            return tmp.id;
        }
        /// <summary>
        /// Freeing the top id only lowers the maximum, freeing a lower id records it for reuse, and
        /// an id above the maximum is ignored. Example: with maxUserId 6, freeing 6 makes it 5, and
        /// freeing 3 stores a recycler for 3.
        /// </summary>
        public void FreeUserId(int userId)
        {
            if (maxUserId == userId)
                maxUserId--;
            else if (maxUserId > userId)
                SaveRecycler(new UserIdRecycler(userId));
        }

        public AuthUser GetUser(int dbid)
        {
            return DataBase.GetObject<AuthUser>(dbid);
        }

        /// <summary>
        /// Each attempt saves twice. The first save yields an id, which is written into user.DBId,
        /// and that record is then removed. The user is saved again carrying that id; if this lands
        /// on a different id, the new record is removed and the loop retries. A -1 from the first
        /// save restores the old DBId and returns false. Only once the new record exists is the old
        /// one removed and the id and name indexes updated.
        /// </summary>
        public bool SaveUser(AuthUser user)
        {
            int oldDBId = user.DBId;
            int savedId;

            do
            {
                DataBase.RemoveObject<AuthUser>(user.DBId = DataBase.SaveObject(user));
                if (user.DBId == -1) { user.DBId = oldDBId; return false; }
                savedId = DataBase.SaveObject(user);
                if (savedId != user.DBId) DataBase.RemoveObject<AuthUser>(savedId);
            } while (user.DBId != savedId);
            if (oldDBId != -1)
                DataBase.RemoveObject<AuthUser>(oldDBId);
            if (UserDBId.ContainsKey(user.UserId))
                UserDBId[user.UserId] = user.DBId;
            else UserDBId.Add(user.UserId, user.DBId);
            if (UserNameUserId.ContainsKey(user.UserName))
                UserNameUserId[user.UserName] = user.UserId;
            else UserNameUserId.Add(user.UserName, user.UserId);
            return true;

        }

        /// <summary>
        /// If the database removal fails, nothing else changes. Otherwise the user leaves the id,
        /// name and client indexes and the logged list, and their user id is freed for reuse.
        /// </summary>
        public bool RemoveUser(AuthUser user)
        {
            if (!DataBase.RemoveObject<AuthUser>(user.DBId)) return false;
            if (UserDBId.ContainsKey(user.UserId))
                UserDBId.Remove(user.UserId);
            if (UserNameUserId.ContainsKey(user.UserName))
                UserNameUserId.Remove(user.UserName);
            if (ClientUser.ContainsKey(user.ClientId))
                ClientUser.Remove(user.ClientId);
            LoggedUsers.Remove(user.UserId);
            FreeUserId(user.UserId);
            return true;
        }

        #endregion

        #region Private Methodes
        private void IndexDB(AuthObject db)
        {
            // Only users whose AuthServer equals this manager's target are indexed. Dictionary.Add
            // throws if two of them share a user id, a name or a non-zero client id.
            var all = DataBase.GetAllObjects<AuthUser>();
            if (all != null)
                foreach (var o in all.Where(u => u.Object.AuthServer == db).Select(r => r.Object))
                {
                    UserDBId.Add(o.UserId, o.DBId);
                    UserNameUserId.Add(o.UserName, o.UserId);
                    if(o.ClientId != 0)
                        ClientUser.Add(o.ClientId, o.UserId);
                    // The stored token is indexed again, so it is known after a restart.
                    if (o._LastTokenStr != null)
                        TokenUserId.Add(o._LastTokenStr, o.UserId);
                    if (maxUserId < o.UserId)
                        maxUserId = o.UserId;
                }
            // Every recycler stored through UIDRDB is loaded into the in-memory list.
            var uidr = UIDRDB.GetAllObjects<UserIdRecycler>();
            if (uidr == null) return;

            foreach (var recycler in uidr)
            {
                recicledUserIds.Add(recycler.Object);
            }

        }
        /// <summary>
        /// A recycler that already has a baseId is first removed from the store. It is then saved
        /// with the same save, remove and save-again loop as SaveUser, so that baseId matches its
        /// stored record.
        /// </summary>
        private void SaveRecycler(UserIdRecycler uidr)
        {
            if (uidr.baseId != -1)
                UIDRDB.RemoveObject<UserIdRecycler>(uidr.baseId);
            do
            {
                UIDRDB.RemoveObject<UserIdRecycler>(uidr.baseId = UIDRDB.SaveObject(uidr));
            } while (uidr.baseId != UIDRDB.SaveObject(uidr));
            recicledUserIds.Add(uidr);
        }

        /// <summary>
        /// Removes the entry from the list first, so the list shrinks even when the store removal
        /// returns false.
        /// </summary>
        private bool RemoveRecycler(UserIdRecycler uidr)
        {
            if (recicledUserIds.Contains(uidr)) recicledUserIds.Remove(uidr);
            return UIDRDB.RemoveObject<UserIdRecycler>(uidr.baseId);
        }
        #endregion

        #region Server methodes
        #region Internal methodes
        internal abstract void onVerify(AuthMSG msg);

        internal abstract void onLogIn(AuthMSG msg);

        internal abstract void onLogOut(AuthMSG msg);

        internal abstract void onRegistration(AuthMSG msg);

        internal abstract void onUnRegistration(AuthMSG msg);

        internal abstract void onSetPassword(AuthMSG msg);

        internal abstract void onForcePassword(AuthMSG msg);

        internal abstract void onIsForced(AuthMSG msg);

        /// <summary>
        /// Keys are checked in order: token, then user id, then name. Each key present replaces the
        /// user found so far, so the last valid key wins. An unknown key answers with an error and
        /// stops. A userId of -1 means no id was given.
        /// </summary>
        internal void onIsLogged(AuthMSG msg)
        {

            AuthUser user = null;

            if (msg.token != null)
            {
                if (TokenUserId.ContainsKey(msg.token.StrToken) && UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                    user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]]);
                else
                {
                    msg.Respond(AuthError.WrongToken);
                    return;
                }
            }
            if (msg.userId != -1)
            {
                if (UserDBId.ContainsKey(msg.userId))
                    user = GetUser(UserDBId[msg.userId]);
                else
                {
                    msg.Respond(TestResult.NoSuchUser);
                    return;
                }
            }
            if (!msg.userName.IsNullOrEmpty())
            {
                if (UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                    user = GetUser(UserDBId[UserNameUserId[msg.userName]]);
                else
                {
                    msg.Respond(TestResult.NoSuchUser);
                    return;
                }
            }
            // With no key given no user is named.
            if (user == null)
            {
                msg.Respond(TestResult.NoSuchUser);
                return;
            }
            msg.Respond(user.IsLogged? TestResult.LoggedIn : TestResult.LoggedOut);
        }

        /// <summary>
        /// On success, the id is written back into msg.userId; every failure path sets it to -1. A
        /// known name whose record fails to load answers DataBaseUnknownError rather than
        /// WrongNameOrPassword.
        /// </summary>
        internal void onUserIdRequest(AuthMSG msg)
        {
            if (msg.userName!="" && UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
            {
                AuthUser user;
                if ((user = GetUser(UserDBId[UserNameUserId[msg.userName]])) != null)
                {
                    msg.userId = user.UserId;
                    msg.Respond(AuthError.NoError);
                    return;
                }
                msg.userId = -1;
                msg.Respond(AuthError.DataBaseUnknownError);
                return;
            }
            msg.userId = -1;
            msg.Respond(AuthError.WrongNameOrPassword);
        }
        /// <summary>
        /// Looks up the same keys as onIsLogged. An unknown key sends its error but does not
        /// return, so a later valid key still finds the user. The subscription flag and id are
        /// persisted through SaveUser before NoError is sent.
        /// </summary>
        internal void onSubscribe(AuthMSG msg)
        {
            AuthUser user = null;

            if (msg.token != null)
            {
                if (TokenUserId.ContainsKey(msg.token.StrToken) && UserDBId.ContainsKey(TokenUserId[msg.token.StrToken]))
                    user = GetUser(UserDBId[TokenUserId[msg.token.StrToken]]);
                else
                {
                    msg.Respond(AuthError.WrongToken);
                }
            }
            if (msg.userId != -1)
            {
                if (UserDBId.ContainsKey(msg.userId))
                    user = GetUser(UserDBId[msg.userId]);
                else
                {
                    msg.Respond(AuthError.WrongUserIdOrPassword);
                }
            }
            if (!string.IsNullOrEmpty(msg.userName))
            {
                if (UserNameUserId.ContainsKey(msg.userName) && UserDBId.ContainsKey(UserNameUserId[msg.userName]))
                    user = GetUser(UserDBId[UserNameUserId[msg.userName]]);
                else
                {
                    msg.Respond(AuthError.WrongNameOrPassword);
                }
            }
            // When no user is found, nothing is stored and no further response is sent.
            if (user == null) return;
            user.Subscribed = true;
            user.SubscribtionId = msg.subscriptionID;
            SaveUser(user);
            msg.Respond(AuthError.NoError);
        }
        #endregion

        #region Properties
        internal string Name { get; private set; }
        #endregion
        #endregion
    }
}
