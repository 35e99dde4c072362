namespace SolsaVik.Model
{
    /// <summary>
    /// What MainPage's tick reads from the engine: held and running, held but not running, or
    /// not held.
    /// </summary>
    public enum SandboxState
    {
        Running,
        Reloading,
        Stopped
    }
}
