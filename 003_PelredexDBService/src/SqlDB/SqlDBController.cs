/*
 * A backend that does nothing: every override of the DBController contract returns a fixed value
 * and reads none of its arguments. No call stores, reads or removes anything, and none can throw,
 * even on null input. The result depends on the return type: bool gives false, int gives -1, and
 * object or sequence results give null. A caller that takes null or false as failure sees every
 * operation fail. A caller that enumerates a result without a null check gets a
 * NullReferenceException.
 */
namespace Pelredex.DBService.SqlDB
{
	using DBController;
	using DBAPIObjects;
	using System.Collections.Generic;

	/// <summary>
	/// The SQL store. There is no SQL connection (DBAPI.SqDBConnection gives false), so it is never
	/// chosen, and every call answers as not handled.
	/// </summary>
	internal class SqlDBController<AppType> : DBController<AppType> where AppType : class
	{
		/// <summary>
		/// Reports no type as registered, whatever typeName is passed.
		/// </summary>
		internal override bool TypeInfoExists(string typeName) => false;
		/// <summary>
		/// dbPath is ignored; null means there is no TypeInfo to hand back.
		/// </summary>
		internal override TypeInfo.TypeInfo GetTypeInfo<T>(string typeName, string dbPath) => null;
		internal override bool UpdateTypeInfo<T>(string typeName, TypeInfo.TypeInfo typeInfo) => false;
		/// <summary>
		/// Gives -1 as its int result; obj is never stored.
		/// </summary>
		internal override int SaveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, T obj) => -1;
		/// <summary>
		/// Gives null, not an empty sequence, for any objs, including an empty one.
		/// </summary>
		internal override IEnumerable<Relation<T, int>> SaveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) => null;
		/// <summary>
		/// The key is never looked up, so every key, including 0 or a negative one, yields null.
		/// </summary>
		internal override T GetObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, int key) => null;
		internal override IEnumerable<Relation<T, int>> GetObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<int> keys) => null;
		internal override IEnumerable<Relation<T, int>> GetAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName) => null;
		internal override bool RemoveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, int key) => false;
		internal override bool RemoveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<int> keys) => false;
		internal override bool RemoveAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName) => false;
		internal override bool UpdateObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, Relation<T, int> rel) => false;
		internal override bool UpdateObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<Relation<T, int>> relations) => false;
		/// <summary>
		/// Unlike EUpdateAllObjects, which returns bool, this returns a null sequence of relations.
		/// </summary>
		internal override IEnumerable<Relation<T, int>> UpdateAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) => null;
		/// <summary>
		/// The E-prefixed members take the extended API's parameters plus typeInfo and typeName.
		/// Like the rest, they ignore keyValue, keyNumber and the key type parameters.
		/// </summary>
		internal override bool ESaveObject<T>(TypeInfo.TypeInfo typeInfo, string typeName, T obj) => false;
		internal override bool ESaveObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) => false;
		internal override T EGetObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) => null;
		internal override IEnumerable<T> EGetObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) => null;
		/// <summary>
		/// Both keys and both key numbers are ignored, so no pair is ever found.
		/// </summary>
		internal override T EGetObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) => null;
		internal override IEnumerable<Relation<T, TKey>> EGetObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<TKey> keyValues, int keyNumber) => null;
		/// <summary>
		/// Null for every keyNumber, not an empty sequence.
		/// </summary>
		internal override IEnumerable<Relation<T, TKey>> EGetAllObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber) => null;
		internal override bool ERemoveObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) => false;
		internal override bool ERemoveObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) => false;
		internal override bool ERemoveObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) => false;
		internal override bool ERemoveObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<TKey> keyValues, int keyNumber) => false;
		internal override bool ERemoveAllObjects<T>(TypeInfo.TypeInfo typeInfo, string typeName) => false;
		internal override bool EUpdateObject<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, Relation<T, TKey> rel, int keyNumber) => false;
		internal override bool EUpdateObject<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, T obj, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) => false;
		internal override bool EUpdateObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<Relation<T, TKey>> relations, int keyNumber) => false;
		internal override bool EUpdateAllObjects<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, IEnumerable<T> objs) => false;
		/// <summary>
		/// Gives null rather than an empty key list, for int and string TKey alike.
		/// </summary>
		internal override IEnumerable<TKey> EGetKeys<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber) => null;
		/// <summary>
		/// Gives -1 for every TKey, since the result is an int whatever the key type.
		/// </summary>
		internal override int EGetMaxKey<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, int keyNumber) => -1;
		internal override bool EKeyExists<T, TKey>(TypeInfo.TypeInfo typeInfo, string typeName, TKey keyValue, int keyNumber) => false;
		/// <summary>
		/// False even for keys just passed to ESaveObject, since nothing is ever saved.
		/// </summary>
		internal override bool EKeyPairExists<T, TKey1, TKey2>(TypeInfo.TypeInfo typeInfo, string typeName, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1, int keyNumber2) => false;
	}
}
