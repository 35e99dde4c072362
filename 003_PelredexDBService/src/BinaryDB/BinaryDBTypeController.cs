using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Pelredex.DBService.DBAPIObjects;
using Pelredex.DBService.DBController.DBObject;
using Pelredex.DBService.ProtobufSerializer;
using Pelredex.Subcore;

namespace Pelredex.DBService.BinaryDB
{
    /// <summary>
    /// The binary store of one type: all objects of T stand in one file, the protobuf list of their
    /// records, at the type's DBPath in the sandbox's data directory. A type without key members
    /// is stored as SimpleDBObject records under an integer key given at save time (the largest
    /// key plus one, starting at 0); a keyed type as KeyedDBObject records that carry the values
    /// of its key members, found by key number and value. Each call reads the file, and a call
    /// that changes the records writes it back whole.
    /// </summary>
    class BinaryDBTypeController<T, AppType> where T : class, new()
    {
        /// <summary>
        /// One lock per stored type and app type, held from the read of the file to its write.
        /// </summary>
        private static readonly object sync = new object();

        private TypeInfo.TypeInfo typeInfo;
        private ProtobufSerializer<T, AppType> serializer;

        private BinaryDBTypeController(TypeInfo.TypeInfo typeInfo, ProtobufSerializer<T, AppType> serializer)
        {
            this.typeInfo = typeInfo;
            this.serializer = serializer;
        }

        /// <summary>
        /// Null when T or its record type cannot be put in the protobuf model. A keyed type info
        /// gets the names, numbers and uniqueness of T's keys.
        /// </summary>
        internal static BinaryDBTypeController<T, AppType> GetBinaryDBTypeController(TypeInfo.TypeInfo typeInfo, Type dbContractAttributeType, Type dbMemberAttributeType, Type dbKeyAttributeType)
        {
            ProtobufSerializer<T, AppType> serializer = ProtobufSerializer<T, AppType>.GetProtobufSerializer(dbContractAttributeType, dbMemberAttributeType, dbKeyAttributeType);
            if (serializer == null || typeInfo == null || typeInfo.DBTypeInfo == null)
                return null;

            if (typeInfo.TypeKeyed)
            {
                if (!serializer.AddType<KeyedDBObject<T>>())
                    return null;
                typeInfo.KeyInfosInit(ProtobufSerializer<T, AppType>.GetKeysInfos<int>());
                typeInfo.KeyInfosInit(ProtobufSerializer<T, AppType>.GetKeysInfos<string>());
            }
            else if (!serializer.AddType<SimpleDBObject<T>>())
                return null;

            return new BinaryDBTypeController<T, AppType>(typeInfo, serializer);
        }

        internal static bool IsKeyedType(Type dbKeyAttributeType)
        {
            return ProtobufSerializer<T, AppType>.IsKeyedType(dbKeyAttributeType);
        }

        internal TypeInfo.TypeInfo GetTypeInfo()
        {
            return typeInfo;
        }

        #region Integer keys

        internal int SaveObject(T obj)
        {
            IEnumerable<Relation<T, int>> res = SaveObjects(new[] { obj });
            return res != null ? res.First().KeyValue : -1;
        }

        internal IEnumerable<Relation<T, int>> SaveObjects(IEnumerable<T> objs)
        {
            return Simple(null, records =>
            {
                var res = new List<Relation<T, int>>();
                int key = NextKey(records);
                foreach (T obj in objs)
                {
                    records.Add(new SimpleDBObject<T>(obj, key));
                    res.Add(new Relation<T, int>(obj, key++));
                }
                Store(records);
                return res;
            });
        }

        internal T GetObject(int key)
        {
            return Simple(null, records => records.Where(r => r.Key == key).Select(r => r.Object).FirstOrDefault());
        }

        internal IEnumerable<Relation<T, int>> GetObjects(IEnumerable<int> keys)
        {
            return Simple(null, records => records.Where(r => keys.Contains(r.Key)).Select(r => new Relation<T, int>(r.Object, r.Key)).ToList());
        }

        internal IEnumerable<Relation<T, int>> GetAllObjects()
        {
            return Simple(null, records => records.Select(r => new Relation<T, int>(r.Object, r.Key)).ToList());
        }

