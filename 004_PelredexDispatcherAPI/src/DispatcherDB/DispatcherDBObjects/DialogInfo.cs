/*
 * Generic DB record storing a typed Info payload per dialog, keyed by DialogId as key 1, which
 * KeyNumbers mirrors.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    public class DialogInfo<T>
    {
        public enum KeyNumbers { dialogIdKey = 1 }

        [Key(1, true)]
        [Member]
        public int DialogId {get;set;}
        [Member]
        public T Info {get;set;}
    }
}
