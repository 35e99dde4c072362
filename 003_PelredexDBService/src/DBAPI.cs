/*
 * Gives each application its object storage. Every public or explicit interface operation first
 * resolves the type's storage descriptor through GetTypeInfo, then forwards the call to a
 * controller shared by all instances with the same AppType. When resolution fails it returns -1,
 * null or false. Type names carry the owning app's class name as a prefix, so each app's records
 * stay apart. Descriptors live in a directory service reached by synchronous Ask messages on
 * subscribeInterface, and a static, locked dictionary mirrors each type's current storage path.
 * The static constructor fixes the backend and the default attributes before any instance exists.
 */
using Pelredex.InterfaceAPI;
using Pelredex.DBService.DBAPIExtended.Interfaces;
using Pelredex.DBService.DBDirectory;
using Pelredex.DBService.DBController;
using Pelredex.DBService.DBAttributes;
using Pelredex.DBService.DBAPIObjects;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Collections;


using Pelredex.Subcore;

namespace Pelredex.DBService
{
    [APIRestricts(APITargets.UApps)]
    public sealed class DBAPI<AppType> : BaseAPI, IExtendedDBAPI
        where AppType : class
    {
        /// <summary>
        /// The field is static in a generic class, so there is one controller per closed AppType;
        /// the first constructor call creates it and later instances reuse it.
        /// </summary>
        private static DBController.DBController<AppType> DBController;

        private static DBType dbType;

        /// <summary>
        /// Maps a full type name to the storage path last recorded for it; every access goes
        /// through lock(typesDBPaths).
        /// </summary>
        private static Dictionary<String, String> typesDBPaths;

        private string AppName
        {
            get;
            set;
        }

        public static Type DbContractAttributeType
        {
            get;
            set;
        }

        public static Type DbMemberAttributeType
        {
            get;
            set;
        }

        private static Type keyAttrType;
        public static Type DbKeyAttributeType
        {
            get
            {
                return keyAttrType;
            }
            set
            {
                Type _proovedType = value;
                // GetInterface matches by simple interface name, so the attribute type must
                // implement an interface named like IDBKey. Any other type throws and keyAttrType
                // keeps its previous value, and assigning null throws at this call.
                if (_proovedType.GetInterface(typeof(IDBKey).Name) != null)
                    keyAttrType = value;
                else
                    throw new Exception("Attribute does not implement IDBKey!");
            }
        }


        static DBAPI()
        {
            // The dictionary is created and the backend chosen before the attribute types are
            // registered, all before the first instance can reach the controller.
            typesDBPaths = new Dictionary<String, String>();
            if (SqDBConnection())
                dbType = DBType.SqlDB;
            else
                dbType = DBType.BinaryDB;

            DBAttributesInit(typeof(DBContractAttribute), typeof(DBMemberAttribute), typeof(DBKeyAttribute));
        }

        /// <summary>
        /// Assigns through the public setters, so the key attribute type gets the IDBKey check.
        /// </summary>
        private static void DBAttributesInit(Type dbContractAttributeType, Type dbMemberAttributeType, Type dbKeyAttributeType)
        {
            DbContractAttributeType = dbContractAttributeType;
            DbMemberAttributeType = dbMemberAttributeType;
            DbKeyAttributeType = dbKeyAttributeType;
        }

        internal void ProccessMessage(PelredexInterface sender, System.EventArgs<IntMessage> e)
        {

        }

        public DBAPI(MApp app)
            : base(app, DBDirectory.DBDirectory.boxName)
        {
            // Only the first instance for an AppType builds the controller. The attribute types
            // registered at that moment are handed to it before GetDBController is called.
            if (DBController == null)
            {
                DBService.DBController.DBController<AppType>.DBAttributesInit(DbContractAttributeType, DbMemberAttributeType, DbKeyAttributeType);
                DBController = DBService.DBController.DBController<AppType>.GetDBController(dbType);
            } 

            subscribeInterface.MessageReceived += ProccessMessage;
            // For an app of class Notes this gives "Notes_", the prefix that GetFullTypeName puts
            // before every type name.
            AppName = (app.GetType().Name + "_");
        }

        /// <summary>
        /// Saves pass createTypeInfo true, so a type never seen before is registered with the
        /// directory on first write, and a non-null dbName can move the type to another storage
        /// path.
        /// </summary>
        public int SaveObject<T>(T obj, String dbName = null) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, dbName, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            // -1 means the descriptor could not be found, created or stored; the same -1 is
            // returned to the caller.
            if (result != -1)
            {
                return DBController.SaveObject<T>(typeInfo, fullTypeName, obj);
            }
            else
                return -1;
        }

