/*
 * Describes one stored type: its name (key 1, unique), whether it is keyed, its int and string key
 * lists, and backend-specific info chosen by DBType. GetKeyInfos and KeyInfosInit check TKey at
 * runtime, because only int and string lists exist; any other TKey gets null or is ignored.
 */
namespace Pelredex.DBService.TypeInfo
{
	using BinaryDB;
	using DBAttributes;
	using DBAPIObjects;
	using SqlDB;
	using System.Collections.Generic;
	[DBContract]
	internal class TypeInfo
	{
		public TypeInfo()
		{
		}

		internal TypeInfo(string typeName, DBType dbType, bool typeKeyed): this()
		{
			TypeName = typeName;
			TypeKeyed = typeKeyed;
			// A DBType value outside these two cases leaves DBTypeInfo null.
			switch (dbType)
			{
				case DBType.BinaryDB:
					DBTypeInfo = new BinaryDBTypeInfo(TypeName);
					break;
				case DBType.SqlDB:
					DBTypeInfo = new SqlDBTypeInfo(TypeName);
					break;
				default:
					break;
			}

		}

		[DBKey(1, true)]
		[DBMember]
        public string TypeName { get; set; }
		[DBMember]
        public bool TypeKeyed { get; set; }
		[DBMember]
        public IEnumerable<KeyInfo<int>> IntKeys { get; set; }
		[DBMember]
        public IEnumerable<KeyInfo<string>> StringKeys { get; set; }
        internal IEnumerable<KeyInfo<TKey>> GetKeyInfos<TKey>()
        {
            // The cast holds because TKey is int here; an unset IntKeys comes back as null.
            if (typeof(TKey).Equals(typeof(int)))
                return (IEnumerable<KeyInfo<TKey>>)IntKeys;
            if (typeof(TKey).Equals(typeof(string)))
                return (IEnumerable<KeyInfo<TKey>>)StringKeys;
            return null;
        }

        internal void KeyInfosInit<TKey>(IEnumerable<KeyInfo<TKey>> kInfos)
        {
			if (typeof(TKey).Equals(typeof(int)))
			{
				// Only a list that is still null gets filled, so a later call for the same key
				// type keeps the first list.
				if (IntKeys == null)
					IntKeys = (IEnumerable<KeyInfo<int>>)kInfos;
			}
			else if (typeof(TKey).Equals(typeof(string)))
			{
				if (StringKeys == null)
                    StringKeys = (IEnumerable<KeyInfo<string>>)kInfos;
			}
		}

        /// <summary>
        /// Within this class, only the three-argument constructor assigns it.
        /// </summary>
        [DBMember]
        public DBTypeInfo DBTypeInfo { get; private set; }// DB type specific info
	}
}
