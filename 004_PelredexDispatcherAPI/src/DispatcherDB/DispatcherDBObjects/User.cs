/*
 * DB record of a user's dispatcher status, with UserId as key 1.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class User
    {
        [Key(1, true)]
        [Member]
        public int UserId { get; set; }
        [Member]
        public DispatcherUserStatus UserStatus { get; set; }
    }
}
