using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using Pelredex.DispatcherAPI.DispatcherBaseObjects;
using System.Net.Sockets;

namespace Pelredex.DispatcherAPI.DispatcherDB
{
    /// <summary>
    /// Base Dispatcher database class to work with any databases.
    /// Usually the class that will interact with the database will be inherited from this class.
    /// </summary>
    abstract class DispatcherDBController
    {
        //Events
        #region Events

        internal abstract event InnerDispUserIsLogoffEvent InnerUserIsLogoff;
        /// <summary>
        /// Both events are abstract, so each concrete back end has to supply its own event storage
        /// and raise them itself. This base class never raises either event.
        /// </summary>
        internal abstract event InnerDispUserIsLoginEvent InnerUserIsLogin;
        #endregion

        //methods
        #region UserAPI Methods
        /// <summary>
        /// Accepts a new userregistration request. If the username is not registered in the system 
        /// then the new user will be registered.
        /// </summary>
        /// <param name="dUser">Information about a new registrator</param>
        /// <returns>A new user Id</returns>
        internal abstract int Register(DispatcherUser dUser);

        /// <summary>
        /// Login of an existing user. The username will be verified for registration, and then for
        /// authentification(username/password). The corresponding status will be set to the user 
        /// after successful login.
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="password">User password</param>
        /// <param name="clientId">Dispatcher client identification key(DispatcherId)</param>
        /// <param name="dispatcherUserStatus">User login status in the system</param>
        /// <returns>Returns from 1 to ... if the Login procedure has completed successfully. 
        /// Returns -1 if the username is not registered.The Login procedure will start again after 
        /// the user has successfully registered in the system. 
        /// Returns -2 if the Login procedure hasn't passed successfully.</returns>
        internal abstract int Login(string userName, string password, int clientId, int subscriptionId, DispatcherUserStatus dispatcherUserStatus = DispatcherUserStatus.Online);

        /// <summary>
        /// Login of an already registered on the Client side user.
        /// The corresponding status will be set to the user after successful login.
        /// </summary>
        /// <param name="clientId">Dispatcher client identification key(DispatcherId)</param>
        /// <param name="dispatcherUserStatus">User login status in the system</param>
        /// <returns>Returns the xml-message with login information</returns>
        internal abstract string LoginByClientId(int clientId, int subscriptionId, DispatcherUserStatus dispatcherUserStatus = DispatcherUserStatus.Online);

        /// <summary>
        /// Closes the dispatcher session for the specified clientId and userId
        /// </summary>
        /// <param name="clientId">Dispatcher client identification key(DispatcherId)</param>
        /// <param name="userId">User identification key (UserId)</param>
        /// <param name="dispatcherUserStatus">User logoff status in the system</param>
        /// <returns>Returns true if closing a Dispatcher session has succesfully completed. 
        /// Returns false if closing a Dispatcher session fails.</returns>
        internal abstract bool Logoff(int clientId, int userId, int subscriptionId, DispatcherUserStatus dispatcherUserStatus = DispatcherUserStatus.Offline);

        /// <summary>
        /// Returns information about the specified user
        /// </summary>
        /// <param name="userId">User identification key (UserId)</param>
        /// <returns>Returns information about the specified user</returns>
        internal abstract UserInfo GetUserInfo(int userId);

        /// <summary>
        /// Returns information about the specified user
        /// </summary>
        /// <param name="userName">User name</param>
        /// <returns>Returns information about the specified user</returns>
        internal abstract UserInfo GetUserInfo(string userName);

        /// <summary>
        /// Returns information about users that satisfy the query criteria
        /// </summary>
        /// <param name="type">Query type</param>
        /// <param name="userName">User name</param>
        /// <returns>Returns information about users that satisfy the query criteria</returns>
        internal abstract IEnumerable<UserInfo> GetUsers(UserQueryType type, string userName);

        /// <summary>
        /// The last error during Dispatcher Db operating
        /// </summary>
        /// <returns>Returns the last error during Dispatcher Db operating</returns>
        internal abstract ErrorInfo GetLastError();

        /// <summary>
        /// Gets the specified by user identification key (UserId) mailbox
        /// </summary>
        /// <param name="userId">User identification key (UserId)</param>
        /// <returns>Returns the specified by user identification key (UserId) mailbox</returns>
        internal abstract int GetUserMailBox(int userId, int clientId = -1);

        /// <summary>
        /// This returns nothing. A back end that fails here can only report it by throwing or
        /// through GetLastError.
        /// </summary>
        internal abstract void UpdateUserMailbox(int userId, int clientId);

        /// <summary>
        /// The info parameter is typed as object, so the back end has to check its runtime type
        /// before using it. The bool result is the only signal of success.
        /// </summary>
        internal abstract bool UpdateUserInfo(int userId, object info);

        /// <summary>
        /// This returns the mailbox ids of the users subscribed to userId, not their user ids. A
        /// user with no subscribers should yield an empty sequence rather than null, so callers can
        /// enumerate the result directly.
        /// </summary>
        internal abstract IEnumerable<int> GetSubscribersMailBoxes(int userId);
        /// <summary>
        /// Subscribes user on another user
        /// </summary>
        /// <param name="subscriberId">The subscriber user identification key (UserId)</param>
        /// <param name="userId">The watching user identification key (UserId)</param>
        internal abstract int SubscribeUser(int subscriberId, int userId);


