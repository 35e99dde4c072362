/*
 * DB record of a dialog's status, keyed by DialogId.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    [Contract]
    class Dialog
    {
        /// <summary>
        /// The value must match the Key attribute number it names.
        /// </summary>
        internal enum KeyNumbers { dialogIdKey = 1 }

        [Member]
        [Key(1, true)]
        public int DialogId {get; set;}
        [Member]
        public DialogStatus DialogStatus {get;set;}
    }
}
