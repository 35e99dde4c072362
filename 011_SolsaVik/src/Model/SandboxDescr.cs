namespace SolsaVik.Model
{
    /// <summary>
    /// A sandbox as the Add sandbox dialog hands it over; Name is the engine's name for it.
    /// </summary>
    public class SandboxDescr
    {
        public string Name { get; set; }
    }
}
