/*
 * DB record linking a user, a subscription and a client, with UserId as key 1 and ClientId as key
 * 2, both flagged true.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class ActiveMailbox
    {
        [Key(1, true)]
        [Member]
        public int UserId{ get; set; }
        [Member]
        public int SubscriptionId { get; set; }
        [Member]
        [Key(2, true)]
        public int ClientId{get; set;}
    }
}
