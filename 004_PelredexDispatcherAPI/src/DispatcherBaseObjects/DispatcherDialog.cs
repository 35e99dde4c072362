/*
 * Internal wrapper that holds one public DialogInfo record for the dispatcher.
 */
namespace Pelredex.DispatcherAPI.DispatcherBaseObjects
{
    class DispatcherDialog
    {
        internal DialogInfo DialogInfo { get; set; }
    }
}
