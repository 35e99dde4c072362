using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    public class UserInfo<T>
    {
        [Key(1, true)]
        [Member]
        public int UserId { get; set; }
        [Member]
        public T Info { get; set; }
    }
}