        /// <summary>
        /// This name-based overload returns the same int result as the id-based SubscribeUser. The
        /// back end resolves both names to users itself, so an unknown name has to be handled in
        /// the implementation.
        /// </summary>
        internal abstract int SubscribeUser(string subscriberName, string userName);

        /// <summary>
        /// Unsubsubscribes user to another user
        /// </summary>
        /// <param name="subscriberId">The subscriber user identification key (UserId)</param>
        /// <param name="userId">The watching user identification key (UserId)</param>
        internal abstract int UnSubscribeUser(int subscriberId, int userId);
        #endregion  

        #region DialogsAPI methods
        /// <summary>
        /// Adds a new dialog for a specified user. After invoking the dialog 
        /// has only one user - the dialog initiator.
        /// </summary>
        /// <param name="userId">User identification key (UserId)</param>
        /// <returns>Returns a new dialog identification key (DialogId)</returns>
        internal abstract int AddDialog(int userId);

        /// <summary>
        /// Activates the dialog
        /// </summary>
        /// <param name="dialogId">Dialog identification key (DialogId)</param>
        /// <param name="userId">User identification key (UserId)</param>
        /// <returns>If successful, the method returns a collection of 
        /// identification keys (UserId) of active users</returns>
        internal abstract IEnumerable<int> ActivateDialog(int dialogId, int userId);

        /// <summary>
        /// Checks whether a specified user is in a specified dialog
        /// </summary>
        /// <param name="dialogId">Dialog identification key (DialogId)</param>
        /// <param name="userId">User identification key (UserId)</param>
        /// <returns>If the user is in the dialog, then returns true, 
        /// otherwise returns false</returns>
        internal abstract bool IsUserInDialog(int dialogId, int userId);

        /// <summary>
        /// Gets identification keys all users of the specified dialog
        /// </summary>
        /// <param name="dialogId">Dialog identification key (DialogId)</param>
        /// <returns>If successful, the method returns a collection of identification 
        /// keys (UserId) of users in dialog</returns>
        internal abstract IEnumerable<int> GetDialogUsersIds(int dialogId);

            /// <summary>
        ///  adds one user to the dialog. if we can add, we remove the invitation from table that has invitations of dialog
        /// </summary>
        /// <param name="dialogId">Dialog identification key (DialogId)</param>
        /// <param name="userId">User identification key (UserId)</param>
        /// <returns>If successful, the method returns a collection of
        /// identification keys (UserId) of active users. If no, returns empty collection</returns>
        internal abstract IEnumerable<int> AddUserToDialog(int dialogId, int userId);

        /// <summary>
        /// deletes one user from the dialog
        /// </summary>
        /// <param name="dialogId">Dialog identification key (DialogId)</param>
        /// <param name="userId">User identification key (UserId)</param>
        /// <returns>If successful, the method returns a collection of
        /// identification keys (UserId) of active users.
        /// If failure, returns empty collection</returns>
        internal abstract IEnumerable<int> RemoveUserFromDialog(int dialogId, int userId);

        /// <summary>
        /// This takes both the dialog key and a user key and returns a collection of ints, the same
        /// shape RemoveUserFromDialog and AddUserToDialog return.
        /// </summary>
        internal abstract IEnumerable<int> RemoveDialog(int dialogId, int userId);

        /// <summary>
        /// updates the dialog info in the database
        /// </summary>
        /// <param name="dialogId">Dialog identification key (DialogId)</param>
        ///  <param name="userId">User identification key (UserId)</param> 
        /// <param name="info">dialog info</param>
        /// <returns>Updates the dialog info in the database</returns>
        internal abstract bool UpdateDialogInfo(int dialogId, int userId, object info);
        
        /// <summary>
        /// This is the dialog counterpart of GetSubscribersMailBoxes. It yields mailbox ids rather
        /// than the user ids that GetDialogUsersIds returns.
        /// </summary>
        internal abstract IEnumerable<int> GetDialogUsersMailBoxes(int dialogId);


        /// <summary>
        /// An invitation is keyed by the dialog together with inviterM and userM. AddUserToDialog
        /// is documented to drop the matching invitation once the user joins, so a saved invitation
        /// is expected to be short-lived.
        /// </summary>
        internal abstract void SaveInvitation(int dialogId, int inviterM,int userM);
        /// <summary>
        /// This removes one invitation, identified by all three keys that SaveInvitation stored.
        /// </summary>
        internal abstract void RemoveInvitation(int dialogId, int inviterM, int userM);
        /// <summary>
        /// This clears every invitation of the dialog regardless of inviter, so it matches all rows
        /// stored for that dialogId by SaveInvitation.
        /// </summary>
        internal abstract void RemoveAllInvitations(int dialogId);
        /// <summary>
        /// This returns a List rather than the IEnumerable the other queries use, so callers
        /// receive a materialized, mutable collection. The filter is by dialog and inviter only.
        /// </summary>
        internal abstract List<int> GetInvitations(int dialogId,int inviterM);
        #endregion
        
        /// <summary>
        /// Database Controller constructor
        /// </summary>
        /// <param name="app">DispatcherBase object</param>

        internal DispatcherDBController(DispatcherBase app) 
        { }

        /// <summary>
        /// The constructor taking a DispatcherBase ignores its argument, so both constructors leave
        /// the base part in the same state. Derived classes may chain to either one.
        /// </summary>
        internal DispatcherDBController()
        { }
    }
}
