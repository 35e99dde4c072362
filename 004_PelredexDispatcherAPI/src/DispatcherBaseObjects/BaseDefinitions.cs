/*
 * Shared dispatcher vocabulary: response and error codes, user query kinds, user and dialog status
 * enums, and two attributes. KeyAttribute carries a key number and a uniqueness flag through
 * IDBKey, and the status enums are marked with DBContract for the DBService layer.
 */
using System;

namespace Pelredex.DispatcherAPI.DispatcherBaseObjects
{
    public enum ResponseStatus
    {
        /// <summary>
        /// None is the default value, so an unset status reads as neither OK nor Failed.
        /// </summary>
        None,
        OK,
        Failed
    }
}

namespace Pelredex.DispatcherAPI
{
    using DBService.DBAttributes;
    using System;

    public enum ErrorType
    {
        /// <summary>
        /// Values are numbered from zero in declaration order, so inserting a member shifts every
        /// later numeric value.
        /// </summary>
        ClientWasNotLoggedIn,
        ClientIsNotActive,
        ClientIsAlreadyActive,
        NoUsers,
        NoOnlineUsers,
        NoSubscribers,
        UserNameAlreadyExists,
        UserNameDoesNotExist,
        UserIdDoesNotExist,
        IncorrectUserName,
        IncorrectPassword,
        IncorrectUserNameOrPassword,
        IncorrectUserIdOrPassword,
        UserInfoDoesNotExist,
        UserIsAlreadyActive,
        UserIsNotActive,
        UsersAreNotActive,
        UserHaveNoSubscribers,
        SubscriptionDoesNotExist,
        SubscriptionAlreadyExists,
        UserHaveNoDialogs,
        UsersAreNotInDialog,
        UsersAreInDialog,
        DialogDoesNotExist,
        NoUsersInDialog,
        UserIsNotInDialog,
        UserIsAlreadyInDialog,
        OneUserInDialog,
        UnknownError,
    }

    public enum UserQueryType
    {
        All,
        Online,
        Subscribers
    }

    /// <summary>
    /// Has no members, so only its presence on a target can be observed.
    /// </summary>
    public class MemberAttribute : Attribute
    {
    };

    public class KeyAttribute : Attribute, IDBKey
    {
        /// <summary>
        /// Both values go into explicit IDBKey members, readable only after a cast to IDBKey; keys
        /// are unique unless false is passed.
        /// </summary>
        public KeyAttribute(int keyNumber, bool keyUniqueness = true)
        {
            ((IDBKey)this).KeyNumber = keyNumber;
            ((IDBKey)this).KeyUniqueness = keyUniqueness;

        }
        int IDBKey.KeyNumber { get; set; }
        bool IDBKey.KeyUniqueness { get; set; }
    };

    [DBContract]
    public enum DispatcherUserStatus
    {
        /// <summary>
        /// Online is zero, so it is the default status.
        /// </summary>
        Online,
        Offline
    }

    [DBContract]
    public enum DialogStatus
    {
        // Waiting for creator createion request
        Creation,
        // Created by creator and some messages were sent
        Active,
    }
}
