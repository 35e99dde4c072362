namespace Pelredex.DBService.DBAPIExtended.Interfaces
{
    using DBAPIObjects;
    using System.Collections.Generic;

	/// <summary>
	/// Defines the updates behavior of an extended DBController API.
	/// </summary>
	public interface IExtendedUpdates
	{
        /// <summary>
		/// Updates the object of type "T" in the db.
		/// </summary>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <param name="rel">object relation to update.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type of <see cref="Relation"/> pair. Default value is 1.</param>
		/// <returns>
		/// "true" if successful; otherwise, "false".
		/// </returns>
		bool UpdateObject<T, TKey>(Relation<T, TKey> rel, int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Updates the object of type "T" in the db using pair of keys if exists.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey1">int, or string.</typeparam>
		/// <typeparam name="TKey2">int, or string.</typeparam>
		/// <param name="obj">object to update.</param>
		/// <param name="keyValue1">object key of type <see cref="TKey1"/>.</param>
		/// <param name="keyValue2">object key of type <see cref="TKey2"/>.</param>
		/// <param name="keyNumber1">Any previously stored number that indicates the first key type. Default value is 1</param>
		/// <param name="keyNumber2">Any previously stored number that indicates the second key type. Default value is 2</param>
		/// <returns>
		/// "true" if successful; otherwise, "false".
		/// </returns>
		bool UpdateObject<T, TKey1, TKey2>(T obj, TKey1 keyValue1, TKey2 keyValue2, int keyNumber1 = 1, int keyNumber2 = 2) where T : class, new();

		/// <summary>
		/// Updates a collection of objects of type "T" from the db as instructed by the list of <see cref="Relation"/> objects and the keyNumber.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="relations">List of relations to update.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>
		/// "true" if successful; otherwise, "false".
		/// </returns>
		bool UpdateObjects<T, TKey>(IEnumerable<Relation<T, TKey>> relations, int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Updates a collection of objects of type "T" in the db.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="objs">List of objects to update.</param>
		/// <returns>
		/// "true" if successful; otherwise, "false".
		/// </returns>
		bool UpdateAllObjects<T, TKey>(IEnumerable<T> objs) where T : class, new();
	}
}