        public IEnumerable<Relation<T, int>> SaveObjects<T>(IEnumerable<T> objs, String dbName = null) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, dbName, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.SaveObjects<T>(typeInfo, fullTypeName, objs);
            }
            else
                return null;
        }


        /// <summary>
        /// Reads pass createTypeInfo false: for a type with no descriptor in the controller or the
        /// directory, GetTypeInfo yields -1 and this returns null without touching storage.
        /// </summary>
        public T GetObject<T>(int key) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.GetObject<T>(typeInfo, fullTypeName, key);
            }
            else
                return null;
        }

        public IEnumerable<Relation<T, int>> GetObjects<T>(IEnumerable<int> keys) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.GetObjects<T>(typeInfo, fullTypeName, keys);
            }
            else
                return null;
        }

        public IEnumerable<Relation<T, int>> GetAllObjects<T>() where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.GetAllObjects<T>(typeInfo, fullTypeName);
            }
            else
                return null;
        }


        /// <summary>
        /// Returns false when the type cannot be resolved, otherwise whatever the controller
        /// reports.
        /// </summary>
        public bool RemoveObject<T>(int key) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.RemoveObject<T>(typeInfo, fullTypeName, key);
            }
            else
                return false;
        }

        public bool RemoveObjects<T>(IEnumerable<int> keys) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.RemoveObjects<T>(typeInfo, fullTypeName, keys);
            }
            else
                return false;
        }

        public bool RemoveAllObjects<T>() where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.RemoveAllObjects<T>(typeInfo, fullTypeName);
            }
            else
                return false;
        }


        /// <summary>
        /// The basic updates pass a null dbName with createTypeInfo true, so they may register a
        /// new type but never change its storage path.
        /// </summary>
        public bool UpdateObject<T>(Relation<T, int> relation) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, null, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.UpdateObject<T>(typeInfo, fullTypeName, relation);
            }
            else
                return false;
        }

        public bool UpdateObjects<T>(IEnumerable<Relation<T, int>> relations) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, null, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.UpdateObjects<T>(typeInfo, fullTypeName, relations);
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the controller's per-object results, or null when the type cannot be resolved.
        /// </summary>
        public IEnumerable<Relation<T, int>> UpdateAllObjects<T>(IEnumerable<T> objs) where T : class, new()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, null, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.UpdateAllObjects<T>(typeInfo, fullTypeName, objs);
            }
            else
                return null;
        }


        // #########3 Extended API ########33

        bool IExtendedSaves.SaveObject<T>(T obj, String dbName)
        {
            // The extended saves take a dbName and may create type info like the basic saves, but
            // report a bool and call the controller's E-prefixed methods.
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, dbName, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.ESaveObject<T>(typeInfo, fullTypeName, obj);
            }
            else
                return false;
        }

        bool IExtendedSaves.SaveObjects<T>(IEnumerable<T> objs, String dbName)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, dbName, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.ESaveObjects<T>(typeInfo, fullTypeName, objs);
            }
            else
                return false;
        }


        T IExtendedGets.GetObject<T, TKey>(TKey key, int keyNumber)
        {
            // Key values and their key numbers go to the controller unchanged; the extended reads
            // never create type info.
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EGetObject<T, TKey>(typeInfo, fullTypeName, key, keyNumber);
            }
            else
                return null;
        }

        IEnumerable<T> IExtendedGets.GetObjects<T, TKey>(TKey key, int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EGetObjects<T, TKey>(typeInfo, fullTypeName, key, keyNumber);
            }
            else
                return null;
        }

        T IExtendedGets.GetObject<T, TKey1, TKey2>(TKey1 key1, TKey2 key2, int keyNumber1, int keyNumber2)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EGetObject<T, TKey1, TKey2>(typeInfo, fullTypeName, key1, key2, keyNumber1, keyNumber2);
            }
            else
                return null;
        }

        IEnumerable<Relation<T, TKey>> IExtendedGets.GetObjects<T, TKey>(IEnumerable<TKey> keys, int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EGetObjects<T, TKey>(typeInfo, fullTypeName, keys, keyNumber);
            }
            else
                return null;
        }

        IEnumerable<Relation<T, TKey>> IExtendedGets.GetAllObjects<T, TKey>(int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EGetAllObjects<T, TKey>(typeInfo, fullTypeName, keyNumber);
            }
            else
                return null;
        }

        bool IExtendedRemoves.RemoveObject<T, TKey>(TKey key, int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.ERemoveObject<T, TKey>(typeInfo, fullTypeName, key, keyNumber);
            }
            else
                return false;
        }

        bool IExtendedRemoves.RemoveObjects<T, TKey>(TKey key, int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.ERemoveObjects<T, TKey>(typeInfo, fullTypeName, key, keyNumber);
            }
            else
                return false;
        }

        bool IExtendedRemoves.RemoveObject<T, TKey1, TKey2>(TKey1 key1, TKey2 key2, int keyNumber1, int keyNumber2)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.ERemoveObject<T, TKey1, TKey2>(typeInfo, fullTypeName, key1, key2, keyNumber1, keyNumber2);
            }
            else
                return false;
        }

        bool IExtendedRemoves.RemoveObjects<T, TKey>(IEnumerable<TKey> keys, int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.ERemoveObjects<T, TKey>(typeInfo, fullTypeName, keys, keyNumber);
            }
            else
                return false;
        }

        bool IExtendedRemoves.RemoveAllObjects<T>()
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.ERemoveAllObjects<T>(typeInfo, fullTypeName);
            }
            else
                return false;
        }

        bool IExtendedUpdates.UpdateObject<T, TKey>(Relation<T, TKey> relation, int keyNumber)
        {
            // Unlike the basic updates, the extended keyed updates call GetTypeInfo without
            // createTypeInfo, so an unregistered type yields false; only the extended
            // UpdateAllObjects below may register one.
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EUpdateObject<T, TKey>(typeInfo, fullTypeName, relation, keyNumber);
            }
            else
                return false;
        }

        bool IExtendedUpdates.UpdateObject<T, TKey1, TKey2>(T obj, TKey1 key1, TKey2 key2, int keyNumber1, int keyNumber2)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EUpdateObject<T, TKey1, TKey2>(typeInfo, fullTypeName, obj, key1, key2, keyNumber1, keyNumber2);
            }
            else
                return false;
        }

        bool IExtendedUpdates.UpdateObjects<T, TKey>(IEnumerable<Relation<T, TKey>> relations, int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EUpdateObjects<T, TKey>(typeInfo, fullTypeName, relations, keyNumber);
            }
            else
                return false;
        }

        bool IExtendedUpdates.UpdateAllObjects<T, TKey>(IEnumerable<T> objs)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result, null, true);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EUpdateAllObjects<T, TKey>(typeInfo, fullTypeName, objs);
            }
            else
                return false;
        }

        IEnumerable<TKey> IExtendedDBAPI.GetKeys<T, TKey>(int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EGetKeys<T, TKey>(typeInfo, fullTypeName, keyNumber);
            }
            else
                return null;
        }

        int IExtendedDBAPI.GetMaxKey<T, TKey>(int keyNumber)
        {
            // -1 is returned when the type cannot be resolved.
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EGetMaxKey<T, TKey>(typeInfo, fullTypeName, keyNumber);
            }
            else
                return -1;
        }

        bool IExtendedDBAPI.KeyExists<T, TKey>(TKey key, int keyNumber)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EKeyExists<T, TKey>(typeInfo, fullTypeName, key, keyNumber);
            }
            else
                return false;
        }

        bool IExtendedDBAPI.KeyPairExists<T, TKey1, TKey2>(TKey1 key1, TKey2 key2, int keyNumber1, int keyNumber2)
        {
            int result;
            TypeInfo.TypeInfo typeInfo = GetTypeInfo<T>(out result);
            String fullTypeName = this.GetFullTypeName(typeof(T));

            if (result != -1)
            {
                return DBController.EKeyPairExists<T, TKey1, TKey2>(typeInfo, fullTypeName, key1, key2, keyNumber1, keyNumber2);
            }
            else
                return false;
        }

        /// <summary>
        /// Resolves T's descriptor and sets result to 0 on success or -1 on failure. The
        /// controller's cache is checked first, then the directory, and only when both miss and
        /// createTypeInfo is true is a new descriptor built and saved. A non-null dbName asks to
        /// move the type's storage to the path derived from it; with the binary backend "Archive"
        /// becomes "Archive.bin".
        /// </summary>
        private TypeInfo.TypeInfo GetTypeInfo<T>(out int result, String dbName = null, bool createTypeInfo = false) where T : class, new()
        {
            String fullTypeName = this.GetFullTypeName(typeof(T));

            TypeInfo.TypeInfo typeInfo = null;


            // Starting at -1 makes every branch that does not set success explicitly report
            // failure.
            result = -1;
            if (!DBController.TypeInfoExists(fullTypeName))
            {
                typeInfo = GetTypeInfoFromDirectory(fullTypeName);

                if (typeInfo == null)
                {
                    if (createTypeInfo)
                    {
                        // dbName is passed along so the new descriptor is built with the requested
                        // storage name.
                        typeInfo = DBController.GetTypeInfo<T>(fullTypeName, dbName);

                        if (typeInfo != null)
                        {
                            result = 0;

                            // If the directory refuses to store the descriptor, it is not cached
                            // and result goes back to -1, although the descriptor is still
                            // returned.
                            if (SaveTypeInfoIntoDirectory(typeInfo))
                            {
                                AddTypeDBPath(typeInfo.TypeName, typeInfo.DBTypeInfo.DBPath);
                            }
                            else
                                result = -1;
                        }
                    }
                }
                else if (dbName != null)
                {
                    // dbPath is read right after UpdateDBTypeInfo because that call rewrites it to
                    // the derived path.
                    typeInfo.DBTypeInfo.UpdateDBTypeInfo(dbName);
                    String newDBPath = typeInfo.DBTypeInfo.dbPath;

                    // Only a path different from the one already in use is written back to the
                    // directory; an unchanged path is just cached.
                    if (!TypeDBPathIsUsedInTheApp(fullTypeName, newDBPath))
                    {
                        result = UpdateTypeInfo(fullTypeName, typeInfo) ? 0 : -1;
                        if (result == 0)
                        {
                            UpdateTypeDBPath(dbName, newDBPath);
                        }
                    }
                    else
                    {
                        AddTypeDBPath(typeInfo.TypeName, typeInfo.DBTypeInfo.DBPath);
                        result = 0;
                    }
                }
                else
                {
                    // No relocation was asked for, so the directory's descriptor is cached as is
                    // and counts as success.
                    AddTypeDBPath(typeInfo.TypeName, typeInfo.DBTypeInfo.DBPath);
                    result = 0;
                }
            }
            else
            {
                // The controller already holds the descriptor. Without a dbName nothing more
                // happens: typeInfo stays null while result is 0, so callers forward a null
                // TypeInfo together with the full type name.
                result = 0;
                if (dbName != null)
                {
                    typeInfo = DBController.GetTypeInfo<T>(fullTypeName, dbName);
                    typeInfo.DBTypeInfo.UpdateDBTypeInfo(dbName);
                    String newDBPath = typeInfo.DBTypeInfo.dbPath;

                    if (!TypeDBPathIsUsedInTheApp(fullTypeName, newDBPath))
                    {
                        // TypePathUniq is true only when a file already exists at the new path;
                        // when none exists the request fails and null is returned.
                        if (TypePathUniq(newDBPath))
                        {
                            // The directory is updated first, and the controller only after the
                            // directory accepts; the path cache follows when result is still 0.
                            if(UpdateTypeInfo(fullTypeName, typeInfo))
                                result = DBController.UpdateTypeInfo<T>(fullTypeName, typeInfo) ? 0 : -1;
                             if (result == 0)
                            {
                                UpdateTypeDBPath(dbName, newDBPath);
                            }
                        }
                        else
                        {
                            result = -1;
                            typeInfo = null;
                        }
                    }
                }
            }

            return typeInfo;
        }

        /// <summary>
        /// Checks the file system, not the dictionary: true means a file is present at dbPath.
        /// </summary>
        private bool TypePathUniq(String dbPath)
        {
            return System.IO.File.Exists(dbPath);
        }

        /// <summary>
        /// Only adds: an existing entry for the name is left unchanged and false is returned.
        /// </summary>
        private bool AddTypeDBPath(String dbName, String dbPath)
        {
            lock (typesDBPaths)
            {
                if (!typesDBPaths.ContainsKey(dbName))
                {
                    typesDBPaths.Add(dbName, dbPath);
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Only replaces an entry that already exists; for an unknown key nothing is added and
        /// false is returned.
        /// </summary>
        private bool UpdateTypeDBPath(String dbName, String dbPath)
        {
            lock (typesDBPaths)
            {
                if (typesDBPaths.ContainsKey(dbName))
                {
                    typesDBPaths[dbName] = dbPath;
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns true when the given path equals the type's current one. It compares with the
        /// cached path when there is one; otherwise it asks the directory while still holding the
        /// lock, and a type the directory doesn't know counts as not using the path.
        /// </summary>
        private bool TypeDBPathIsUsedInTheApp(String typeName, String dbPath)
        {
            lock (typesDBPaths)
            {
                if (!typesDBPaths.ContainsKey(typeName))
                {
                    TypeInfo.TypeInfo typeInfo = GetTypeInfoFromDirectory(typeName);
                    if (typeInfo != null)
                    {
                        return (typeInfo.DBTypeInfo.dbPath == dbPath);
                    }
                    else
                        return false;
                }
                else
                    return (typesDBPaths[typeName] == dbPath);
            }
        }

        /// <summary>
        /// As written this reports no SQL connection, so the static constructor picks BinaryDB.
        /// </summary>
        private static bool SqDBConnection()
        {
            return false;
        }

        private String GetFullTypeName(Type t)
        {
            // Strips the exact version, culture and token suffix, then adds the app prefix: type
            // My.Note in assembly MyLib with that suffix, in app Notes, gives "Notes_My.Note,
            // MyLib". Any other version, or a signed assembly, keeps its suffix.
            return AppName + t.AssemblyQualifiedName.Replace(", Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "");
        }


        /// <summary>
        /// Each directory helper sends one DirectoryMsg through subscribeInterface.Ask and treats
        /// only ResponseStatus.OK as success.
        /// </summary>
        private bool SaveTypeInfoIntoDirectory(TypeInfo.TypeInfo typeInfo)
        {
            DirectoryMsg msg = new DirectoryMsg { MessageType = MessageType.SaveTypeInfo, TypeInfo = typeInfo };
            DirectoryMsg resMsg = subscribeInterface.Ask(msg) as DirectoryMsg;
            if (resMsg.ResponseStatus == ResponseStatus.OK)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Returns the descriptor carried in the reply, or null for any non-OK status.
        /// </summary>
        private TypeInfo.TypeInfo GetTypeInfoFromDirectory(String typeName)
        {
            DirectoryMsg msg = new DirectoryMsg { MessageType = MessageType.GetTypeInfo, TypeName = typeName };
            DirectoryMsg resMsg = subscribeInterface.Ask(msg) as DirectoryMsg;

            if (resMsg.ResponseStatus == ResponseStatus.OK)
                return resMsg.TypeInfo;
            else
                return null;
        }

        private bool UpdateTypeInfo(String typeName, TypeInfo.TypeInfo typeInfo)
        {
            // Sends both the type name and the new descriptor in a single UpdateTypeInfo request.
            DirectoryMsg msg = new DirectoryMsg { MessageType = MessageType.UpdateTypeInfo, TypeName = typeName, TypeInfo = typeInfo };
            DirectoryMsg resMsg = subscribeInterface.Ask(msg) as DirectoryMsg;
            if (resMsg.ResponseStatus == ResponseStatus.OK)
                return true;
            else
                return false;
        }
    }
}
