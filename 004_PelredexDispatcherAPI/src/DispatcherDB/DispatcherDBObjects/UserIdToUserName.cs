using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class UserIdToUserName
    {
        [Member]
        [Key(1, true)]
        public int UserId {get; set;}
        [Member]
        [Key(2, true)]
        public string UserName {get; set;}
    }
}
