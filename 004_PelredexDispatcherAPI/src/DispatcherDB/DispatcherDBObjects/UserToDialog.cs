using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class UserToDialog
    {
        [Member]
        [Key(1, false)]
        public int UserId { get; set; }
        [Member]
        [Key(2, false)]
        public int DialogId { get; set; }
    }
}
