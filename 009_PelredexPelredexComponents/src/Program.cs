/*
 * Answers queries about a component assembly and writes a single result to standard output. The
 * first argument names the assembly, or the solution path for RunDrabeRen. The second argument is
 * split on '&': its first piece picks the command, and for GetApiName the second piece is the
 * target to match. The Helper queries each load the assembly with Assembly.LoadFrom, scan its
 * exported types by base-type name, and return fallback values when loading or reflection fails.
 * RunDrabeRen instead runs a server engine on a background thread and echoes its events to the
 * console. Helper can also find a running Visual Studio automation object through the COM running
 * object table, and AssemblyLoader loads assemblies from temp-folder copies.
 */
using EnvDTE80;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Net;
using System.Collections.Generic;

namespace Pelredex.PelredexComponents
{
    class Program
    {
        static void Main(string[] args)
        {
            string secondParam;

            // Exactly two arguments are required; any other count, including none, exits without
            // output.
            if (args == null || args.Length == 0 || args.Length == 1 || args.Length > 2)
                return;

            secondParam = args[1];

            // "GetApiName&Server" gives ["GetApiName", "Server"]; without '&' there is one element
            // holding the whole argument.
            string[] paramsList = secondParam.Split('&');

            // The checks are not else-chained, but paramsList[0] can equal only one command word,
            // so at most one branch runs; an unknown word prints nothing.
            if (paramsList[0] == "GetLibName")
                Console.Write(Helper.GetLibName(args[0]));

            if (paramsList[0] == "GetApiName")
                Console.Write(Helper.GetApiName(args[0],  paramsList.Length > 1 ? paramsList[1] : string.Empty));

            if (paramsList[0] == "GetLibNamespace")
                Console.Write(Helper.GetLibNamespace(args[0]));

            if (paramsList[0] == "IsGenericType")
                Console.Write(Helper.IsGenericType(args[0]));

            if (paramsList[0] == "RunDrabeRen")
            {
                // The marker is written before the engine is created, so it appears even when
                // startup throws.
                Console.Write("RunDrabeRen");
                Helper.RunDrabeRen(args[0],  "SandBox");
            }
        }

        public class Helper
        {
            /// <summary>
            /// Shared by RunDrabeRen and the event handlers, which call Terminate on it from
            /// whatever thread raises the event.
            /// </summary>
            private static Monitor _serverEngine;
            private static string _procId;
            public static string ProcId { get => _procId; set => _procId = value; }
            /// <summary>
            /// Walks every entry in the running object table and returns the first DTE2 whose
            /// display name matches the process id, or null when none does.
            /// </summary>
            public static DTE2 GetCurrent(int procId)
            {
                // The entry has the form "!VisualStudio.DTE.<version>:<pid>"; with version "16.0"
                // and pid 1234 it reads "!VisualStudio.DTE.16.0:1234". Any version is accepted,
                // so only the process id has to match.
                string entry = string.Format(":{0}", procId);
                
                IRunningObjectTable rot;
                GetRunningObjectTable(0, out rot);
                IEnumMoniker enumMoniker;
                rot.EnumRunning(out enumMoniker);
                enumMoniker.Reset();
                IntPtr fetched = IntPtr.Zero;
                IMoniker[] moniker = new IMoniker[1];
                // Next returns 0 while it fetched a moniker, so the loop ends once the table is
                // exhausted.
                while (enumMoniker.Next(1, moniker, fetched) == 0)
                {
                    IBindCtx bindCtx;
                    // A fresh bind context is created for each display-name lookup.
                    CreateBindCtx(0, out bindCtx);
                    string displayName;
                    moniker[0].GetDisplayName(bindCtx, null, out displayName);

                    if (displayName.StartsWith("!VisualStudio.DTE.") && displayName.EndsWith(entry))
                    {
                        object comObject;
                        rot.GetObject(moniker[0], out comObject);
                        return (DTE2)comObject;
                    }
                }
                return null;
            }

            [DllImport("ole32.dll", ExactSpelling = true)]
            private static extern void CreateBindCtx(int reserved, out IBindCtx ppbc);

            [DllImport("ole32.dll", ExactSpelling = true)]
            private static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
            /// <summary>
            /// Reads the subkey names of HKEY_CLASSES_ROOT and returns major.minor from the last
            /// matching "VisualStudio.DTE.&lt;major&gt;.&lt;minor&gt;" key in enumeration order,
            /// which need not be the highest; keys "VisualStudio.DTE.15.0" then
            /// "VisualStudio.DTE.16.0" give "16.0". Returns empty when none match.
            /// </summary>
            internal static string GetVsVersion()
            {
                string visualStudioVersionString = string.Empty;
                RegistryKey registryKey = Registry.ClassesRoot;
                string[] subKeyNames = registryKey.GetSubKeyNames();
                // The anchors reject "VisualStudio.DTE" alone and "VisualStudio.DTE.16.0.1".
                Regex regex = new Regex(
                    @"^" +
                    Regex.Escape("VisualStudio.DTE") +
                    @"\." +
                    @"(\d+)\.(\d+)" +
                    @"$",
                    RegexOptions.Singleline);
                foreach (string text in subKeyNames)
                {
                    Match match = regex.Match(text);
                    if (match.Success)
                    {
                        visualStudioVersionString = match.Groups[1].Value + "." + match.Groups[2].Value;
                    }
                }

                return visualStudioVersionString;
            }

