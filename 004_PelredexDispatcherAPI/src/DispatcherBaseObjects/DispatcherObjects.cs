using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Pelredex.DBService;
using Pelredex.DBService.DBAttributes;
using Pelredex.DispatcherAPI.DispatcherBaseObjects;
using Pelredex.DispatcherAPI.DispatcherDB;



[assembly: InternalsVisibleTo("DispatcherServiceTester")]


namespace Pelredex.DispatcherAPI.DispatcherBaseObjects
{
    /// <summary>
    /// The numeric values are fixed explicitly, so requests that carry them keep their meaning
    /// across builds; append new kinds rather than renumbering.
    /// </summary>
    enum MessageType
    {
        /// <summary> Register new user </summary>
        Register            = 0,
        /// <summary> login by user name (logon)  </summary>
        LoginByUserName     = 1,
        /// <summary> login by client id (logon)  </summary>
        LoginByClientId = 2,
        /// <summary> leave  </summary>
        Logoff = 3,
        /// <summary> User Info  </summary>
        UserInfo = 4,
        /// <summary> User List  </summary>
        UserList = 5,
        /// <summary> User Update  </summary>
        UserUpdate = 6,
        /// <summary> User Subscribe  </summary>
        UserSubscribe = 7,
        /// <summary> User Unsubscribe  </summary>
        UserUnsubscribe = 8,
        /// <summary> Dialog Create  </summary>
        DialogCreate = 9,
        /// <summary> Dialog Activate  </summary>
        DialogActivate = 10,
        /// <summary> Dialog Update </summary>
        DialogUpdate = 11,
        /// <summary> Dialog Invite</summary>
        DialogInvite = 12,
        /// <summary> Dialog Reject</summary>
        DialogReject = 13,
        /// <summary> Dialog User add </summary>
        DialogUserAdd = 14,
        /// <summary> Dialog User remove </summary>
        DialogUserRemove = 15,
        /// <summary> Dialog Remove</summary>
        DialogRemove = 16,
        /// <summary> Message  </summary>
        Message = 17,
    }

    /// <summary>
    /// Per-user state held by the dispatcher, combining the stored user information with the
    /// current client and subscription ids.
    /// </summary>
    class DispatcherUser
    {
        internal UserInfo UserInfo { get; set; }
        /// <summary>
        /// Keeps the existing spelling; renaming the member changes every place that uses it.
        /// </summary>
        internal int SubscribtionId { get; set; }
        internal int ClientId { get; set; }

        /// <summary>
        /// Held in memory next to the user info rather than inside it.
        /// </summary>
        internal string Password { get; set; }
    }
}

namespace Pelredex.DispatcherAPI.DispatcherDB
{
    /// <summary>
    /// Reports that a user logged in on the given client; both ids are passed so one user on
    /// several clients can be told apart.
    /// </summary>
    public delegate void InnerDispUserIsLoginEvent(int userId, int clientId);
    /// <summary>
    /// Reports a logoff for one user on one client.
    /// </summary>
    public delegate void InnerDispUserIsLogoffEvent(int userId, int clientId);
}
