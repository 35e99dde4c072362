/*
 * Marker attributes tag a type as storable, its fields or properties as stored, and its key
 * members. The key attribute also carries a key number and a uniqueness flag.
 */
using System;
using System.Security;

namespace Pelredex.DBService.DBAttributes
{
    /// <summary>
    /// Inherited is false here, so a subclass of a marked type is not marked itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public class DBContractAttribute : System.Attribute 
    {
        public DBContractAttribute() { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class DBMemberAttribute : System.Attribute 
    {
        public DBMemberAttribute() { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class DBKeyAttribute : Attribute, IDBKey
    {
        /// <summary>
        /// Implemented explicitly, so the number and flag are reachable only through an IDBKey
        /// reference; uniqueness defaults to true in the constructor.
        /// </summary>
        int IDBKey.KeyNumber { get; set; }

        bool IDBKey.KeyUniqueness { get; set; }

        public DBKeyAttribute(int keyNumber, bool keyUniqueness = true) { ((IDBKey)this).KeyNumber = keyNumber; ((IDBKey)this).KeyUniqueness = keyUniqueness; }
    }
}
