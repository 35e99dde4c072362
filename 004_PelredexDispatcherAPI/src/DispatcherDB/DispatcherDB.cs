/*
 * Keeps the dispatcher's data in two places. Users, mailbox subscriptions and dialog invitations
 * live in in-memory lists. User id/name pairs, user-to-subscriber and user-to-dialog links,
 * dialogs, and user and dialog info records go through an extended DB API built over
 * DispatcherBase, and the user list is seeded at construction from every stored id/name pair with
 * an Offline status. The runtime type of an info payload is known only when the first one is
 * saved, so each info operation is done by a public generic T-method that the internal method
 * closes over that type with reflection and caches. The payload type is also saved as a type
 * record (type name plus assembly name), so after a restart the type can be rebuilt from the store
 * before the first read, update or remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Pelredex.Subcore;
using Pelredex.DBService;
using Pelredex.DBService.DBAPIObjects;
using Pelredex.DBService.DBAPIExtended.Interfaces;
using Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects;
using MsgObj = Pelredex.DBService.DBAPIObjects.Relation<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserIdToUserName, int>;
using Pelredex.DBService.DBAPIObjects;

using SUserInfo = Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.IUserInfo>;
using Pelredex.DBService.DBAPIExtended;
using System.Collections.Concurrent;

namespace Pelredex.DispatcherAPI.DispatcherDB
{
    internal class DispatcherDB
    {
        #region Private fields
        /// <summary>
        /// Mailbox subscriptions known to this instance, held only in memory and empty at start, so
        /// they come back only through SaveUserMailBox. Lookups use Find, so when several entries
        /// match a client or user the earliest added wins.
        /// </summary>
        List<ActiveMailbox> subs = new List<ActiveMailbox>();
        /// <summary>
        /// Presence list, filled from stored id/name pairs in the constructor and changed by
        /// SaveUser and UpdateUser; it is never written to the store.
        /// </summary>
        List<User> users = new List<User>();
        /// <summary>
        /// Pending dialog invitations, held only in memory.
        /// </summary>
        List<Invitations> invitations = new List<Invitations>();
        IExtendedDBAPI dbAPIExt;
        /// <summary>
        /// тип информации пользователя
        /// </summary>
        private const string USER_INFO = "UserInfo";
        /// <summary>
        /// Тип информации о диалоге
        /// </summary>
        private const string DIALOG_INFO = "DialogInfo";
        /// <summary>
        /// Cached type records for the user and dialog info payloads; set when a payload is saved
        /// or lazily loaded from the store, and read by GetUIType and GetDIType.
        /// </summary>
        MyTypeInfo mUserInfo;
        MyTypeInfo mDialogInfo;
        /// <summary>
        /// Closed generic MethodInfo objects, each built once from the matching public T-method and
        /// the payload type, then reused on every later call.
        /// </summary>
        MethodInfo tSaveUserInfo;
        MethodInfo tGetUserInfo;
        MethodInfo tGetAllUserInfos;
        MethodInfo tGetUsersInfosByIds;
        MethodInfo tUpdateUserInfo;
        MethodInfo tRemoveUserInfo;
        MethodInfo tUpdateDialogInfo;
        MethodInfo tSaveDialogInfo;
        MethodInfo tRemoveDialogInfo;
        /// <summary>
        /// Runtime payload types for user and dialog info; fixed by the first save or restored from
        /// the stored type record, and every generic method above is closed over them.
        /// </summary>
        Type uiType;
        Type diType;
        #endregion

        internal DispatcherDB(MApp app)
        {
            // These are static members of DBAPI<DispatcherBase>, so they are set before the
            // instance is created and apply to every DBAPI of that generic type in the process.
            DBAPI<DispatcherBase>.DbContractAttributeType = typeof(ContractAttribute);
            DBAPI<DispatcherBase>.DbMemberAttributeType = typeof(MemberAttribute);
            DBAPI<DispatcherBase>.DbKeyAttributeType = typeof(KeyAttribute);

            dbAPIExt = new DBAPI<DispatcherBase>(app);


            //Загружаем всех известных пользователей в статусе офлайн
            var allusers = dbAPIExt.GetAllObjects<UserIdToUserName, int>((int)UserIdToUserName.KeyNumbers.idKey);
            // Every stored id/name pair becomes an Offline User, so GetUser and IsUserActive know
            // all registered users before anyone connects; a null result leaves the list empty.
            if (allusers != null)
            {
                foreach (var v in allusers)
                {
                    users.Add(new User { 
                        UserId = v.Object.UserId, 
                        UserStatus = DispatcherUserStatus.Offline });
                }
            }
        }

        /// <summary>
        /// Appends without a duplicate check, so the same triple saved twice is listed twice by
        /// GetInvitations; RemoveAll later drops both copies.
        /// </summary>
        internal void SaveInvitation(int dialogId, int inviterM, int userM)
        {
            invitations.Add(new Invitations { DialogId = dialogId, InviterMailbox = inviterM, UserMailbox = userM });
        }
        /// <summary>
        /// Example: RemoveInvitation(5, -1, 9) drops every invitation to mailbox 9 in dialog 5 from
        /// any inviter, while RemoveInvitation(5, 3, -1) drops everything inviter 3 sent in dialog
        /// 5. If both are -1 the first branch applies, and only entries whose UserMailbox is -1
        /// match.
        /// </summary>
        internal void RemoveInvitation(int dialogId, int inviterM, int userM)
        {
            //-1 значит, что по этому параметру не фильтруем
            if (inviterM == -1)
            {
                invitations.RemoveAll(i => i.DialogId == dialogId && i.UserMailbox == userM);
            }
            else
            if (userM == -1)
            {
                invitations.RemoveAll(i => i.DialogId == dialogId && i.InviterMailbox == inviterM);
            }
            else
            {
                invitations.RemoveAll(i => i.DialogId == dialogId && i.InviterMailbox == inviterM && i.UserMailbox == userM);
            }
        }
        /// <summary>
        /// Removes every invitation of the dialog regardless of inviter or invitee.
        /// </summary>
        internal void RemoveAllInvitations(int dialogId)
        {
            invitations.RemoveAll(i => i.DialogId == dialogId);
        }
        /// <summary>
        /// Returns the invitee mailboxes one inviter has pending in a dialog, in insertion order;
        /// an empty list, not null, when there are none.
        /// </summary>
        internal List<int> GetInvitations(int dialogId, int inviterM)
        {
            return invitations.Where(i => i.DialogId == dialogId && i.InviterMailbox == inviterM).Select(i => i.UserMailbox).ToList();
        }

        /// <summary>
        /// Сохранение новой связки имя-id in + out.
        /// </summary>
        /// <param name="obj">Структура номер/имя.</param>
        /// <returns>true в случае успеха.</returns>
        internal bool SaveUserIdToUserName(UserIdToUserName obj)
        {
            // Only the store is written; the in-memory users list is not touched, so a newly saved
            // user appears there only after SaveUser.
            return this.dbAPIExt.SaveObject<UserIdToUserName>(obj);
        }
        /// <summary>
        /// Adds the user only when no entry has the same UserId; on a duplicate it returns false
        /// and leaves the existing entry, status included, unchanged, and UpdateUser is the way to
        /// replace it.
        /// </summary>
        internal bool SaveUser(User obj)
        {
            var u = users.Find(user => user.UserId == obj.UserId);
            if (u == null)
            {
                users.Add(obj);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Always appends and returns true, so a second mailbox for the same client or user sits
        /// behind the first and lookups keep returning the first.
        /// </summary>
        internal bool SaveUserMailBox(ActiveMailbox obj)
        {
            var id = obj.ClientId;
            subs.Add(obj);
            return true;
        }
        internal bool SaveUserInfo(UserInfo obj)
        {
            if (obj != null && obj.Info != null)
            {
                // The closed method is built from the runtime type of the first payload and
                // cached, so every later call invokes TSaveUserInfo with that same type argument.
                // GetMethod with only a name finds public members, which is why the T-methods are
                // public.
                if (this.tSaveUserInfo == null)
                {
                    MethodInfo m = this.GetType().GetMethod("TSaveUserInfo");
                    tSaveUserInfo = m.MakeGenericMethod(obj.Info.GetType());
                }
                return (bool)tSaveUserInfo.Invoke(this, new object[] { obj.UserId, obj.Info });
            }
            else
                return false;
        }

        /// <summary>
        /// Rewrites the "UserInfo" type record with the payload's full type name and the assembly's
        /// full name; TSaveUserInfo calls it on every accepted save, so the record is saved again
        /// each time.
        /// </summary>
        private void MyUserInfoInit<T>(T info)
        {
            this.mUserInfo = new MyTypeInfo()
            {
                TypeName = USER_INFO,
                TemplateTypeName = info.GetType().FullName,
                AssemblyName = info.GetType().Assembly.GetName().FullName
            };
            this.dbAPIExt.SaveObject<MyTypeInfo>(mUserInfo);
        }
        /// <summary>
        /// Lazy load by type name; a missing record leaves the field null, so the store is queried
        /// again on the next call.
        /// </summary>
        private MyTypeInfo GetMyUserInfo()
        {
            if (this.mUserInfo == null)
            {
                mUserInfo = this.dbAPIExt.GetObject<MyTypeInfo, string>(USER_INFO, (int)MyTypeInfo.KeyNumbers.typeNameKey);
            }
            return this.mUserInfo;
        }
        /// <summary>
        /// Same lazy load for the "DialogInfo" record.
        /// </summary>
        private MyTypeInfo GetMyDialogInfo()
        {
            if (this.mDialogInfo == null)
            {
                mDialogInfo = this.dbAPIExt.GetObject<MyTypeInfo, string>(DIALOG_INFO, (int)MyTypeInfo.KeyNumbers.typeNameKey);
            }
            return this.mDialogInfo;
        }

        /// <summary>
        /// The type record is saved after the type check. The first call fixes uiType, and a later
        /// info of another runtime type returns false without saving the info.
        /// </summary>
        public bool TSaveUserInfo<T>(int userId, T info)
        {
            var ui = new Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<T>()
            {
                UserId = userId,
                Info = info
            };
            if (this.uiType == null)
            {
                this.uiType = typeof(T);
            }
            else
            {
                if (this.uiType != ui.Info.GetType())
                {
                    return false;
                }
            }
            this.MyUserInfoInit<T>(ui.Info);
            return this.dbAPIExt.SaveObject<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<T>>(ui);
        }


        internal bool SaveUserToSubscriber(UserToSubscriber obj)
        {
            return this.dbAPIExt.SaveObject<UserToSubscriber>(obj);
        }

        internal bool SaveDialog(Dialog obj)
        {
            return this.dbAPIExt.SaveObject<Dialog>(obj);
        }
        internal bool SaveUserToDialog(UserToDialog obj)
        {
            return this.dbAPIExt.SaveObject<UserToDialog>(obj);
        }

        /// <summary>
        /// Dialog info follows the same scheme as user info, with its own cached method, diType and
        /// "DialogInfo" type record, so the two payload types are independent of each other.
        /// </summary>
        internal bool SaveDialogInfo(DialogInfo obj)
        {
            if (obj != null && obj.Info != null)
            {
                if (this.tSaveDialogInfo == null)
                {
                    MethodInfo m = this.GetType().GetMethod("TSaveDialogInfo");
                    tSaveDialogInfo = m.MakeGenericMethod(obj.Info.GetType());
                }
                return (bool)tSaveDialogInfo.Invoke(this, new object[] { obj.DialogId, obj.Info });
            }
            else
                return false;
        }
        public bool TSaveDialogInfo<T>(int dialogId, T info)
        {
            var di = new Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>()
            {
                DialogId = dialogId,
                Info = info
            };
            // Example: the first call with a payload of type X sets diType to X; a later call
            // whose payload has another runtime type returns false and saves neither the type
            // record nor the info.
            if (this.diType == null)
            {
                this.diType = typeof(T);
            }
            else
            {
                if (this.diType != di.Info.GetType())
                {
                    return false;
                }
            }
            this.MyDialogInfoInit<T>(di.Info);
            return this.dbAPIExt.SaveObject<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>>(di);
        }
        private void MyDialogInfoInit<T>(T info)
        {
            this.mDialogInfo = new MyTypeInfo()
            {
                TypeName = DIALOG_INFO,
                TemplateTypeName = info.GetType().FullName,
                AssemblyName = info.GetType().Assembly.GetName().FullName
            };
            this.dbAPIExt.SaveObject<MyTypeInfo>(mDialogInfo);
        }


        /// <summary>
        /// Reads the in-memory list only; returns null for an unknown id.
        /// </summary>
        internal User GetUser(int userId)
        {
            return users.Find(u => u.UserId == userId);
        }
        /// <summary>
        /// Returns the live list itself, so callers see later changes made to it.
        /// </summary>
        internal IEnumerable<User> GetUsers(int keyNumber = 1)
        {
            return users;
        }
        /// <summary>
        /// All or nothing: for ids {1, 2} where only 1 is known the result is null, not a one-user
        /// list. An empty input gives an empty list.
        /// </summary>
        internal IEnumerable<User> GetUsers(IEnumerable<int> userIds)
        {
            List<User> us = new List<User>();
            foreach (var uId in userIds)
            {
                var u = users.Find(uu => uu.UserId == uId);
                if (u != null)
                    us.Add(u);
                else
                {
                    us = null;
                    break;
                }
            }
            return us;
        }
        /// <summary>
        /// A userId of -1 switches the lookup to clientId; otherwise clientId is ignored. Either
        /// way the first matching SubscriptionId is returned, or -1 when nothing matches.
        /// </summary>
        internal int GetUserMailbox(int userId, int clientId = -1)
        {
            ActiveMailbox uid = null;
            if (userId == -1)
            {
                uid = subs.Find(s => s.ClientId == clientId);
                if (uid == null)
                    return -1;
                else
                    return uid.SubscriptionId;
            }
            uid = subs.Find(s => s.UserId == userId);
            if (uid == null)
                return -1;
            else
                return uid.SubscriptionId;
        }
        /// <summary>
        /// Binds the first mailbox of the client to the given user; an unknown clientId changes
        /// nothing.
        /// </summary>
        internal void UpdateUserMailbox(int userId, int clientId, int subId = -1)
        {
            var m = subs.Find(s => s.ClientId == clientId);
            if (m != null)
                m.UserId = userId;
        }
        /// <summary>
        /// Also all or nothing: one missing mailbox resets the list and stops the loop, so for
        /// users {3, 4} where 4 has no mailbox the result is null. An empty input also yields null,
        /// because an empty list is turned into null.
        /// </summary>
        internal IEnumerable<int> GetUsersMailboxes(IEnumerable<int> userIds)
        {
            List<int> us = new List<int>();
            foreach (var uId in userIds)
            {
                var u = subs.Find(ss => ss.UserId == uId);
                if (u == null)
                {
                    us = new List<int>();
                    break;
                }
                us.Add(u.SubscriptionId);
            }
            if (us.Count == 0)
                return null;
            return us;

        }

        /// <summary>
        /// The type is rebuilt by creating an instance from the stored assembly and type names and
        /// reading its type, so the payload type needs a public parameterless constructor and a
        /// loadable assembly. Null means no type record has been saved.
        /// </summary>
        private Type GetUIType()
        {
            MyTypeInfo mti = this.GetMyUserInfo();
            if (mti != null)
            {
                var objHandle = Activator.CreateInstance(mti.AssemblyName, mti.TemplateTypeName);
                var obj = objHandle.Unwrap();
                return obj.GetType();
            }
            else
                return null;
        }
        private Type GetDIType()
        {
            MyTypeInfo mti = this.GetMyDialogInfo();
            if (mti != null)
            {
                var objHandle = Activator.CreateInstance(mti.AssemblyName, mti.TemplateTypeName);
                var obj = objHandle.Unwrap();
                return obj.GetType();
            }
            else
                return null;
        }

        /// <summary>
        /// Type resolution order: the uiType already in memory, else the stored type record; with
        /// neither, no user info can exist yet and null is returned. The result is the non-generic
        /// UserInfo carrying the payload as an object.
        /// </summary>
        internal UserInfo GetUserInfo(int userId)
        {
            if (this.uiType == null)
            {
                this.uiType = this.GetUIType();
                if (this.uiType == null)
                {
                    return null;
                }
            }
            if (this.tGetUserInfo == null)
            {
                MethodInfo m = this.GetType().GetMethod("TGetUserInfo");
                tGetUserInfo = m.MakeGenericMethod(this.uiType);
            }
            return (UserInfo)tGetUserInfo.Invoke(this, new object[] { userId });
        }

        /// <summary>
        /// Returns null when the store holds no info for the user; otherwise copies UserId and Info
        /// into the non-generic wrapper that the internal methods return.
        /// </summary>
        public UserInfo TGetUserInfo<T>(int userId)
        {
            UserInfo<T> si = this.dbAPIExt.GetObject<UserInfo<T>, int>(userId, (int)UserInfo<T>.KeyNumbers.idKey);
            if (si==null)
            {
                return null;
            }
            return new UserInfo 
            { 
                UserId = si.UserId, 
                Info = si.Info 
            };
        }

        /// <summary>
        /// keyNumber selects the index to enumerate. A null from the store is passed on as null,
        /// while an empty result gives an empty list.
        /// </summary>
        public IEnumerable<UserInfo> TGetAllUsersInfos<T>(int keyNumber)
        {
            var rels = this.dbAPIExt.GetAllObjects<UserInfo<T>, int>(keyNumber);
            List<UserInfo> uiios = null;
            if (rels != null)
            {
                uiios = new List<UserInfo>();
                foreach (var uui in rels)
                {
                    uiios.Add(new UserInfo { UserId = uui.Object.UserId, Info = uui.Object.Info });
                }
            }
            return uiios;
        }

        /// <summary>
        /// Defaults to the id index of UserInfo; type resolution and method caching work as in
        /// GetUserInfo.
        /// </summary>
        internal IEnumerable<UserInfo> GetUsersInfos(int keyNumber = (int)UserInfo.KeyNumbers.idKey)
        {
            if (this.uiType == null)
            {
                this.uiType = GetUIType();
                if (this.uiType == null)
                {
                    return null;
                }
            }
            if (this.tGetAllUserInfos == null)
            {
                MethodInfo m = this.GetType().GetMethod("TGetAllUsersInfos");
                tGetAllUserInfos = m.MakeGenericMethod(this.uiType);
            }
            return (IEnumerable<UserInfo>)tGetAllUserInfos.Invoke(this, new object[] { keyNumber });

        }

        /// <summary>
        /// Entries whose Object is null are skipped, so the result can be shorter than userIds and
        /// does not show which ids had no info.
        /// </summary>
        public IEnumerable<UserInfo> TGetUsersInfosByIds<T>(IEnumerable<int> userIds)
        {
            var u = dbAPIExt.GetObjects<UserInfo<T>, int>(userIds, (int)SUserInfo.KeyNumbers.idKey);
            List<UserInfo> uiio = null;
            if (u != null)
            {
                uiio = new List<UserInfo>();
                foreach (var us in u)
                {
                    if (us.Object != null)
                    uiio.Add(new UserInfo { UserId = us.Object.UserId, Info = us.Object.Info });
                }
            }
            return uiio;
        }

        internal IEnumerable<UserInfo> GetUsersInfos(IEnumerable<int> userIds)
        {
            if (this.uiType == null)
            {
                this.uiType = this.GetUIType();
                if (this.uiType == null)
                {
                    return null;
                }
            }
            if (this.tGetUsersInfosByIds == null)
            {
                MethodInfo m = this.GetType().GetMethod("TGetUsersInfosByIds");
                tGetUsersInfosByIds = m.MakeGenericMethod(this.uiType);
            }
            return (IEnumerable<UserInfo>)tGetUsersInfosByIds.Invoke(this, new object[] { userIds });
        }

        /// <summary>
        /// Looks up through the name index; -1 means the name is not registered.
        /// </summary>
        internal int GetUserId(string userName)
        {
            var uidname = this.dbAPIExt.GetObject<UserIdToUserName, string>(userName, (int)UserIdToUserName.KeyNumbers.userNameKey);
            if (uidname == null)
            {
                return -1;
            }
            return uidname.UserId;
        }
        /// <summary>
        /// Looks up through the id index; null means the id is not registered.
        /// </summary>
        internal string GetUserName(int userId)
        {
            var uidname = this.dbAPIExt.GetObject<UserIdToUserName, int>(userId, (int)UserIdToUserName.KeyNumbers.idKey);
            if (uidname == null)
            {
                return null;
            }
            return uidname.UserName;
        }
        /// <summary>
        /// Select is deferred, so the projection to the stored objects runs when the caller
        /// enumerates the result.
        /// </summary>
        internal IEnumerable<UserIdToUserName> GetUserIdsToUserNames(int keyNumber = (int)UserIdToUserName.KeyNumbers.idKey)
        {
            var ult = this.dbAPIExt.GetAllObjects<UserIdToUserName, int>(keyNumber);
            if (ult == null)
            {
                return null;
            }
            return ult.Select(r => r.Object);
        }
        internal IEnumerable<UserIdToUserName> GetUserIdsToUserNames(IEnumerable<int> userIds)
        {
            var ult = this.dbAPIExt.GetObjects<UserIdToUserName, int>(userIds, (int)UserIdToUserName.KeyNumbers.idKey);
            if (ult == null)
            {
                return null;
            }
            return ult.Select(r => r.Object);
        }
        /// <summary>
        /// Same as the id overload but through the name index; a null from the store is passed on
        /// as null.
        /// </summary>
        internal IEnumerable<UserIdToUserName> GetUserIdsToUserNames(IEnumerable<string> userNames)
        {
            var ult = this.dbAPIExt.GetObjects<UserIdToUserName, string>(userNames, (int)UserIdToUserName.KeyNumbers.userNameKey);
            if (ult == null)
            {
                return null;
            }
            return ult.Select(r => r.Object);
        }

        /// <summary>
        /// Reads the subscriber links through the user-id index and projects SubscriberId; null
        /// when the store returns null.
        /// </summary>
        internal IEnumerable<int> GetSubscibersIds(int userId)
        {
            var userSubs = this.dbAPIExt.GetObjects<UserToSubscriber, int>(userId, (int)UserToSubscriber.KeyNumbers.userIdKey);
            if (userSubs == null)
            {
                return null;
            }
            return userSubs.Select(u => u.SubscriberId);
        }
        /// <summary>
        /// Uses the in-memory status only; the sequence is empty when nobody is Online.
        /// </summary>
        internal IEnumerable<int> GetOnlineUsersIds()
        {
            var us = users.FindAll(u=>u.UserStatus == DispatcherUserStatus.Online);
            if (us == null)
                return null;
            return us.Select(u => u.UserId);
        }
        /// <summary>
        /// The same link records are read from both sides: here through the user index, in
        /// GetDialogUserIds through the dialog index.
        /// </summary>
        internal IEnumerable<int> GetUserDialogIds(int userId)
        {
            var udial = this.dbAPIExt.GetObjects<UserToDialog, int>(userId, (int)UserToDialog.KeyNumbers.userIdKey);
            if (udial == null)
            {
                return null;
            }
            return udial.Select(ud => ud.DialogId);
        }

        internal Dialog GetDialog(int dialogId)
        {
            return this.dbAPIExt.GetObject<Dialog, int>(dialogId, (int)Dialog.KeyNumbers.dialogIdKey);
        }

        /// <summary>
        /// The next id is the largest stored dialog id plus one, so 41 gives 42. The id is not
        /// reserved; it is taken only once a Dialog with it is saved.
        /// </summary>
        internal int GetUniqDialogId()
        {
            return this.dbAPIExt.GetMaxKey<Dialog, int>((int)Dialog.KeyNumbers.dialogIdKey) + 1;
        }

        internal IEnumerable<int> GetDialogUserIds(int dialogId)
        {
            var ud = this.dbAPIExt.GetObjects<UserToDialog, int>(dialogId, (int)UserToDialog.KeyNumbers.dialogIdKey);
            if (ud == null)
            {
                return null;
            }
            return ud.Select(r => r.UserId);
        }

        /// <summary>
        /// Replaces the whole User at the position of the entry matching userId; the new object's
        /// UserId is kept as given, and false means no entry had that id.
        /// </summary>
        internal bool UpdateUser(User user, int userId)
        {
            var u=users.Find(uu=>uu.UserId==userId);
            if (u != null)
            {
                users[users.IndexOf(u)] = user;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The payload is cast to T, so an Info of another type throws InvalidCastException, which
        /// reaches the caller wrapped in TargetInvocationException because this runs through
        /// Invoke. The record is written as a Relation keyed by userId on the id index.
        /// </summary>
        public bool TUpdateUserInfo<T>(UserInfo ui, int userId)
        {
            var sui = new Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<T>()
            {
                UserId = userId,
                Info = (T)ui.Info
            };
            return this.dbAPIExt.UpdateObject<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<T>, int>(new Relation<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<T>, int>(sui, userId), (int)SUserInfo.KeyNumbers.idKey);
        }
        /// <summary>
        /// Type resolution as in GetUserInfo; false when no payload type is known, so nothing is
        /// updated.
        /// </summary>
        internal bool UpdateUserInfo(UserInfo info, int userId)
        {
            if (this.uiType == null)
            {
                this.uiType = this.GetUIType();
                if (this.uiType == null)
                    return false;
            }
            if (this.tUpdateUserInfo == null)
            {
                MethodInfo m = this.GetType().GetMethod("TUpdateUserInfo");
                tUpdateUserInfo = m.MakeGenericMethod(this.uiType);
            }
            return (bool)tUpdateUserInfo.Invoke(this, new object[] { info, userId });
        }
        /// <summary>
        /// Updates the Dialog record keyed by dialogId on the dialog id index.
        /// </summary>
        internal bool UpdateDialog(Dialog dialog, int dialogId)
        {
            return this.dbAPIExt.UpdateObject<Dialog, int>(new Relation<Dialog, int>(dialog, dialogId), (int)Dialog.KeyNumbers.dialogIdKey);
        }
        /// <summary>
        /// Mirrors UpdateUserInfo, using diType and the "DialogInfo" type record.
        /// </summary>
        internal bool UpdateDialogInfo(DialogInfo info, int dialogId)
        {
            if (this.diType == null)
            {
                this.diType = this.GetDIType();
                if (this.diType == null)
                {
                    return false;
                }
            }
            if (this.tUpdateDialogInfo == null)
            {
                MethodInfo m = this.GetType().GetMethod("TUpdateDialogInfo");
                tUpdateDialogInfo = m.MakeGenericMethod(this.diType);
            }
            return (bool)tUpdateDialogInfo.Invoke(this, new object[] { info, dialogId });
        }
        public bool TUpdateDialogInfo<T>(DialogInfo di, int dialogId)
        {
            var sdi = new Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>()
            {
                DialogId = dialogId,
                Info = (T)di.Info
            };
            return this.dbAPIExt.UpdateObject<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>, int>(new Relation<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>, int>(sdi, dialogId), (int)Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>.KeyNumbers.dialogIdKey);
        }

        /// <summary>
        /// Checks the stored id/name mapping, not the in-memory users list.
        /// </summary>
        internal bool UserNameExists(string userName)
        {
            return this.dbAPIExt.KeyExists<UserIdToUserName, string>(userName, (int)UserIdToUserName.KeyNumbers.userNameKey);
        }
        internal bool UserIdExists(int userId)
        {
            return this.dbAPIExt.KeyExists<UserIdToUserName, int>(userId, (int)UserIdToUserName.KeyNumbers.idKey);
        }
        /// <summary>
        /// A clientId other than -1 takes precedence, and userId is then ignored.
        /// </summary>
        internal bool UserMailboxExists(int userId, int clientId = -1)
        {
            if (clientId != -1)
            {
                return subs.Exists(s => s.ClientId == clientId);
            }
            return subs.Exists(s => s.UserId == userId);

        }
        /// <summary>
        /// Only an Online entry counts; an unknown or Offline user gives false.
        /// </summary>
        internal bool IsUserActive(int userId)
        {
            return users.Find(u => u.UserId == userId && u.UserStatus == DispatcherUserStatus.Online)!=null;
        }
        /// <summary>
        /// The pair is given as userId then subId, matching the order of the two key indexes.
        /// </summary>
        internal bool SubscriptionExists(int subId, int userId)
        {
            return this.dbAPIExt.KeyPairExists<UserToSubscriber, int, int>(userId, subId, (int)UserToSubscriber.KeyNumbers.userIdKey, (int)UserToSubscriber.KeyNumbers.subsriberIdKey);
        }

        internal bool DialogIdExists(int dialogId)
        {
            return this.dbAPIExt.KeyExists<Dialog, int>(dialogId, (int)Dialog.KeyNumbers.dialogIdKey);
        }

        /// <summary>
        /// Same pair check for user-to-dialog links, user key first.
        /// </summary>
        internal bool IsUserInDialog(int dialogId, int userId)
        {
            return this.dbAPIExt.KeyPairExists<UserToDialog, int, int>(userId, dialogId, (int)UserToDialog.KeyNumbers.userIdKey, (int)UserToDialog.KeyNumbers.dialogIdKey);
        }

        /// <summary>
        /// Returns false when the list holds no mailbox of the user.
        /// </summary>
        internal bool RemoveUserMailBox(int userId)
        {
            if (subs.Exists(s=>s.UserId==userId))
            {
                subs.Remove(s => s.UserId == userId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Type resolution as in GetUserInfo; false when no type is known, so nothing is removed.
        /// </summary>
        internal bool RemoveUserInfo(int userId)
        {
            if (this.uiType == null)
            {
                this.uiType = this.GetUIType();
                if (this.uiType == null)
                    return false;
            }
            if (this.tRemoveUserInfo == null)
            {
                MethodInfo m = this.GetType().GetMethod("TRemoveUserInfo");
                tRemoveUserInfo = m.MakeGenericMethod(this.uiType);
            }
            return (bool)tRemoveUserInfo.Invoke(this, new object[] { userId });
        }

        public bool TRemoveUserInfo<T>(int userId)
        {
            return this.dbAPIExt.RemoveObject<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<T>, int>(userId, (int)Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.UserInfo<T>.KeyNumbers.idKey);
        }

        /// <summary>
        /// Removes the single link for this user and dialog pair; the next two methods remove all
        /// links of one user or of one dialog.
        /// </summary>
        internal bool RemoveUserToDialog(int userId, int dialogId)
        {
            return this.dbAPIExt.RemoveObject<UserToDialog, int, int>(userId, dialogId,
                (int)UserToDialog.KeyNumbers.userIdKey, (int)UserToDialog.KeyNumbers.dialogIdKey);
        }

        internal bool RemoveUserToDialogs(int userId)
        {
            return this.dbAPIExt.RemoveObjects<UserToDialog, int>(userId, (int)UserToDialog.KeyNumbers.userIdKey);
        }


        internal bool RemoveUsersToDialogs(int dialogId)
        {
            return this.dbAPIExt.RemoveObjects<UserToDialog, int>(dialogId, (int)UserToDialog.KeyNumbers.dialogIdKey);
        }


        internal bool RemoveSubscription(int subI, int userId)
        {
            return this.dbAPIExt.RemoveObject<UserToSubscriber, int, int>(userId, subI, (int)UserToSubscriber.KeyNumbers.userIdKey, (int)UserToSubscriber.KeyNumbers.subsriberIdKey);
        }
        /// <summary>
        /// Removes only the Dialog record; its user links, dialog info and invitations are removed
        /// separately through RemoveUsersToDialogs, RemoveDialogInfo and RemoveAllInvitations.
        /// </summary>
        internal bool RemoveDialog(int dialogId)
        {
            return this.dbAPIExt.RemoveObject<Dialog, int>(dialogId, (int)Dialog.KeyNumbers.dialogIdKey);
        }

        /// <summary>
        /// Mirrors RemoveUserInfo, using diType and the "DialogInfo" type record.
        /// </summary>
        internal bool RemoveDialogInfo(int dialogId)
        {
            if (this.diType == null)
            {
                this.diType = this.GetDIType();
                if (this.diType == null)
                {
                    return false;
                }
            }
            if (this.tRemoveDialogInfo == null)
            {
                MethodInfo m = this.GetType().GetMethod("TRemoveDialogInfo");
                tRemoveDialogInfo = m.MakeGenericMethod(this.diType);
            }
            return (bool)tRemoveDialogInfo.Invoke(this, new object[] { dialogId });
        }
        public bool TRemoveDialogInfo<T>(int dialogId)
        {
            return this.dbAPIExt.RemoveObject<Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>, int>(
                dialogId, (int)Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects.DialogInfo<T>.KeyNumbers.dialogIdKey);
        }

    }
}
