/*
 * Generic DB record storing a typed Info payload per user, keyed by UserId as key 1, which
 * KeyNumbers.idKey names.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    public class UserInfo<T>
    {
        public enum KeyNumbers { idKey = 1 }

        [Key(1, true)]
        [Member]
        public int UserId { get; set; }
        [Member]
        public T Info { get; set; }
    }
}
