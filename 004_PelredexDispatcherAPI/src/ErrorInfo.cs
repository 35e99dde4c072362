/*
 * Holds an error's type and text, settable only within this assembly.
 */
namespace Pelredex.DispatcherAPI
{
        public class  ErrorInfo
        {
                public ErrorType ErrorType { get; internal set; }
                public string Info { get; internal set; }
        }
}