        internal bool RemoveObject(int key)
        {
            return RemoveObjects(new[] { key });
        }

        /// <summary>
        /// False when a key has no object; the objects of the other keys are removed.
        /// </summary>
        internal bool RemoveObjects(IEnumerable<int> keys)
        {
            return Simple(false, records =>
            {
                bool all = keys.All(k => records.Any(r => r.Key == k));
                records.RemoveAll(r => keys.Contains(r.Key));
                Store(records);
                return all;
            });
        }

        internal bool RemoveAllObjects()
        {
            return Simple(false, records => Store(new List<SimpleDBObject<T>>()));
        }

        internal bool UpdateObject(Relation<T, int> rel)
        {
            return UpdateObjects(new[] { rel });
        }

        /// <summary>
        /// Nothing is changed when one of the keys has no object.
        /// </summary>
        internal bool UpdateObjects(IEnumerable<Relation<T, int>> relations)
        {
            return Simple(false, records =>
            {
                foreach (Relation<T, int> rel in relations)
                {
                    int index = records.FindIndex(r => r.Key == rel.KeyValue);
                    if (index < 0)
                        return false;
                    records[index] = new SimpleDBObject<T>(rel.Object, rel.KeyValue);
                }
                return Store(records);
            });
        }

        /// <summary>
        /// An object equal to a stored one (the same serialized bytes) keeps its key; the others
        /// are added. Gives each object with its key.
        /// </summary>
        internal IEnumerable<Relation<T, int>> UpdateAllObjects(IEnumerable<T> objs)
        {
            return Simple(null, records =>
            {
                var res = new List<Relation<T, int>>();
                int key = NextKey(records);
                foreach (T obj in objs)
                {
                    SimpleDBObject<T> found = records.FirstOrDefault(r => Bytes(r.Object).SequenceEqual(Bytes(obj)));
                    if (found == null)
                    {
                        found = new SimpleDBObject<T>(obj, key++);
                        records.Add(found);
                    }
                    res.Add(new Relation<T, int>(obj, found.Key));
                }
                Store(records);
                return res;
            });
        }

        #endregion

        #region Key values

        /// <summary>
        /// False, and nothing saved, when an object's unique key value is stored already.
        /// </summary>
        internal bool ESaveObject(T obj)
        {
            return ESaveObjects(new[] { obj });
        }

        internal bool ESaveObjects(IEnumerable<T> objs)
        {
            return Keyed(false, records => objs.All(obj => Put(records, -1, obj)) && Store(records));
        }

        internal T EGetObject<TKey>(TKey keyValue, int keyNumber)
        {
            return Keyed(null, records => records.Where(r => HasKey(r, keyValue, keyNumber)).Select(r => r.Object).FirstOrDefault());
        }

        internal IEnumerable<T> EGetObjects<TKey>(TKey keyValue, int keyNumber)
        {
            return Keyed(null, records => records.Where(r => HasKey(r, keyValue, keyNumber)).Select(r => r.Object).ToList());
        }

        internal T EGetObject<TKey1, TKey2>(TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            return Keyed(null, records => records.Where(r => HasKey(r, keyValue1, keyNumber1) && HasKey(r, keyValue2, keyNumber2)).Select(r => r.Object).FirstOrDefault());
        }

        internal IEnumerable<Relation<T, TKey>> EGetObjects<TKey>(IEnumerable<TKey> keyValues, int keyNumber)
        {
            return Keyed(null, records => keyValues.SelectMany(v => records.Where(r => HasKey(r, v, keyNumber)).Select(r => new Relation<T, TKey>(r.Object, v))).ToList());
        }

        internal IEnumerable<Relation<T, TKey>> EGetAllObjects<TKey>(int keyNumber)
        {
            return Keyed(null, records => records.SelectMany(r => KeysOf<TKey>(r, keyNumber).Select(k => new Relation<T, TKey>(r.Object, k.KeyValue))).ToList());
        }

        /// <summary>
        /// Removes the first object with the key value; false when there is none.
        /// </summary>
        internal bool ERemoveObject<TKey>(TKey keyValue, int keyNumber)
        {
            return Keyed(false, records => RemoveFirst(records, r => HasKey(r, keyValue, keyNumber)));
        }

