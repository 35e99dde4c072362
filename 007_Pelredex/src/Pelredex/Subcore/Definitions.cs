/*
 * Small shared types: a logging callback, the outcome of a port registration, a termination reason
 * byte, and an exception for an unregistered inner port.
 */
namespace Pelredex.Subcore
{
    internal delegate void LoggingCallback(string message);

    public enum PortRegistrationResult
    {
        Success,
        Fail
    }

    /// <summary>
    /// Reason byte of a KCmdTerminate section.
    /// </summary>
    internal enum TerminationRequest : byte
    {
        IncorrectAppId = 1
    }

    public class InnerPortIsNotRegisteredEception : PelredexException
    {
        public InnerPortIsNotRegisteredEception() : base("Inner port is not registered") { }
    }
}
