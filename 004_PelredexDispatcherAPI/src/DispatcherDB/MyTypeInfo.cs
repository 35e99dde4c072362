/*
 * Stores a type's name, template type name and assembly name as a record keyed by type name.
 */
using Pelredex.DBService.DBAttributes;

namespace Pelredex.DispatcherAPI.DispatcherDB
{
    [DBContract]
    class MyTypeInfo
    {
        /// <summary>
        /// typeNameKey equals 1, the key number on TypeName's DBKey attribute.
        /// </summary>
        internal enum KeyNumbers { typeNameKey = 1 }

        [DBKey(1, true), DBMember]
        public string TypeName { get; set; }
        [DBMember]
        public string TemplateTypeName { get; set; }
        [DBMember]
        public string AssemblyName { get; set; }
    }
}
