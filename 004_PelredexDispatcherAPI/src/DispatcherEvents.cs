using System;

namespace Pelredex.DispatcherAPI
{
    using Pelredex.DispatcherAPI.DispatcherBaseObjects;

    /// <summary>
    /// User is logged on event
    /// </summary>
    /// <param name="userId">User Id</param>
    /// <param name="userName">User Name</param>
    public delegate void UserIsLoginEvent(
            int userId,
            string userName);

    /// <summary>
    /// User left event
    /// </summary>
    /// <param name="userId">User Id</param>
    public delegate void UserIsLogoffEvent(
            int userId);

    /// <summary>
    /// User current information returned as resilt of <see cref="DispatcherAPI.Users.GetUserInfo"/> or
    /// subscriibed ntification
    /// </summary>
    public delegate void UserInfoEvent(UserInfo userInfo);

    /// <summary>
    /// User Query event.
    /// </summary>
    public delegate void UserEvent(
        int userId,
        Object info);

    /// <summary>
    /// Tralala Event. Test removal/readd to dispatcher
    /// </summary>
    public delegate void TralalaEvent(int id);

    /// <summary>
    /// Carries dialog-level changes; the type of info depends on the request that raised it.
    /// </summary>
    public delegate void DialogEvent(
         int dialogId,
         Object info);

    /// <summary>
    /// Reports an invitation to a dialog from the given user, with an optional accompanying
    /// message.
    /// </summary>
    public delegate void DialogInviteEvent(
        int dialogId,
        int userId,
        Object message);

    

    /// <summary>
    /// Reports a user added to or removed from a dialog.
    /// </summary>
    public delegate void DialogUserEvent(
         int dialogId,
         int userId);

    /// <summary>
    /// Message event
    /// </summary>
    /// <param name="dialogId">Dialog Id</param>
    /// <param name="userId">User Id</param>
    /// <param name="message">Message</param>
    public delegate void MessageEvent(
            int dialogId,
            int userId,
            Object message);
}
