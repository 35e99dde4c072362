/*
 * Resolves component library names through the external helper and keeps a static cache from
 * library name to assembly string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace Pelredex.TorlaVo.Helper
{
    public static class LibInfo
    {
        public static Dictionary<string, string> DictNameLib = new Dictionary<string, string>();

        /// <summary>
        /// Builds alternating name|file pairs for DispatcherService.dll and DBService.dll when the
        /// helper returns a name, such as "A|DBService.dll|B|DispatcherService.dll". The helper
        /// runs twice for each file.
        /// </summary>
        public static string GetFilter()
        {
            string path = GetInfo.GetBaseProjectAssemblyPath();
            DirectoryInfo diDir = new DirectoryInfo(path);
            var fils = diDir.GetFiles().Where(f => f.Name == "DispatcherService.dll" || f.Name == "DBService.dll");
            var list =
                fils.Select(fileInfo => fileInfo.ToString()).Where(fileInfo => ListTypeConverter.GetLibName(diDir.FullName + fileInfo) != null).ToList();

            StringBuilder sb = new StringBuilder();
            var count = list.Count;
            foreach (var infoR in list)
            {
                count--;
                sb.AppendFormat("{0}|{1}", ListTypeConverter.GetLibName(diDir.FullName+infoR), infoR);
                if (count > 0) sb.Append("|");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Names containing PelredexLibComponent are returned unchanged. Otherwise a cached entry
        /// whose value contains the argument returns its key. On a miss the helper is asked, and
        /// its non-null result is cached. If Add throws, for example on a duplicate key, the result
        /// is an empty string.
        /// </summary>
        public static string GetComponentName(string assembly)
        {
            if (assembly.Contains("PelredexLibComponent")) return assembly;

            var path = DictNameLib.FirstOrDefault(item => item.Value.Contains(assembly)).Key;
            if (!string.IsNullOrEmpty(path)) return path;

            var componentName = ListTypeConverter.GetLibName(assembly);
            try
            {
                if (componentName != null) DictNameLib.Add(componentName, assembly);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return componentName;
        }
    }
}
