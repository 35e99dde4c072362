using Pelredex.DBService.DBAPIObjects;
using Pelredex.DBService.DBAttributes;
using Pelredex.DBService.TypeInfo;

using System.Reflection;
using System.Collections.Generic;
using Pelredex.DBService.DBController;
using System.Collections;

namespace Pelredex.DBService.BinaryDB
{
    /// <summary>
    /// BinaryDB controller used for the static instance of the DBAPI, if binarydb is chosen.
    /// </summary>
    class BinaryDBController<AppType> : DBController<AppType> where AppType : class
    {
        /// <summary>
        /// Maps a type name string to its BinaryDBTypeController&lt;T, AppType&gt;, with one entry
        /// per stored type. The entries are untyped, so every read casts back to the controller
        /// type, and the table object itself is used as the lock for all changes.
        /// </summary>
        private Hashtable TypeControllers;

        /// <summary>
        /// Class constructor
        /// </summary>
        internal BinaryDBController()
        {
            // Starts empty; controllers are added lazily by GetTypeInfoByName or AddTypeController
            // the first time a type is used.
            TypeControllers = new Hashtable();
        }

        /// <summary>
        /// The binary store keeps one type info per type controller, so fetching it also registers
        /// the type if it was not seen before.
        /// </summary>
        internal override TypeInfo.TypeInfo GetTypeInfo<T>(string typeName, string dbPath)
        {
            return GetTypeInfoByName<T>(typeName, dbPath);
        }

        /// <summary>
        /// A Hashtable indexer returns null for a missing key instead of throwing, so a null result
        /// means the name was never registered.
        /// </summary>
        internal override bool TypeInfoExists(string typeName)
        {
            lock (TypeControllers)
            {
                if (TypeControllers[typeName] != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Replaces the entry only when the name is already registered and returns false otherwise,
        /// so this never adds a new type.
        /// </summary>
        internal override bool UpdateTypeInfo<T>(string typeName, TypeInfo.TypeInfo typeInfo)
        {
            lock (TypeControllers)
            {
                bool success = false;
                var typeController = TypeControllers[typeName];

                if (typeController != null)
                {
                    // The entry is replaced by a controller built from the new TypeInfo, so later
                    // casts to BinaryDBTypeController<T, AppType> still succeed.
                    BinaryDBTypeController<T, AppType> newTypeController = BinaryDBTypeController<T, AppType>.GetBinaryDBTypeController(typeInfo, DbContractAttributeType, DbMemberAttributeType, DbKeyAttributeType);
                    if (newTypeController != null)
                    {
                        TypeControllers[typeName] = newTypeController;
                        success = true;
                    }
                }

                return success;
            }
            
        }

        /// <summary>
        /// A non-null typeInfo first registers a controller for that type. The lookup below still
        /// uses typeName, so typeName must match typeInfo.TypeName, or the table returns null and
        /// the cast call throws NullReferenceException.
        /// </summary>
        internal override int SaveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, T obj)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            // A return value of -1 means no key was assigned. With the current AddTypeController
            // this branch is never reached, because that method always returns true.
            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).SaveObject(obj);
            else
                return -1;
        }

