/*
 * DB link between users and subscribers, with both keys flagged false and KeyNumbers naming them
 * as 1 and 2.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class UserToSubscriber
    {
        internal enum KeyNumbers { userIdKey = 1, subsriberIdKey = 2 }

        [Key(1, false)]
        [Member]
        public int UserId { get; set; }
        [Member]
        [Key(2, false)]
        public int SubscriberId { get; set; }
    }
}
