/*
 * Abstract per-backend storage descriptor: subclasses decide how an assigned DBPath is derived and
 * what UpdateDBTypeInfo accepts, and the public dbPath field holds the result.
 */
using System;
using System.Xml.Serialization;

using ProtoBuf;

using Pelredex.DBService.DBAttributes;

namespace Pelredex.DBService.TypeInfo
{
    [DBContractAttribute]
    internal abstract class DBTypeInfo
    {
        [DBMemberAttribute]
        public string dbPath;

        internal abstract String DBPath { get; set; }

        internal abstract void UpdateDBTypeInfo(Object info);
    }
}
