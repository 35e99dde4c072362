/*
 * Creates and unloads a separate application domain whose base folder is the process's current
 * directory. It also hooks assembly resolution in the calling domain so that a failed load of
 * ServerCore is answered from this assembly's own folder. LocalAppDomain holds the created domain
 * until DrabeRenUnload releases it, and ErrorMessage is kept as public state for callers.
 */
using Microsoft.CSharp;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Pelredex.TorlaVo.Dsl;
using Microsoft.VisualStudio.TextTemplating;
using System.Xml.Serialization;

namespace OpenItem
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets code in another application domain hold a proxy to an
    /// instance rather than a serialized copy.
    /// </summary>
    public class DrabeRenFactory : MarshalByRefObject
    {
        public AppDomain LocalAppDomain = null;
        public string ErrorMessage = string.Empty;

        public bool CreateAppDomain(string appDomain)
        {
            var ads = new AppDomainSetup
            {
                ApplicationName = appDomain,
                ApplicationBase = Environment.CurrentDirectory,
            };
            // Passing null evidence gives the new domain the same evidence as the current one.
            LocalAppDomain = AppDomain.CreateDomain(appDomain, null, ads);
            // The handler is attached to the current domain, not to LocalAppDomain, and every call
            // adds one more subscription.
            AppDomain.CurrentDomain.AssemblyResolve +=
                                               new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            return true;
        }
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // A failed resolution of ServerCore is answered with
                // ServerCore.dll from this assembly's own folder; other requests stay unresolved.
                if (!string.Equals(new AssemblyName(args.Name).Name, "ServerCore", StringComparison.OrdinalIgnoreCase))
                    return null;
                string fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ServerCore.dll";
                return Assembly.LoadFrom(fileName);
            }
            catch (Exception exp)
            {
                Connect.LogToFile(string.Format("CreateMonitorClass ->Exception {1} Time = {0}", DateTime.Now, exp.Message));
            }
            return null;
        }
        public void DrabeRenUnload()
        {
            if (LocalAppDomain != null)
            {
                AppDomain.Unload(LocalAppDomain);
                // Clearing the field makes a second call do nothing instead of unloading a domain
                // that is already gone.
                LocalAppDomain = null;
            }
        }
    }
}
