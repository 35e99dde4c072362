using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Pelredex.Tests")]