            /// <summary>
            /// Creates the engine, then starts a thread that attaches the three handlers before
            /// calling its Main. Main gets endpoints on all interfaces at ports 5454 and 5445 and
            /// the folder "&lt;slnPath&gt;\Output\".
            /// </summary>
            public static void RunDrabeRen(string slnPath, string sandBoxName)
            {
                try
                {
                    _serverEngine = new Monitor();

                    new Thread(() =>
                    {
                        _serverEngine.ServerMessageRecieved += ServerEngine_ServerMessageRecieved;
                        _serverEngine.MessageRecieved += serverEngine_MessageRecieved;
                        _serverEngine.UnhandledExceptionCaught += serverEngine_UnhandledExceptionCaught;

                        _serverEngine.Main(new IPEndPoint(IPAddress.Any, 5454),
                            new IPEndPoint(IPAddress.Any, 5445), $@"{slnPath}\Output\", false);
                    }).Start();

                    // Runs on the calling thread while the engine's Main runs on the background
                    // thread; nothing here waits between them.
                    _serverEngine.StartNewSandbox(sandBoxName);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                    Console.WriteLine("Stack: " + e.StackTrace);
                    _serverEngine.Terminate();
                }
            }

            /// <summary>
            /// Prints the exception message and shuts the whole engine down, whichever sandbox
            /// raised it.
            /// </summary>
            private static void serverEngine_UnhandledExceptionCaught(string sandboxname, Exception exception)
            {
                Console.Write(exception.Message + "\n\r");
                _serverEngine.Terminate();
            }

            /// <summary>
            /// Messages from every sandbox are echoed; the sandbox name is ignored.
            /// </summary>
            private static void serverEngine_MessageRecieved(string sandboxname, string message)
            {
                Console.Write(message + "\n\r");
            }

            private static void ServerEngine_ServerMessageRecieved(string message)
            {
                Console.Write(message + "\n\r");
            }


            /// <summary>
            /// Returns the Name property of the first attribute on any exported type deriving from
            /// PelredexService, or null when there is none.
            /// </summary>
            public static string GetLibName(string assemblyFile)
            {
                try
                {
                    var assemblyLib = Assembly.LoadFrom(assemblyFile);

                    // Only types whose direct base is named PelredexService qualify. SelectMany
                    // flattens all their attributes, so the first attribute's Name wins, and an
                    // attribute without a Name property throws into the catch.
                    return assemblyLib
                       .GetExportedTypes()
                       .Where(t => t.BaseType != null && t.BaseType.Name == "PelredexService")
                       .SelectMany(t => t.GetCustomAttributes(), (t, attribute) => attribute.GetType().GetProperty("Name").GetValue(attribute, null).ToString())
                       .FirstOrDefault();
                }
                catch (Exception ex)
                {
                    // For "C:\libs\Foo.Bar.dll" this gives "Foo.Bar"; the outer GetFileName leaves
                    // it unchanged.
                    string name = Path.GetFileNameWithoutExtension(assemblyFile);
                    return Path.GetFileName(name);
                }
            }

            /// <summary>
            /// The first exported type deriving directly from BaseAPI whose first public
            /// constructor takes 1 parameter gives true, and 2 parameters gives false. Other counts
            /// keep scanning. No match, a load failure, or a type with no public constructor, which
            /// makes constructor[0] throw, gives false.
            /// </summary>
            public static bool IsGenericType(string assemblyFile)
            {
                try
                {
                    var assemblyLib = Assembly.LoadFrom(assemblyFile);

                    foreach (Type type in assemblyLib.GetExportedTypes())
                        if (type.BaseType != null && type.BaseType.Name == "BaseAPI")
                        {
                            var constructor = type.GetConstructors();

                            var p = constructor[0].GetParameters();

                            if (p.Length == 2)
                                return false;
                            if (p.Length == 1)
                                return true;
                        }
                }
                catch
                {

                }

                return false;
            }


            /// <summary>
            /// Accepts types deriving from BaseAPI at any depth. It returns the first whose
            /// attributes include a Targets value equal to apiTarget. Failing that it returns the
            /// last API type seen, empty when there is none, or the exception message on failure.
            /// </summary>
            public static string GetApiName(string assemblyFile, string apiTarget)
            {
                string libApiNamespace = string.Empty;
                try
                {
                    var assemblyLib = Assembly.LoadFrom(assemblyFile);

                    foreach (Type type in assemblyLib.GetExportedTypes())
                        if (IsApi(type))
                        {

                            var attributes = type.GetCustomAttributes();

                            // An attribute lacking a Targets property throws, so the method
                            // returns that exception's message.
                            var res = attributes.Select(item => item.GetType().GetProperty("Targets").GetValue(item, null).ToString()).
                              Any(strAttr => strAttr == apiTarget);

                            if (res)
                                return type.IsGenericType ? Regex.Replace(type.Name, "`1", "<Label12>") : type.Name;

                            libApiNamespace = type.IsGenericType ? Regex.Replace(type.Name, "`1", "<Label12>") : type.Name;
                        }
                }
                catch (Exception ex)
                {
                    libApiNamespace = ex.Message;
                }

                return libApiNamespace;
            }

            /// <summary>
            /// A BaseAPI type derives from BaseAPI directly or through another API class.
            /// </summary>
            private static bool IsApi(Type type)
            {
                // The recursion stops at object, whose BaseType is null.
                return type.BaseType != null && (type.BaseType.Name == "BaseAPI" || IsApi(type.BaseType));
            }

            /// <summary>
            /// Returns the namespace of the first exported type deriving directly from BaseAPI. It
            /// returns empty when there is none, and the fixed text on any load or reflection
            /// failure.
            /// </summary>
            public static string GetLibNamespace(string assemblyFile)
            {
                string libns = string.Empty;
                try
                {
                    var assemblyLib = Assembly.LoadFrom(assemblyFile);

                    var ns = assemblyLib
                                  .GetExportedTypes()
                                  .Where(t => t.BaseType != null && t.BaseType.Name == "BaseAPI");

                    foreach (var t in ns)
                        return t.Namespace;
                }
                catch
                {
                    libns = "Not pelredex component";
                }
                return libns;
            }
        }

