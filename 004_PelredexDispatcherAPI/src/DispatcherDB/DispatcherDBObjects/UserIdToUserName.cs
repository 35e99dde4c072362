/*
 * DB record mapping user ids to names, with UserId as key 1 and UserName as key 2, and KeyNumbers
 * naming both.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class UserIdToUserName
    {
        internal enum KeyNumbers { idKey = 1, userNameKey = 2 }

        [Member]
        [Key(1, true)]
        public int UserId {get; set;}
        [Member]
        [Key(2, true)]
        public string UserName {get; set;}
    }
}