        /// <summary>
        /// Follows the same registration-then-dispatch pattern as SaveObject; null here stands for
        /// "not handled", which is different from an empty result.
        /// </summary>
        internal override IEnumerable<Relation<T, int>> SaveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).SaveObjects(objs);
            else
                return null;
        }

        /// <summary>
        /// A null result can mean either that no object has that key or that the type could not be
        /// used; callers cannot tell these two cases apart.
        /// </summary>
        internal override T GetObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, int key)
        {   
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).GetObject(key);
            else
                return null;
        }

        /// <summary>
        /// Every per-key and key-value method below follows the same steps: register the type if
        /// typeInfo is given, then cast the table entry for typeName and forward the call.
        /// </summary>
        internal override IEnumerable<Relation<T, int>> GetObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<int> keys)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).GetObjects(keys);
            else
                return null;
        }

        internal override IEnumerable<Relation<T, int>> GetAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).GetAllObjects();
            else
                return null;
        }

        internal override bool RemoveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, int key)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            // The && operator short-circuits, so when useTypeInfo is false the controller is never
            // looked up and the result is false.
            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).RemoveObject(key);
        }

        internal override bool RemoveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<int> keys)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).RemoveObjects(keys);
        }

        internal override bool RemoveAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).RemoveAllObjects();
        }

        internal override bool UpdateObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, Relation<T, int> rel)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).UpdateObject(rel);
        }

        internal override bool UpdateObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<Relation<T, int>> relations)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).UpdateObjects(relations);
        }

        internal override IEnumerable<Relation<T, int>> UpdateAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).UpdateAllObjects(objs);
            else
                return null;
        }

        /// <summary>
        /// Methods starting with E address objects by the object's own key members, identified by
        /// keyNumber, instead of by the integer key.
        /// </summary>
        internal override bool ESaveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, T obj)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).ESaveObject(obj);
        }

        internal override bool ESaveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).ESaveObjects(objs);
        }

        internal override T EGetObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber)
        {   
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EGetObject<TKey>(keyValue, keyNumber);
            else
                return null;
        }

        internal override IEnumerable<T> EGetObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EGetObjects<TKey>(keyValue, keyNumber);
            else
                return null;
        }

        internal override T EGetObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EGetObject<TKey1, TKey2>(keyValue1, keyValue2, keyNumber1, keyNumber2);
            else
                return null;
        }

        internal override IEnumerable<Relation<T, TKey>> EGetObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<TKey> keyValues, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EGetObjects<TKey>(keyValues, keyNumber);
            else
                return null;
        }

        internal override IEnumerable<Relation<T, TKey>> EGetAllObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EGetAllObjects<TKey>(keyNumber);
            else
                return null;
        }

        internal override bool ERemoveObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).ERemoveObject<TKey>(keyValue, keyNumber);
        }

        internal override bool ERemoveObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).ERemoveObjects<TKey>(keyValue, keyNumber);
        }

        internal override bool ERemoveObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).ERemoveObject<TKey1, TKey2>(keyValue1, keyValue2, keyNumber1, keyNumber2);
        }

        internal override bool ERemoveObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<TKey> keyValues, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).ERemoveObjects<TKey>(keyValues, keyNumber);
        }

        internal override bool ERemoveAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).ERemoveAllObjects();
        }

        internal override bool EUpdateObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, Relation<T, TKey> rel, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EUpdateObject<TKey>(rel, keyNumber);
        }

        internal override bool EUpdateObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, T obj, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EUpdateObject<TKey1, TKey2>(obj, keyValue1, keyValue2, keyNumber1, keyNumber2);
        }

        internal override bool EUpdateObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<Relation<T, TKey>> relations, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EUpdateObjects<TKey>(relations, keyNumber);
        }

        internal override bool EUpdateAllObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EUpdateAllObjects<TKey>(objs);
        }

        internal override IEnumerable<TKey> EGetKeys<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EGetKeys<TKey>(keyNumber);
            else
                return null;
        }

        /// <summary>
        /// A result of -1 is used as the "not handled" value, so it cannot be told apart from a max
        /// key of -1 returned by the controller.
        /// </summary>
        internal override int EGetMaxKey<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            if (useTypeInfo)
                return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EGetMaxKey<TKey>(keyNumber);
            else
                return -1;
        }

        internal override bool EKeyExists<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EKeyExists<TKey>(keyValue, keyNumber);
        }

        internal override bool EKeyPairExists<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2)
        {
            bool useTypeInfo = true;

            //typeinfo == null means use the static (already existing) typeinfo in the typecontroller, else create and add a new typecontroller
            if (typeInfo != null)
                useTypeInfo = AddTypeController<T>(typeInfo);

            return useTypeInfo && ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).EKeyPairExists<TKey1, TKey2>(keyValue1, keyValue2, keyNumber1, keyNumber2);
        }

        /// <summary>
        /// Registers a controller under typeInfo.TypeName the first time only; if a controller is
        /// already registered, the new typeInfo is discarded and the existing controller stays in
        /// use.
        /// </summary>
        private bool AddTypeController<T>(TypeInfo.TypeInfo typeInfo) where T : class, new()
        {
            lock (TypeControllers)
            {
                // The controller is built before the existence check, so it is created again on
                // every call even when an entry already exists.
                BinaryDBTypeController<T, AppType> typeController =  BinaryDBTypeController<T, AppType>.GetBinaryDBTypeController(typeInfo, DbContractAttributeType, DbMemberAttributeType, DbKeyAttributeType);

                // When GetBinaryDBTypeController returns null, nothing is added, yet true is still
                // returned; the caller's later lookup then finds null and its cast call throws
                // NullReferenceException.
                if(typeController != null && !TypeControllers.ContainsKey(typeInfo.TypeName))
                    TypeControllers.Add(typeInfo.TypeName, typeController);

                // Always true, so every "useTypeInfo false" branch in the callers cannot currently
                // be reached.
                return true;
            }
        }

        /// <summary>
        /// Looks up the type info by name, creating and registering a default binary type info and
        /// controller when the name is not yet known. The whole check-and-add runs under the table
        /// lock, so two threads cannot add the same name twice.
        /// </summary>
        private TypeInfo.TypeInfo GetTypeInfoByName<T>(string typeName, string dbPath) where T : class, new()
        {   //If the name does not exist in the hashset, add it.
            lock (TypeControllers)
            {
                if (TypeControllers[typeName] == null)
                {

                    // Whether the type is keyed is read from T's key attributes, so T must be the
                    // type that typeName refers to.
                    TypeInfo.TypeInfo typeInfo = new TypeInfo.TypeInfo(typeName, DBType.BinaryDB, IsKeyedType<T>());
                    // A null dbPath keeps whatever default path TypeInfo assigns; any other value
                    // overrides it.
                    if (dbPath != null)
                        typeInfo.DBTypeInfo.DBPath = dbPath;

                    BinaryDBTypeController<T, AppType> newTypeController = BinaryDBTypeController<T, AppType>.GetBinaryDBTypeController(typeInfo, DbContractAttributeType, DbMemberAttributeType, DbKeyAttributeType);

                    if (newTypeController != null)
                    {
                        // Registered under the name held in the controller's type info, not under
                        // typeName. If the two differ, the next call with typeName misses the
                        // entry and Add throws ArgumentException for the duplicate key.
                        TypeControllers.Add(newTypeController.GetTypeInfo().TypeName, newTypeController);
                        return newTypeController.GetTypeInfo();
                    }
                    else
                        return null;
                }
                else
                {
                    // An entry replaced by UpdateTypeInfo also holds a controller, so this cast
                    // applies to it as well.
                    return ((BinaryDBTypeController<T, AppType>)TypeControllers[typeName]).GetTypeInfo();
                }
            }
        }

        /// <summary>
        /// Uses the current DbKeyAttributeType, so the result depends on whether DBAttributesInit
        /// has been called before this.
        /// </summary>
        public static bool IsKeyedType<T>() where T : class, new()
        {
            return BinaryDBTypeController<T, AppType>.IsKeyedType(DbKeyAttributeType);
        }
    }
}
