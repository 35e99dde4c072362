/*
 * Public user record: UserId is DB key 1 and Info a stored member, while UserName and Status carry
 * no DB attribute.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI
{
    [DBContract]
    public class UserInfo
    {
        internal enum KeyNumbers { idKey = 1 }

        [DBKey(1, true)]
        [DBMember]
        public int UserId { get; set; }
        public string UserName { get; internal set; }
        [DBMember]
        public object Info { get; set; }
        public DispatcherUserStatus Status { get; internal set; }
    }
}