        /// <summary>
        /// Removes every object with the key value; false when there is none.
        /// </summary>
        internal bool ERemoveObjects<TKey>(TKey keyValue, int keyNumber)
        {
            return Keyed(false, records => records.RemoveAll(r => HasKey(r, keyValue, keyNumber)) > 0 && Store(records));
        }

        internal bool ERemoveObject<TKey1, TKey2>(TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            return Keyed(false, records => RemoveFirst(records, r => HasKey(r, keyValue1, keyNumber1) && HasKey(r, keyValue2, keyNumber2)));
        }

        /// <summary>
        /// False when a key value has no object; the objects of the other values are removed.
        /// </summary>
        internal bool ERemoveObjects<TKey>(IEnumerable<TKey> keyValues, int keyNumber)
        {
            return Keyed(false, records =>
            {
                bool all = keyValues.All(v => records.Any(r => HasKey(r, v, keyNumber)));
                records.RemoveAll(r => keyValues.Any(v => HasKey(r, v, keyNumber)));
                Store(records);
                return all;
            });
        }

        internal bool ERemoveAllObjects()
        {
            return Keyed(false, records => Store(new List<KeyedDBObject<T>>()));
        }

        /// <summary>
        /// Replaces the first object with the key value by rel.Object; false when there is none or
        /// the new object's unique key values belong to another object.
        /// </summary>
        internal bool EUpdateObject<TKey>(Relation<T, TKey> rel, int keyNumber)
        {
            return EUpdateObjects(new[] { rel }, keyNumber);
        }

        internal bool EUpdateObject<TKey1, TKey2>(T obj, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            return Keyed(false, records =>
            {
                int index = records.FindIndex(r => HasKey(r, keyValue1, keyNumber1) && HasKey(r, keyValue2, keyNumber2));
                return index >= 0 && Put(records, index, obj) && Store(records);
            });
        }

        /// <summary>
        /// Nothing is changed when one of the relations cannot be updated.
        /// </summary>
        internal bool EUpdateObjects<TKey>(IEnumerable<Relation<T, TKey>> relations, int keyNumber)
        {
            return Keyed(false, records => relations.All(rel =>
            {
                int index = records.FindIndex(r => HasKey(r, rel.KeyValue, keyNumber));
                return index >= 0 && Put(records, index, rel.Object);
            }) && Store(records));
        }

        /// <summary>
        /// An object replaces the stored one that has one of its unique TKey key values, or is
        /// added; false, and nothing changed, when the unique key values then clash.
        /// </summary>
        internal bool EUpdateAllObjects<TKey>(IEnumerable<T> objs)
        {
            return Keyed(false, records => objs.All(obj =>
            {
                IEnumerable<KeyInfo<TKey>> keys = KeysOf<TKey>(ToRecord(obj), null).Where(k => k.KeyUniqueness);
                return Put(records, records.FindIndex(r => keys.Any(k => HasKey(r, k.KeyValue, k.KeyNumber))), obj);
            }) && Store(records));
        }

        internal IEnumerable<TKey> EGetKeys<TKey>(int keyNumber)
        {
            return Keyed(null, records => records.SelectMany(r => KeysOf<TKey>(r, keyNumber)).Select(k => k.KeyValue).Distinct().ToList());
        }

        /// <summary>
        /// The largest integer value of the key, -1 when there is none.
        /// </summary>
        internal int EGetMaxKey<TKey>(int keyNumber)
        {
            IEnumerable<TKey> keys = EGetKeys<TKey>(keyNumber);
            return keys != null ? keys.OfType<int>().DefaultIfEmpty(-1).Max() : -1;
        }

        internal bool EKeyExists<TKey>(TKey keyValue, int keyNumber)
        {
            return Keyed(false, records => records.Any(r => HasKey(r, keyValue, keyNumber)));
        }

        internal bool EKeyPairExists<TKey1, TKey2>(TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            return Keyed(false, records => records.Any(r => HasKey(r, keyValue1, keyNumber1) && HasKey(r, keyValue2, keyNumber2)));
        }

        #endregion

        #region Records and file

