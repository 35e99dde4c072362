/*
 * Holds a shared static map from library file names to the names reported by the helper process.
 * ListTypeConverter clears and refills it. ListItem pairs a text with a value.
 */
using System.Collections.Generic;

namespace Pelredex.TorlaVo.Helper
{
    public static class LibEnumeration
    {
        public static readonly Dictionary<string, string> UniqLibName = new Dictionary<string, string>();

        /// <summary>
        /// For combo list property
        /// </summary>
        private class ListItem
        {
            private string Name { get; set; }
            private string Value { get; set; }

            public ListItem(string text, string value)
            {
                Name = text;
                Value = value;
            }
        }
    }
}
