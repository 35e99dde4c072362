/*
 * Finds the Visual Studio automation object of the current process and derives solution-relative
 * paths from it. The automation object is found by matching registered DTE versions against the
 * COM running object table. The path helpers all resolve the solution and its first project
 * through that object, so each call repeats the lookup. It also manages the Temp and
 * Output\SandBox\App work folders, copies runtime assemblies into a target folder, and renders the
 * first message type found in an assembly as C#-like source text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using EnvDTE;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using EnvDTE80;

namespace Pelredex.TorlaVo.Helper
{
    public static class GetInfo
    {
        /// <summary>
        /// Native COM entry points. PreserveSig = false makes a failing HRESULT surface as an
        /// exception instead of a return value.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
        static extern void CreateBindCtx(
          Int32 reserved,
          out IBindCtx ppbc);

        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
        static extern void GetRunningObjectTable(
          Int32 reserved,
          out IRunningObjectTable prot);

        public static DTE GetCurrentDte()
        {
            return (DTE)GetCurrent();
        }

        private static DTE2 GetCurrent()
        {
            return GetCurrentVsDte();
        }

        /// <summary>
        /// Returns the first running object whose display name matches this process and a
        /// registered DTE version, or null when none does.
        /// </summary>
        private static DTE2 GetCurrentVsDte()
        {
            string currentVersionNumber = string.Empty;
            var rk = Registry.ClassesRoot;
            var keyNames = rk.GetSubKeyNames();
            // Registry keys such as "VisualStudio.DTE.11.0" capture major "11" and minor "0".
            Regex regex = new Regex(@"^VisualStudio\.DTE\.(\d+)\.(\d+)$");

            foreach (string keyName in keyNames)
            {
                var match = regex.Match(keyName);
                if (match.Success)
                {
                    currentVersionNumber = match.Groups[1].Value + "." +
                    match.Groups[2].Value;

                    // Visual Studio registers itself as "!VisualStudio.DTE.<version>:<pid>". With
                    // version "11.0" and process id 4242 this gives "!VisualStudio.DTE.11.0:4242",
                    // so only the instance hosting this code matches.
                    var vsProgId = string.Format(@"!VisualStudio.DTE.{1}:{0}",
                        System.Diagnostics.Process.GetCurrentProcess().Id, currentVersionNumber);

                    IRunningObjectTable runningObjectTable;
                    GetRunningObjectTable(0, out runningObjectTable);

                    IEnumMoniker enumMoniker;
                    runningObjectTable.EnumRunning(out enumMoniker);

                    enumMoniker.Reset();

                    var fetched = IntPtr.Zero;

                    var moniker = new IMoniker[1];
                    // Next returns 0 (S_OK) while it still fetches a moniker. A null fetched-count
                    // pointer is allowed when exactly one moniker is requested.
                    while (enumMoniker.Next(1, moniker, fetched) == 0)
                    {
                        IBindCtx bindCtx;
                        CreateBindCtx(0, out bindCtx);

                        string runningObjectName;
                        moniker[0].GetDisplayName(bindCtx, null, out runningObjectName);

                        // The match must be exact, so instances of other versions or other
                        // processes are skipped.
                        if (runningObjectName != vsProgId) continue;

                        object runningObjectVal;
                        runningObjectTable.GetObject(moniker[0], out runningObjectVal);
                        return (DTE2)runningObjectVal;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the version of the last matching registry key in enumeration order, or an empty
        /// string when none matches.
        /// </summary>
        internal static string GetVsVersion() 
        {
            string currentVersionNumber = string.Empty;
            var rk = Registry.ClassesRoot;
            var keyNames = rk.GetSubKeyNames();
            Regex regex = new Regex(@"^VisualStudio\.DTE\.(\d+)\.(\d+)$");

            foreach (var match in from keyName in keyNames select regex.Match(keyName) into match where match.Success select match)
                currentVersionNumber = match.Groups[1].Value + "." +
                match.Groups[2].Value;
            return currentVersionNumber;
        }

        /// <summary>
        /// Takes the decimal text of the 32-bit value in GUID bytes 7 through 10 and returns the
        /// single digit at a random position from 0 to 5.
        /// </summary>
        internal static string GenerateIndex()
        {
            Random rnd = new Random();
            var buffer = Guid.NewGuid().ToByteArray();
            var str = BitConverter.ToUInt32(buffer, 7).ToString();
            var startIndex = rnd.Next(0, 6);
            str = str.Substring(startIndex, 1);
            return str;
        }

        /// <summary>
        /// Same as GenerateIndex, but it reads the caller's buffer instead of a fresh GUID.
        /// </summary>
        internal static string GenerateIndex1(byte[] buffer)
        {
            Random rnd = new Random();
            var str = BitConverter.ToUInt32(buffer, 7).ToString();
            var startIndex = rnd.Next(0, 6);
            str = str.Substring(startIndex, 1);
            return str;
        }

        /// <summary>
        /// Deletes the files directly inside Temp and Output\SandBox\App under the solution folder.
        /// Subfolders and the folders themselves are kept.
        /// </summary>
        internal static void DeleteWorkDir()
        {
            string sandboxDirPath = string.Format("{0}\\Temp\\", GetBaseProjectPath());
            string outPutSandboxDirPath = string.Format("{0}\\Output\\SandBox\\App\\", GetBaseProjectPath());
            if (System.IO.Directory.Exists(sandboxDirPath))
            {
                var di = new DirectoryInfo(sandboxDirPath);
                foreach (var fi in di.GetFiles())
                {
                    fi.Delete();
                }
            }
            if (System.IO.Directory.Exists(outPutSandboxDirPath))
            {
                var di = new DirectoryInfo(outPutSandboxDirPath);
                foreach (var fi in di.GetFiles())
                {
                    fi.Delete();
                }
            }
        }

        /// <summary>
        /// Creates the same two work folders that DeleteWorkDir empties, when they are missing.
        /// </summary>
        internal static void CreateWorkDir()
        {
            var sandboxDirPath = string.Format("{0}\\Temp\\", GetBaseProjectPath());
            var outPutSandboxDirPath = string.Format("{0}\\Output\\SandBox\\App\\", GetBaseProjectPath());

            if (!Directory.Exists(sandboxDirPath))
            {
                Directory.CreateDirectory(sandboxDirPath);
            }
            if (!Directory.Exists(outPutSandboxDirPath))
            {
                Directory.CreateDirectory(outPutSandboxDirPath);
            }
        }

        internal static void CopyAssemblyFiles(string sourceDir, string sourceLibDir, string targetDir)
        {
            string sandboxDirPath = string.Format("{0}\\Temp\\", GetBaseProjectPath());
            string outPutSandboxDirPath = string.Format("{0}\\Output\\SandBox\\App\\", GetBaseProjectPath());

            if (!Directory.Exists(sandboxDirPath))
            {
                Directory.CreateDirectory(sandboxDirPath);
            }
            if (!Directory.Exists(outPutSandboxDirPath))
            {
                Directory.CreateDirectory(outPutSandboxDirPath);
            }

            // Files are copied only when targetDir does not exist yet. If the folder is already
            // there, nothing is refreshed.
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);

                var enums = Directory.GetFiles(sourceDir).Where(f => Path.GetFileName(f) == "DispatcherService.dll" || Path.GetFileName(f) == "DBService.dll").ToList();
                enums.ForEach(f => File.Copy(f, targetDir + "\\" + Path.GetFileName(f), true));

                // This copy runs second, so DBService.dll and DispatcherService.dll from
                // sourceLibDir overwrite the ones copied from sourceDir.
                var files = Directory.GetFiles(sourceLibDir).Where(f => Path.GetFileName(f) == "Authentification.dll" || Path.GetFileName(f) == "DBService.dll" || Path.GetFileName(f) == "DispatcherService.dll" || Path.GetFileName(f) == "protobuf-net.dll" || Path.GetFileName(f) == "ServerCore.dll").ToList();
                files.ForEach(f => File.Copy(f, targetDir + "\\" + Path.GetFileName(f), true));
            }
        }

        /// <summary>
        /// Loads every file in path that matches the assemblyName search pattern. It returns text
        /// for the first exported type whose direct base type is named IntMessage, or the fallback
        /// message when no such type exists.
        /// </summary>
        internal static string ProcessAssembly(string assemblyName, string path)
        {
            string[] assemblys = Directory.GetFiles(path, assemblyName);

            var enumerationList = new List<Type>();

            foreach (var assembly in assemblys)
            {
                var assemblyCurrent = System.Reflection.Assembly.LoadFrom(assembly);

                foreach (var type in assemblyCurrent.GetExportedTypes())
                {
	                if (type.BaseType == null || type.BaseType.Name != "IntMessage") continue;

	                var requestString = new StringBuilder();

	                requestString.Append(string.Format("{0} class {1} : {2}", 
		                type.IsPublic ? "public" : "internal", type.Name, type.BaseType.Name));
	                requestString.AppendLine();
	                requestString.Append("{");
	                requestString.AppendLine();
	                requestString.Append("\t");

	                requestString.Append(string.Format("{0} {1}", type.IsPublic ? "public" : "internal", type.Name));
	                requestString.Append("(");

	                foreach (var c in type.GetTypeInfo().DeclaredConstructors)
	                {
		                // The countdown puts a comma after every parameter except the last. With
		                // three parameters i becomes 2, 1 and 0, so two commas are written.
		                var i = c.GetParameters().Count();
		                foreach (var param in c.GetParameters())
		                {
			                i--;
			                requestString.AppendFormat("{0} {1}", param.ParameterType.Name, param.Name);
			                if (i > 0) requestString.Append(",");
		                }
	                }

	                requestString.Append("){}");
	                requestString.AppendLine();

	                // Each declared property is written as an access modifier, the type name, the
	                // property name and a get/set block.
	                foreach (var p in type.GetTypeInfo().DeclaredProperties)
	                {
		                requestString.AppendLine();
		                requestString.Append("\t");
		                requestString.AppendFormat("{0} {1} {2}", 
			                p.PropertyType.IsPublic ? "public" : "internal", p.PropertyType.Name, p.Name);
		                requestString.AppendLine();
		                requestString.Append("\t{");
		                requestString.AppendLine();
		                requestString.Append("\t");
		                requestString.AppendFormat("\t{0} {1}", 
						    p.GetMethod != null ? "get;" : "", p.GetMethod != null ? "set;" : "");
		                requestString.AppendLine();
		                requestString.AppendLine("\t}");

		                // Property types that are enums defined in the same assembly are collected
		                // into enumerationList.
		                var tp = assemblyCurrent.GetType(p.PropertyType.FullName);
		                if (tp == null) continue;
		                if (tp.BaseType == typeof(System.Enum)) 
			                enumerationList.Add(tp);
	                }

	                requestString.Append("}");
	                requestString.AppendLine();

	                // The method returns inside the loop, so only the first matching type of the
	                // first matching assembly is rendered.
	                return requestString.ToString();
                }
            }
            return "Should be defined the component";
        }

        /// <summary>
        /// Return name of the first project in the solution (BaseProjectName)
        /// </summary>
        internal static string GetBaseProjectName()
        {
            // Item(1) is the first project; the DTE Projects collection is 1-based.
            var instance = GetCurrent();
            var project = instance.Solution.Projects.Item(1);
            return project.Name;
        }

        /// <summary>
        /// Return solution path to directory (BaseProjectPath)
        /// </summary>
        internal static string GetBaseProjectPath()
        {
            var instance = GetCurrent();
            // Example: a solution at C:\Work\App.sln gives "C:\Work\".
            return string.Format("{0}\\", Path.GetDirectoryName(instance.Solution.FullName));
        }

        /// <summary>
        /// Return quoted path to the installed component library directory
        /// </summary>
        internal static string GetBaseProjectAssemblyPath()
        {
            // The result includes literal double quotes around the directory path.
            var path = Environment.GetEnvironmentVariable("PROGRAMFILES");
            var progtath =
               string.Format("\"{0}\\PelredexMobile\\Library\\\"", path);
            
            return progtath;
        }

        /// <summary>
        /// Return the solution's Data directory, creating it if missing
        /// </summary>
        internal static string GetBaseApplicationDataPath()
        {
            // The path is appended directly because GetBaseProjectPath already ends with a
            // backslash, so C:\Work\ gives C:\Work\Data\.
            var dirPath = string.Format("{0}Data\\", GetBaseProjectPath());
            if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
            return dirPath;
        }

        /// <summary>
        /// Return the Lib directory beside the first project's file
        /// </summary>
        internal static string GetBaseProjectLibPath()
        {
            var instance = GetCurrent();
            var solution = instance.Solution;
            var project = solution.Projects.Item(1);
            // The project file name is replaced with "Lib\": C:\Work\App\App.csproj for project
            // App gives C:\Work\App\Lib\. The pattern is a regex, so its dot matches any
            // character.
            return Regex.Replace(project.FullName, String.Format("{0}.csproj", project.Name), "Lib\\");
        }
    }
}
