/*
 * Storage envelopes that pair a user object with its keys. The simple form holds one integer key,
 * while the keyed form holds separate lists of integer and string key descriptors, which
 * GetKeyInfos selects by key type.
 */
using System;

using System.Collections;
using System.Collections.Generic;


using Pelredex.DBService.DBAttributes;
using Pelredex.DBService.DBAPIObjects;


namespace Pelredex.DBService.DBController.DBObject
{
    [DBContractAttribute]
    class DBObject<ObjectType> where ObjectType : class, new()
    {
        public DBObject()
        { }

        [DBMemberAttribute]
        public ObjectType Object
        {
            get;
            set;
        }
    }

    [DBContractAttribute]
    class KeyedDBObject<ObjectType> : DBObject<ObjectType>
         where ObjectType : class, new()
    {
        /// <summary>
        /// The parameterless constructors leave every member unset; only the internal constructors
        /// fill the object and its keys.
        /// </summary>
        public KeyedDBObject()
            : base()
        { }

        [DBMemberAttribute]
        public IEnumerable<KeyInfo<Int32>> IntKeys
        {
            get;
            set;
        }

        [DBMemberAttribute]
        public IEnumerable<KeyInfo<String>> StringKeys
        {
            get;
            set;
        }

        internal IEnumerable<KeyInfo<TKey>> GetKeyInfos<TKey>()
        {
            // Picks the stored list by TKey: Int32 returns IntKeys, String returns StringKeys, and
            // any other key type returns null. The cast only reinterprets the list already held,
            // so a null list stays null.
            if (typeof(TKey).Equals(typeof(Int32)))
            {
                return (IEnumerable<KeyInfo<TKey>>)IntKeys;
            }
            else if (typeof(TKey).Equals(typeof(String)))
            {
                return (IEnumerable<KeyInfo<TKey>>)StringKeys;
            }
            else
            {
                return null;
            }
        }

        internal KeyedDBObject(ObjectType obj,IEnumerable<KeyInfo<int>> intKeys, IEnumerable<KeyInfo<string>> stringKeys)
        {
            Object = obj;
            IntKeys = intKeys;
            StringKeys = stringKeys;
        }
    }

    [DBContractAttribute]
    class SimpleDBObject<ObjectType> : DBObject<ObjectType>
        where ObjectType : class, new()
    {
        public SimpleDBObject()
            : base()
        { }

        [DBMemberAttribute]
        public Int32 Key
        {
            get;
            // The private setter means the key can be assigned only inside this class, here by the
            // internal constructor.
            private set;
        }

        internal SimpleDBObject(ObjectType obj, Int32 key)
        {
            Key = key;
            Object = obj;
        }
    }
}
