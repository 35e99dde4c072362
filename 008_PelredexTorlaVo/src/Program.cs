/*
 * Registers or removes a Visual Studio 11.0 extension by removing its enabled entry from the
 * registry and running VSIXInstaller elevated. args[0] is the extension argument; a second
 * argument switches from uninstall to install.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;

namespace Pelredex.TorlaVo
{
    static class Program
    {
        /// <summary>
        /// Регистрация Pelredex VSIX
        /// </summary> 
        static void Main(string[] args)
        {
            if (args == null || args.Length == 0)
                return;

            string formatString = string.Format("/uninstall:{0}", args[0]);
            // With more than one argument, the installer gets just the quoted args[0] instead of
            // an /uninstall switch.
            if (args.Length > 1)
                formatString = string.Format("\"{0}\"", args[0]);

            string reestrLine = string.Format("{0},1.0.0.0", args[0]);

            RegistryKey microsoft = Registry.CurrentUser;
            RegistryKey value = microsoft.OpenSubKey(@"Software\Microsoft\VisualStudio\11.0\ExtensionManager\EnabledExtensions", true);
            if (value != null)
                if (value.GetValue(reestrLine) != null)
                {
                    value.DeleteValue(reestrLine);
                    value.Close();
                }
                else
                    if (args.Length == 1)
                        return;
            try
            {
                var tmpx86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");

                // The runas verb asks for elevation. Any start failure, such as a declined
                // elevation prompt, is swallowed by the empty catch.
                var psi = new ProcessStartInfo(
                    string.Format("{0}\\Microsoft Visual Studio 11.0\\Common7\\IDE\\VSIXInstaller.exe", tmpx86),
                    formatString)
                              {
                                  UseShellExecute = true,
                                  CreateNoWindow = true,
                                  WindowStyle = ProcessWindowStyle.Hidden,
                                  Verb = "runas"
                              };
                var process = Process.Start(psi);
                process.WaitForExit();

            }
            catch (Exception)
            { }

            return;
        }
    }
}
