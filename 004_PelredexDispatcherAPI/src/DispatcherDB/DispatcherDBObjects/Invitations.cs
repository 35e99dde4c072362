/*
 * Plain record of a dialog invitation between two mailboxes, carrying no DB attributes.
 */
namespace Pelredex.DispatcherAPI.DispatcherDB.DispatcherDBObjects
{
    class Invitations
    {
        public int DialogId { get; set; }
        public int InviterMailbox { get; set; }
        public int UserMailbox { get; set; }
    }
}
