/*
 * Finds the running Visual Studio automation object through the COM running object table and
 * drives the open solution through it: it derives folders under the solution directory, reloads
 * and saves projects, and reads the first project's name and path. It also turns a message type
 * from a compiled assembly into C# source text, picks random digits, and runs a text template over
 * a document. The path helpers rely on GetCurrent finding the IDE registered under the current
 * process id, so they only work when this code runs inside the IDE process. GetBaseProjectPath and
 * GetCurrentSolution return null when no IDE is found, while the other DTE helpers let the failure
 * surface.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.CSharp;
using Microsoft.VisualStudio.TextTemplating;
using Microsoft.Win32;

namespace OpenItem
{
    public static class GetInfo
    {

        /// <summary>
        /// These ole32 exports expose the running object table, where COM servers such as the IDE
        /// register their automation objects under display names.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern void CreateBindCtx(int reserved, out IBindCtx ppbc);

        [DllImport("ole32.dll")]
        private static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        internal static DTE2 GetCurrentById(int id)
        {
            // Running IDE instances register under the moniker
            // "!VisualStudio.DTE.<major>.<minor>:<process id>". Any version is accepted, so only
            // the process id has to match.
            string su = String.Format(":{0}", id);
            IRunningObjectTable ro;
            GetRunningObjectTable(0, out ro);
            IEnumMoniker em;
            ro.EnumRunning(out em);
            em.Reset();
            IntPtr pNumFetched = IntPtr.Zero;
            IMoniker[] m = new IMoniker[1];
            // Next returns 0 (S_OK) while it still fetched a moniker; the fetched-count pointer
            // may be zero because only one element is requested per call.
            while (em.Next(1, m, pNumFetched) == 0)
            {
                IBindCtx bc;
                CreateBindCtx(0, out bc);
                string s; m[0].GetDisplayName(bc, null, out s);
                if (s.StartsWith("!VisualStudio.DTE.") && s.EndsWith(su))
                {
                    object obj;
                    ro.GetObject(m[0], out obj);
                    return (DTE2)obj;
                }
            }
            // Reached when no registered moniker matched the process id.
            return null;
        }

        /// <summary>
        /// The as cast yields null both when no IDE is found and when the object is not an
        /// EnvDTE.DTE.
        /// </summary>
        public static EnvDTE.DTE GetCurrentDTE()
        {
            return GetCurrentVsDte() as EnvDTE.DTE;
        }

        private static DTE2 GetCurrent()
        {
            return GetCurrentVsDte();
        }

        /// <summary>
        /// Tries each VisualStudio.DTE.&lt;major&gt;.&lt;minor&gt; class name found in the registry
        /// and, for each, searches the running object table for that version registered under this
        /// process's id; the first exact match wins. For example, keys DTE.15.0 and DTE.16.0 with
        /// process id 4242 lead to searches for "!VisualStudio.DTE.15.0:4242" and then
        /// "!VisualStudio.DTE.16.0:4242".
        /// </summary>
        private static DTE2 GetCurrentVsDte()
        {
            string friendlyVer = String.Empty;
            Debug.Indent();
            Debug.WriteLine("Using Interop.GetCurrentVsDte");

            RegistryKey cr = Registry.ClassesRoot;
            string[] keyNames = cr.GetSubKeyNames();
            Regex vsDteReg = new Regex(@"^VisualStudio\.DTE\.(\d+)\.(\d+)$");

            foreach (string keyName in keyNames)
            {
                Match m = vsDteReg.Match(keyName);
                if (m.Success)
                {
                    friendlyVer = m.Groups[1].Value + "." + m.Groups[2].Value;
                    // Argument 1 is the version and argument 0 the process id, so the id ends the
                    // moniker name.
                    string su = String.Format("!VisualStudio.DTE.{1}:{0}", System.Diagnostics.Process.GetCurrentProcess().Id, friendlyVer);
                    IRunningObjectTable ro;
                    GetRunningObjectTable(0, out ro);
                    IEnumMoniker em;
                    ro.EnumRunning(out em);
                    em.Reset();
                    IntPtr pNumFetched = IntPtr.Zero;
                    IMoniker[] m1 = new IMoniker[1];
                    while (em.Next(1, m1, pNumFetched) == 0)
                    {
                        IBindCtx bc;
                        CreateBindCtx(0, out bc);
                        string s; m1[0].GetDisplayName(bc, null, out s);
                        // An exact comparison, unlike the suffix test in GetCurrentById, so the
                        // version must match too.
                        if (s == su)
                        {
                            object obj;
                            ro.GetObject(m1[0], out obj);
                            return (DTE2)obj;
                        }
                    }
                }
            }
            Debug.Unindent();
            return null;
        }

        /// <summary>
        /// friendlyVer is overwritten on each match, so the result is the version of the last
        /// matching key in registry enumeration order, or an empty string when no key matches.
        /// </summary>
        internal static string GetVsVersion()
        {
            string friendlyVer = String.Empty;
            Debug.Indent();
            Debug.WriteLine("Using Interop.GetVsVersion");

            RegistryKey cr = Registry.ClassesRoot;
            string[] keyNames = cr.GetSubKeyNames();
            Regex vsDteReg = new Regex(@"^VisualStudio\.DTE\.(\d+)\.(\d+)$");

            foreach (string keyName in keyNames)
            {
                Match m = vsDteReg.Match(keyName);
                if (m.Success)
                    friendlyVer = m.Groups[1].Value + "." + m.Groups[2].Value;
            }
            Debug.Unindent();
            return friendlyVer;
        }
        /// <summary>
        /// Reads four bytes starting at index 7 of a new GUID as an unsigned integer, writes it in
        /// decimal, and returns the single character at a random position from 0 to 5.
        /// </summary>
        internal static string GenerateIndex()
        {
            Random random = new Random();
            Guid g = Guid.NewGuid();
            byte[] ba = g.ToByteArray();
            string str = BitConverter.ToUInt32(ba, 7).ToString();
            int index = random.Next(0, 6);
            return str = str.Substring(index, 1);
        }

        /// <summary>
        /// Same digit pick as GenerateIndex but from the caller's buffer, which needs at least 11
        /// bytes so that indexes 7 to 10 exist.
        /// </summary>
        internal static string GenerateIndex1(byte[] buffer)
        {
            Random random = new Random();
            string str = BitConverter.ToUInt32(buffer, 7).ToString();
            int index = random.Next(0, 6);
            return str = str.Substring(index, 1);
        }
        /// <summary>
        /// Ensures Temp and Output exist under the solution folder, then fills targetDir only when
        /// it did not exist yet; an existing target is left unchanged. Files from sourceLibDir are
        /// copied after those from sourceDir with overwrite on, so a name present in both ends up
        /// as the library copy.
        /// </summary>
        internal static void CopyAssemblyFiles(string sourceDir, string sourceLibDir, string targetDir)
        {
            string temp_dir;
            string output_dir;
            // GetBaseProjectPath returns a path without a trailing separator, so one is added and
            // "C:\Sol" becomes "C:\Sol\Temp\".
            temp_dir = string.Format(@"{0}\Temp\", GetBaseProjectPath());
            output_dir = string.Format(@"{0}\Output\", GetBaseProjectPath());
            if (!Directory.Exists(temp_dir))
            {
                Directory.CreateDirectory(temp_dir);
            }
            if (!Directory.Exists(output_dir))
            {
                Directory.CreateDirectory(output_dir);
            }
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);

                Directory.GetFiles(sourceDir).ToList().ForEach(f => File.Copy(f, targetDir + "\\" + Path.GetFileName(f), true));
                Directory.GetFiles(sourceLibDir).ToList().ForEach(f => File.Copy(f, targetDir + "\\" + Path.GetFileName(f), true));
            }

        }
        /// <summary>
        /// Searches path using assemblyName as a file pattern, loads each match, and returns C#
        /// source for the first exported type whose direct base class is named IntMessage: a class
        /// header, one constructor, and one auto-property per declared property. If no type
        /// qualifies, a fixed message is returned instead of code.
        /// </summary>
        internal static string ProcessAssembly(string assemblyName, string path)
        {
            string[] files = Directory.GetFiles(path, assemblyName);
            List<Type> types = new List<Type>();

            foreach (string assemblyPath in files)
            {
                var assembly = Assembly.LoadFrom(assemblyPath);
                foreach (Type type in assembly.GetExportedTypes())
                {
                    // Only the direct base type's simple name is compared, so a type deriving from
                    // IntMessage through another class is not picked.
                    if (type.BaseType != null && type.BaseType.Name == "IntMessage")
                    {
                        var sb = new StringBuilder();
                        sb.Append(String.Format("{0} class {1} : {2}",
                            type.IsPublic ? "public" : "internal",
                            type.Name,
                            type.BaseType.Name));
                        sb.AppendLine();
                        sb.Append("{");
                        sb.AppendLine();
                        sb.Append("\t");
                        sb.Append(String.Format("{0} {1}",
                            type.IsPublic ? "public" : "internal",
                            type.Name));
                        sb.Append("(");
                        // Parameters of all declared constructors are written into one list,
                        // separated by commas.
                        foreach (ConstructorInfo ci in type.GetTypeInfo().DeclaredConstructors)
                        {
                            int count = ci.GetParameters().Count();
                            // A comma is written before a constructor's parameters only if
                            // something already follows the opening parenthesis; constructors ()
                            // and (int id, string name) give "(Int32 id,String name)".
                            if (count > 0 && sb[sb.Length - 1] != '(')
                                sb.Append(",");
                            foreach (ParameterInfo pi in ci.GetParameters())
                            {
                                count--;
                                sb.AppendFormat("{0} {1}", pi.ParameterType.Name, pi.Name);
                                if (count > 0)
                                    sb.Append(",");
                            }
                        }
                        sb.Append("){}");
                        sb.AppendLine();

                        foreach (PropertyInfo prop in type.GetTypeInfo().DeclaredProperties)
                        {
                            sb.AppendLine();
                            sb.Append("\t");
                            // The access keyword comes from the visibility of the property's type,
                            // not from the property's own accessors.
                            sb.AppendFormat("{0} {1} {2}",
                                prop.PropertyType.IsPublic ? "public" : "internal",
                                prop.PropertyType.Name,
                                prop.Name);
                            sb.AppendLine();
                            sb.Append("\t{");
                            sb.AppendLine();
                            sb.Append("\t");
                            // Produces a tab followed by "get; set;", or "get; " when there is no
                            // setter.
                            sb.AppendFormat("\t{0} {1}",
                                prop.GetMethod != null ? "get;" : "",
                                prop.SetMethod != null ? "set;" : "");
                            sb.AppendLine();
                            sb.AppendLine("\t}");

                            // The property type is looked up in the loaded assembly; types from
                            // other assemblies return null and are skipped.
                            var t = assembly.GetType(prop.PropertyType.FullName);
                            if (t == null)
                            {
                                continue;
                            }
                            if (t.BaseType == typeof(Enum))
                            {
                                types.Add(t);
                            }
                        }
                        sb.Append("}");
                        sb.AppendLine();
                        // Returning here means later types and later files are never examined.
                        return sb.ToString();
                    }
                }
                
            }
            return "Should be defined the component";
        }
        internal static Solution GetCurrentSolution()
        {
            DTE2 dte = GetCurrent();
            if (dte == null)
                return null;
            return dte.Solution;
        }
        internal static string GetBaseProjectName()
        {
            DTE2 dte = GetCurrent();
            // DTE collections are 1-based, so Item(1) is the first project in the solution.
            Project project = dte.Solution.Projects.Item(1);

            return project.Name;
        }
        /// <summary>
        /// Unload and reload act on the Solution Explorer selection, so the window is activated and
        /// the node "&lt;solution name&gt;\Application0" selected first; the two commands then
        /// target that project, unloading before reloading.
        /// </summary>
        internal static void ReloadProjects()
        {
            DTE2 dte = GetCurrent();
            string name = Path.GetFileNameWithoutExtension(dte.Solution.FullName);
            dte.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer).Activate();
            dte.ToolWindows.SolutionExplorer.GetItem(name + @"\Application0").Select(vsUISelectionType.vsUISelectionTypeSelect);
            dte.ExecuteCommand("Project.UnloadProject", "");
            dte.ExecuteCommand("Project.ReloadProject", "");
        }

        internal static void SaveAllProjects()
        {
            DTE2 dte = GetCurrent();
            dte.ExecuteCommand("File.SaveAll","");
        }
        /// <summary>
        /// Any failure, including a null dte when no IDE is found, yields null instead of an
        /// exception.
        /// </summary>
        internal static string GetBaseProjectPath()
        {
            try
            {
                DTE2 dte = GetCurrent();
                return Path.GetDirectoryName(dte.Solution.FullName);
            }
            catch (Exception)
            {
                return null;
            }
            
        }
        internal static string GetBaseProjectAssemblyPath()
        {
            // The Assembly folder is created on first use; "C:\Sol" gives "C:\Sol\Assembly\".
            string basePath = String.Format(@"{0}\Assembly\", GetBaseProjectPath());
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);
            return basePath;

        }
        internal static string GetBaseProjectLibPath()
        {
            DTE2 dte = GetCurrent();
            Project project = dte.Solution.Projects.Item(1);
            // Replaces "<project name>.csproj" in the first project's full path with "Lib\", so
            // "C:\Sol\App\App.csproj" becomes "C:\Sol\App\Lib\". The name is used as a regex
            // pattern, so the dot before csproj matches any character.
            return Regex.Replace(project.FullName, string.Format(@"{0}.csproj", project.Name), @"Lib\");

        }
        internal static string GetBaseApplicationDataPath()
        {
            // As with Temp and Output, a separator is placed between the solution folder and
            // "Data\".
            string basePath = String.Format(@"{0}\Data\", GetBaseProjectPath());
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);
            return basePath;

        }

        /// <summary>
        /// Returns IsPelredexTemplate for docPath; any failure is rethrown as a new plain Exception
        /// without the original message or inner exception.
        /// </summary>
        internal static bool Validation1(string docPath)
        {
            try
            {
                var tt = new GeneratedTextTransformation();
                tt.DocumentPath = docPath;
                return tt.IsPelredexTemplate();
            }
            catch
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Runs TransformText on docPath and discards the generated text, so the call only shows
        /// whether the transformation completes; any error is replaced by a plain Exception.
        /// </summary>
        internal static void Validation(string docPath)
        {
            try
            {
                var tt = new GeneratedTextTransformation();
                tt.DocumentPath = docPath;
                tt.TransformText();
            }
            catch
            {
                throw new Exception();
            }
        }
    }

}
