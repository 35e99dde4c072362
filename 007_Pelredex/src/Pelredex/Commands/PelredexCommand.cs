/*
 * Abstract base for commands, holding the client and session ids that every derived command
 * carries.
 */
namespace Pelredex.Commands
{
    internal abstract class PelredexCommand
    {
        #region Fields
        internal uint ClientId;
        internal uint SessionId;
        #endregion

        #region Construction
        protected PelredexCommand()
        {
        }
        #endregion
    }
}
