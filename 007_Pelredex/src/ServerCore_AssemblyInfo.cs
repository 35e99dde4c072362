using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitleAttribute("ServerCore")]
[assembly: AssemblyVersionAttribute("1.0.0.0")]
[assembly: AssemblyDescriptionAttribute("")]
[assembly: AssemblyConfigurationAttribute("")]
[assembly: AssemblyProductAttribute("ServerCore")]
[assembly: AssemblyTrademarkAttribute("")]
[assembly: AssemblyCultureAttribute("")]
[assembly: InternalsVisibleToAttribute("ConsoleServer")]
[assembly: InternalsVisibleToAttribute("PelredexExeHelper")]
[assembly: InternalsVisibleToAttribute("SolsaVik")]
[assembly: InternalsVisibleToAttribute("ObdeNix")]
[assembly: InternalsVisibleToAttribute("Pelredex.EngineHost")]