        /// <summary>
        /// Runs job on the records of a type without keys; gives failure for a keyed type.
        /// </summary>
        private R Simple<R>(R failure, Func<List<SimpleDBObject<T>>, R> job)
        {
            if (typeInfo.TypeKeyed)
                return failure;
            lock (sync)
                return job(Load<SimpleDBObject<T>>());
        }

        /// <summary>
        /// Runs job on the records of a keyed type; gives failure for a type without keys.
        /// </summary>
        private R Keyed<R>(R failure, Func<List<KeyedDBObject<T>>, R> job)
        {
            if (!typeInfo.TypeKeyed)
                return failure;
            lock (sync)
                return job(Load<KeyedDBObject<T>>());
        }

        private static int NextKey(List<SimpleDBObject<T>> records)
        {
            return records.Count > 0 ? records.Max(r => r.Key) + 1 : 0;
        }

        private bool RemoveFirst(List<KeyedDBObject<T>> records, Predicate<KeyedDBObject<T>> match)
        {
            int index = records.FindIndex(match);
            if (index < 0)
                return false;
            records.RemoveAt(index);
            return Store(records);
        }

        /// <summary>
        /// Puts obj at index, or adds it when index is -1; false when one of its unique key values
        /// belongs to another record.
        /// </summary>
        private bool Put(List<KeyedDBObject<T>> records, int index, T obj)
        {
            KeyedDBObject<T> record = ToRecord(obj);
            if (index < 0)
                records.Add(record);
            else
                records[index] = record;

            return !records.Any(other => other != record && (Clash<int>(record, other) || Clash<string>(record, other)));
        }

        private static bool Clash<TKey>(KeyedDBObject<T> record, KeyedDBObject<T> other)
        {
            return KeysOf<TKey>(record, null).Any(k => k.KeyUniqueness && HasKey(other, k.KeyValue, k.KeyNumber));
        }

        private static bool HasKey<TKey>(KeyedDBObject<T> record, TKey keyValue, int keyNumber)
        {
            return KeysOf<TKey>(record, keyNumber).Any(k => EqualityComparer<TKey>.Default.Equals(k.KeyValue, keyValue));
        }

        /// <summary>
        /// The record's key values of type TKey, of one key number or (null) of all.
        /// </summary>
        private static IEnumerable<KeyInfo<TKey>> KeysOf<TKey>(KeyedDBObject<T> record, int? keyNumber)
        {
            return (record.GetKeyInfos<TKey>() ?? Enumerable.Empty<KeyInfo<TKey>>()).Where(k => keyNumber == null || k.KeyNumber == keyNumber);
        }

        /// <summary>
        /// The record of obj with the values of the key members the type info names.
        /// </summary>
        private KeyedDBObject<T> ToRecord(T obj)
        {
            return new KeyedDBObject<T>(obj, KeyValues<int>(obj), KeyValues<string>(obj));
        }

        private List<KeyInfo<TKey>> KeyValues<TKey>(T obj)
        {
            var res = new List<KeyInfo<TKey>>();
            foreach (KeyInfo<TKey> info in typeInfo.GetKeyInfos<TKey>() ?? Enumerable.Empty<KeyInfo<TKey>>())
            {
                MemberInfo member = typeof(T).GetMember(info.KeyName)[0];
                object value = member is PropertyInfo ? ((PropertyInfo)member).GetValue(obj) : ((FieldInfo)member).GetValue(obj);
                res.Add(new KeyInfo<TKey>((TKey)value, info.KeyNumber, info.KeyUniqueness) { KeyName = info.KeyName });
            }
            return res;
        }

        private byte[] Bytes(T obj)
        {
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        private string FilePath
        {
            get { return PelredexEnvironment.BaseDirectory + typeInfo.DBTypeInfo.DBPath; }
        }

        private List<R> Load<R>() where R : class, new()
        {
            if (!File.Exists(FilePath))
                return new List<R>();

            using (FileStream stream = File.OpenRead(FilePath))
                return serializer.Deserialize<List<R>>(stream) ?? new List<R>();
        }

        private bool Store<R>(List<R> records) where R : class, new()
        {
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, records);
                File.WriteAllBytes(FilePath, stream.ToArray());
            }
            return true;
        }

        #endregion
    }
}
