/*
 * Supplies the drop-down values for property-grid properties. For a ServiceShape or
 * ApplicationShape selection it lists the names of all Service or Application elements in the
 * model store. Otherwise it lists library names obtained by running an external helper on each
 * file in the library folder, and refills LibEnumeration.UniqLibName along the way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo.Helper
{
    public class ListTypeConverter : TypeConverter
    {
        #region Overrides of TypeConverter

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive means the grid accepts only values from the list, not free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // With no model element in the selection, the store is null and the library list is
            // used.
            Store store = GetStore(context.Instance);
            List<string> names = new List<string>();
            if (store != null)
            {
                if (context.Instance as ServiceShape != null)
                {
                    names.AddRange(store.ElementDirectory.FindElements<Service>().Select(e => e.Name));
                    return new StandardValuesCollection(names);
                }
                if (context.Instance as ApplicationShape != null)
                {
                    names.AddRange(store.ElementDirectory.FindElements<Application>().Select(e => e.Name));
                    return new StandardValuesCollection(names);
                }
            }

            string path = GetInfo.GetBaseProjectAssemblyPath();
            var diDir = new DirectoryInfo(path);
            var fils = diDir.GetFiles();
            names =
                fils.Select(fileInfo => fileInfo.ToString()).Where(
                    fileInfo => !string.IsNullOrWhiteSpace(GetLibName(diDir + fileInfo))).ToList();
            // The map is cleared before refilling, so repeated calls do not hit duplicate keys on
            // Add.
            LibEnumeration.UniqLibName.Clear();

            foreach (var infoR in names)
            {
                LibEnumeration.UniqLibName.Add(infoR, GetLibName(diDir + infoR));
            }

            // The helper runs a third time per file here, because the names are not reused from
            // the map.
            var list = names.Select(value => GetLibName(diDir + value)).ToList();
            return new StandardValuesCollection(list);
        }

        #endregion

        /// <summary>
        /// Tries Type.GetType first, then each assembly loaded in the current AppDomain, and
        /// returns null when none knows the name.
        /// </summary>
        public static Type GetType(string typeName)
        {
            var type = Type.GetType(typeName);
            if (type != null) return type;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = a.GetType(typeName);
                if (type != null)
                    return type;
            }
            return null;
        }

        /// <summary>
        /// Runs PelredexExeHelper.exe with the quoted assembly path and the argument "GetLibName",
        /// then returns everything the helper writes to standard output.
        /// </summary>
        public static string GetLibName(string assemblyFile)
        {
            try
            {
                var path = Environment.GetEnvironmentVariable("PROGRAMFILES");
                var processName = new Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        FileName = string.Format("\"{0}\\PelredexMobile\\PelredexExeHelper.exe\"", path),
                        Arguments = string.Format("\"{0}\" {1}", assemblyFile, "GetLibName")
                    }
                };
                processName.Start();
                // Output is read to the end before WaitForExit. Waiting first could block forever
                // if the helper filled the redirected pipe.
                var componentTypes = processName.StandardOutput.ReadToEnd();
                processName.WaitForExit();
                return componentTypes;
            }
            catch (Exception ex)
            {
                // A start failure returns null, so callers do not treat it as a library name.
                Debug.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A multi-selection yields its first item, any other selection is used as is; the result
        /// is null unless that item is a ModelElement.
        /// </summary>
        private static Store GetStore(object gridSelection)
        {
            ModelElement modelElement = null;

            object[] selectedItems = gridSelection as object[];
            if (selectedItems != null && selectedItems.Length > 0)
            {
                modelElement = selectedItems[0] as ModelElement;
            }
            else
            {
                modelElement = gridSelection as ModelElement;
            }

            return modelElement == null ? null : modelElement.Store;
        }
    }
}
