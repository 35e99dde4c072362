using System;
using System.Collections.Generic;
using Pelredex.DBService.DBAPIObjects;
using System.Reflection;

namespace Pelredex.DBService.DBController
{
    /// <summary>
    /// DBController is the actual implementation of the DBAPI
    /// Ii handles all db communication.
    /// This is an abtract implementation of the DBController and can handle many different types of dbs.
    /// </summary>
    abstract class DBController<AppType> where AppType : class
    {
        /// <summary>
        /// One instance per closed generic type, so each AppType gets its own controller; the first
        /// GetDBController call fixes the store type for that AppType, and later calls with a
        /// different DBType return the existing instance unchanged.
        /// </summary>
        static DBController<AppType> instance;       //Singleton

        /// <summary>
        /// These three attribute types drive how stored types and their members and keys are
        /// recognised; they start as the library's own attributes and can be replaced through
        /// DBAttributesInit.
        /// </summary>
        protected static Type DbContractAttributeType = typeof(Pelredex.DBService.DBAttributes.DBContractAttribute);
        protected static Type DbMemberAttributeType = typeof(Pelredex.DBService.DBAttributes.DBMemberAttribute);
        protected static Type DbKeyAttributeType = typeof(Pelredex.DBService.DBAttributes.DBKeyAttribute);


        /// <param name="dbType">DataBaseType</param>
        /// <returns>
        /// Return the specific implemented DBController. 
        /// If the specific DBType does not exist the default implementation of DBContoller is Binary.
        /// </returns>
        internal static DBController<AppType> GetDBController(DBType dbType)
        {
            // The null check and assignment are not locked, so two threads making the first call
            // at once can each build a controller; only the last assignment is kept in the field.
            if(instance == null)
                switch(dbType)
                {
                    // SqlDB is the only value that selects the SQL store; every other value,
                    // including unlisted ones, falls through to the binary store.
                    case DBType.SqlDB:
                        instance = new Pelredex.DBService.SqlDB.SqlDBController<AppType>();
                        break;
                    case DBType.BinaryDB:
                        instance = new Pelredex.DBService.BinaryDB.BinaryDBController<AppType>();
                        break;
                    // Any DBType not named above ends up here, which makes the binary store the
                    // default.
                    default:
                        instance = new Pelredex.DBService.BinaryDB.BinaryDBController<AppType>();
                        break;
                }
            // Returns the cached instance even when dbType differs from the type it was first
            // created with.
            return instance;
        }

        /// <summary>
        /// Replaces the attribute types for every controller of this AppType, because the fields
        /// are static per closed generic type. Type controllers already built have already received
        /// the old types, so this should run before the first type is registered.
        /// </summary>
        internal static void DBAttributesInit(Type dbContractAttributeType, Type dbMemberAttributeType, Type dbKeyAttributeType)
        {
            // No null check is made; whatever is passed in is what later lookups and key detection
            // will use.
            DbContractAttributeType = dbContractAttributeType;
            DbMemberAttributeType = dbMemberAttributeType;
            DbKeyAttributeType = dbKeyAttributeType;
        }

        //Class of the same type as the DBController - can be "configured"

        /// <summary>
        /// Check if the specific combination of DBtype, AppType, TypeName has a TypeInfo stored
        /// </summary>
        /// <param name="typeName">Name of the type to check TypeInfo of</param>
        /// <returns></returns>
        internal abstract bool TypeInfoExists(string typeName);

        /// <summary>
        /// Get the typeinfo associated with a certain type
        /// </summary>
        /// <param name="typeName">The name of the type - namespace + typename</param>
        /// <param name="dbPath">the path to save in - if null look at the default path, specified in the static DBAPI</param>
        /// <returns>The specific typeinfo</returns>
        internal abstract TypeInfo.TypeInfo GetTypeInfo<T>(string typeName, string dbPath) where T : class, new();

        /// <summary>
        /// Update a specific TypeInfo by replacing the current one with the new one
        /// </summary>
        /// <param name="typeName">The type, this is needed due to generics not allowing upcasts from generic types to DBObject</param>
        /// <param name="typeInfo">The new type info, if no typeinfo is specified a default one is used</param>
        /// <returns>boolean denoting whether the update succeeded or not</returns>
        internal abstract bool UpdateTypeInfo<T>(string typeName, TypeInfo.TypeInfo typeInfo) where T : class, new();

