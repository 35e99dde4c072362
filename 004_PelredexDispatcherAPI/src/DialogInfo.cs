/*
 * Public dialog record: DialogId is DB key 1 and Info a stored member, while DialogStatus carries
 * no DB attribute.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI
{
    [DBContract]
    public class DialogInfo
    {
        [DBMember]
        [DBKey(1, true)]
        public int DialogId { get; internal set; }
        [DBMember]
        public object Info { get; set; }
        public DialogStatus DialogStatus { get; internal set; }
    }
}
