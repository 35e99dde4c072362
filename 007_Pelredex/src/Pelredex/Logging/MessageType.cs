/*
 * Tells whether a log message comes from the server or from a sandbox.
 */
namespace Pelredex.Logging
{
    public enum MessageType
    {
        ServerMessage,
        SandboxMessage
    }
}
