namespace Pelredex.Commands
{
    /// <summary>
    /// Kind of a login command, taken from its first subsection.
    /// </summary>
    internal enum LoginCommandType
    {
        None,
        LoginReq,
        SwitchChannel,
        Logoff,
        Logout
    }
}