        /// <summary>
        /// Loads an assembly from a copy placed in a new random folder under the temp path,
        /// together with its .pdb when one exists.
        /// </summary>
        class AssemblyLoader : IDisposable
        {
            private string _assemblyLocation;

            private string _workingDirectory;

            /// <summary>
            /// The lock serializes calls on one instance, since each call overwrites
            /// _assemblyLocation, which the resolve handler reads later. Each call creates a new
            /// folder, even when the location is null and nothing is loaded.
            /// </summary>
            public Assembly LoadFileCopy(string assemblyLocation)
            {
                lock (this)
                {
                    _assemblyLocation = assemblyLocation;

                    if (!_resolveEventAssigned)
                    {
                        _resolveEventAssigned = true;

                        AppDomain.CurrentDomain.AssemblyResolve += AssemblyFileCopyResolveEvent;
                    }

                    _workingDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                    Directory.CreateDirectory(_workingDirectory);

                    if (_assemblyLocation != null)
                    {
                        var fileCopy = Path.Combine(_workingDirectory, Path.GetFileName(_assemblyLocation));

                        File.Copy(_assemblyLocation, fileCopy, true);

                        // "C:\x\Lib.dll" gives "C:\x\Lib.pdb"; every ".dll" occurrence in the path
                        // is replaced.
                        var pdbPath = _assemblyLocation.Replace(".dll", ".pdb");

                        if (File.Exists(pdbPath))
                        {
                            var pdbFile = Path.Combine(_workingDirectory, Path.GetFileName(pdbPath));
                            File.Copy(pdbPath, pdbFile, true);
                        }

                        return Assembly.LoadFile(fileCopy);
                    }

                    return null;
                }
            }

            private bool _resolveEventAssigned = false;

            private Assembly AssemblyFileCopyResolveEvent(object sender, ResolveEventArgs args)
            {
                var name = Path.GetFileName(args.Name.Split(',')[0]);

                var src = Path.Combine(Path.GetDirectoryName(_assemblyLocation), name + ".dll");

                var destination = Path.Combine(Path.GetDirectoryName(args.RequestingAssembly.Location), name + ".dll");

                File.Copy(src, destination, true);

                var pdbPath = Path.Combine(Path.GetDirectoryName(_assemblyLocation), name + ".pdb");

                if (File.Exists(pdbPath))
                {
                    string Pdbdestination = Path.Combine(Path.GetDirectoryName(args.RequestingAssembly.Location), name + ".pdb");
                    File.Copy(pdbPath, Pdbdestination, true);
                }

                return Assembly.LoadFile(destination);
            }

            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Only removes the AssemblyResolve subscription and resets the flag, so a later
            /// LoadFileCopy on the same instance registers the handler again.
            /// </summary>
            private void Dispose(bool disposing)
            {

                if (disposing)
                {
                    if (_resolveEventAssigned)
                    {
                        AppDomain.CurrentDomain.AssemblyResolve -= AssemblyFileCopyResolveEvent;

                        _resolveEventAssigned = false;
                    }
                }
            }
        }
    }
}
