/*
 * DB link between users and dialogs, where both fields are keys flagged false, unlike the true
 * flags on the other records.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class UserToDialog
    {
        internal enum KeyNumbers { userIdKey = 1, dialogIdKey = 2 }

        [Member]
        [Key(1, false)]
        public int UserId { get; set; }
        [Member]
        [Key(2, false)]
        public int DialogId { get; set; }
    }
}