        /// <summary>
        /// Saves a single object to the database.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the object to save</param>
        /// <param name="obj">The object to save</param>
        /// <returns>The integer key of the saved object</returns>
        internal abstract int SaveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, T obj) where T : class, new();

        /// <summary>
        /// Saves multiple objects to the database.
        /// To ensure that all objects get a unique ID they must not have been given one before-hand.
        /// </summary>
        /// <typeparam name="T">Generic type of the objects to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the objects to save</param>
        /// <param name="objs">The objects to save</param>
        /// <returns>Pair and Single data object containing the object and its key</returns>
        internal abstract IEnumerable<Relation<T, int>> SaveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) where T : class, new();

        /// <summary>
        /// Gets an object from the database using the integer key.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the object to load</param>
        /// <param name="key">The key of the object to return</param>
        /// <returns></returns>
        internal abstract T GetObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, int key) where T : class, new();

        /// <summary>
        /// Gets multiple objects from the database using the integer key.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the object to load</param>
        /// <param name="keys">The keys of the object to return</param>
        /// <returns>List of the objects tp return</returns>
        internal abstract IEnumerable<Relation<T, int>> GetObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<int> keys) where T : class, new();

        /// <summary>
        /// Get all the objects in the database
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the object to load</param>
        /// <returns>List of all the objects in the database</returns>
        internal abstract IEnumerable<Relation<T, int>> GetAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName) where T : class, new();

        /// <summary>
        /// Remove a single object from the database
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the object to remove</param>
        /// <param name="key">The key of the object to remove</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool RemoveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, int key) where T : class, new();

        /// <summary>
        /// Remove a multiple objects from the database
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the objects to remove</param>
        /// <param name="keys">The keys of the objects to remove</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool RemoveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<int> keys) where T : class, new();

        /// <summary>
        /// Removes all the objects of the associated type with the typecontroller
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the objects to remove</param>
        /// 
        /// <returns></returns>
        internal abstract bool RemoveAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName) where T : class, new();

        /// <summary>
        /// Updates an object in the database
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the object to update</param>
        /// <param name="rel">A Key/Single dataobject containing the key of the object to update</param>
        /// <returns></returns>
        internal abstract bool UpdateObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, Relation<T, int> rel) where T : class, new();

        /// <summary>
        /// Updates a list of related objects and keys in the database
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the objects to update</param>
        /// <param name="relations">A list of Key/Single dataobject containing the keys of the objects to update</param>
        /// <returns></returns>
        internal abstract bool UpdateObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<Relation<T, int>> relations) where T : class, new();

        /// <summary>
        /// Updates all objects in the database, objects not found are added
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="objs">A list of objects to save</param>
        /// <param name="typeName">The typename of the objects to update</param>
        /// <returns>Key/Single Data object containing a list of the objects added and a list of their asociated keys</returns>
        internal abstract IEnumerable<Relation<T, int>> UpdateAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) where T : class, new();


        //Same as above, but has a variable key instead of a static

        /// <summary>
        /// Saves a single object to the database.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the object to save</param>
        /// <param name="obj">The object to save</param>
        /// <returns></returns>
        internal abstract bool ESaveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, T obj) where T : class, new();

        /// <summary>
        /// Saves multiple objects to the database.
        /// To ensure that all objects get a unique ID they must not have been given one before-hand.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the objects to save</param>
        /// <param name="objs">The objects to save</param>
        /// <returns></returns>
        internal abstract bool ESaveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) where T : class, new();

        /// <summary>
        /// Gets an object from the database using a key value.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the object to return</param>
        /// <param name="keyValue">the key value of the object to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>The found object</returns>
        internal abstract T EGetObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) where T : class, new();

        /// <summary>
        /// Gets multiple objects from the database using a key value.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the object to return</param>
        /// <param name="keyValue">the key value of the object to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>List of the found objects</returns>
        internal abstract IEnumerable<T> EGetObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) where T : class, new();

        /// <summary>
        /// Gets an object from the database using 2 key values.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the object to return</param>
        /// <param name="keyValue">the key value of the object to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>The found object</returns>
        internal abstract T EGetObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) where T : class, new();

        /// <summary>
        /// Gets multiple objects to the database using a key value.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the object to return</param>
        /// <param name="keyValues">the key values of the objects to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns></returns>
        internal abstract IEnumerable<Relation<T, TKey>> EGetObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<TKey> keyValues, int keyNumber) where T : class, new();

        /// <summary>
        /// Get all the objects in the database
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName"></param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>A list of all the objects found in the database</returns>
        internal abstract IEnumerable<Relation<T, TKey>> EGetAllObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber) where T : class, new();

        /// <summary>
        /// Removes a single object from the database using a key value.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the object to remove</param>
        /// <param name="keyValue">the key value of the object to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>Boolean denoting success.</returns>
        internal abstract bool ERemoveObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) where T : class, new();

        /// <summary>
        /// Removes multiple objects from the database using a key value.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to remove</param>
        /// <param name="keyValue">the key value of the object to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns></returns>
        internal abstract bool ERemoveObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) where T : class, new();

        /// <summary>
        /// Removes a single object from the database using a key value.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the object to remove</param>
        /// <param name="keyValue1">the key value of the object to find</param>
        /// <param name="keyValue2">the second key value of the object to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>Boolean denoting success.</returns>
        internal abstract bool ERemoveObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) where T : class, new();

        /// <summary>
        /// Removes multiple objects from the database using a key value.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to remove</param>
        /// <param name="keyValue">the key value of the object to find</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool ERemoveObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<TKey> keyValues, int keyNumber) where T : class, new();

        /// <summary>
        /// Removes all objects from a database
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <param name="typeName">The typename of the objects to remove</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool ERemoveAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName) where T : class, new();

        /// <summary>
        /// Updates all related objects in the database for a specific key number
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to update</param>
        /// <param name="rel">Key/Single data contaning the object to update as 'value' and the key vaiue of the object to 'key'</param>
        /// <param name="keyNumber">the number of the key to confine the query to</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool EUpdateObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, Relation<T, TKey> rel, int keyNumber) where T : class, new();

        /// <summary>
        /// Updates all related objects in the database for a specific key number and a second key number
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey1">Generic type for the first key value.</typeparam>
        /// <typeparam name="TKey2">Generic type for the second key value.</typeparam>
        /// <param name="typeName">The typename of the objects to update</param>
        /// <param name="keyValue1">The first key value of the objects to update</param>
        /// <param name="keyValue2">The second key value of the objects to update</param>
        /// <param name="keyNumber1">The first key number of this object (to refer to the right key value)</param>
        /// <param name="keyNumber2">The second key number of this object (to refer to the right key value)</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool EUpdateObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, T obj, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) where T : class, new();

        /// <summary>
        /// Updates a list of related objects in the database. for a specific key number
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to update</param>
        /// <param name="rel">A list og Key/Single dataobject containing the key of the object to update as 'value'</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool EUpdateObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<Relation<T, TKey>> relations, int keyNumber) where T : class, new();
         
        /// <summary>
        /// Updates all objects in the database for a specific key number, objects not found are added.
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="objs">List of objects to update</param>
        /// <param name="typeName">The typename of the objects to update</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool EUpdateAllObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) where T : class, new();

        /// <summary>
        /// Gets all the keys of related objects from the database for a specific key number
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to retrieve the keys for</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>List of the found keys</returns>
        internal abstract IEnumerable<TKey> EGetKeys<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber = 1) where T : class, new();

        /// <summary>
        /// Gets the maximum key in the database for a specific key number
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to retrieve the maximum key for</param>
        /// <param name="keyNumber">number of the key that has just been given</param>
        /// <returns>The maximum key</returns>
        internal abstract int EGetMaxKey<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber = 1) where T : class, new();

        /// <summary>
        /// Determine whether an object exists in the database for a specific key number
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to determine the existence of</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool EKeyExists<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) where T : class, new();


        /// <summary>
        /// Determine whether an object exists in the database for a specific keynumber combination
        /// </summary>
        /// <typeparam name="T">Generic type of the object to save, must be a DBObject.</typeparam>
        /// <typeparam name="TKey">Generic type for the key value.</typeparam>
        /// <param name="typeName">The typename of the objects to determine the existence of</param>
        /// <returns>Boolean denoting success</returns>
        internal abstract bool EKeyPairExists<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) where T : class, new();

        
    }
}
