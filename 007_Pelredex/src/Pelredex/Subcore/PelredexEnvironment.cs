/*
 * Holds static directory paths; BaseDirectory is publicly readable, and all three are set only
 * within this assembly.
 */
namespace Pelredex.Subcore
{
    public static class PelredexEnvironment
    {
        public static string BaseDirectory { get; internal set; }

        internal static string LibraryDirectory { get; set; }

        internal static string AppDirectory { get; set; }
    }
}
