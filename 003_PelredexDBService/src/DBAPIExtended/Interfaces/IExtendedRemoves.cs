namespace Pelredex.DBService.DBAPIExtended.Interfaces
{
    using System.Collections.Generic;

	/// <summary>
	/// Defines the removes behavior of an extended DBController API.
	/// </summary>
	public interface IExtendedRemoves
	{
        /// <summary>
		/// Removes the object of type "T" from the db as instructed by the keynumber and the keyvalue.
		/// </summary>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyValue">object key of type <see cref="TKey"/>.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>"true" if successful; otherwise, "false".</returns>
		bool RemoveObject<T, TKey>(TKey keyValue, int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Removes all objects of type "T" from the db as instructed by the keynumber and the keyvalue.
		/// </summary>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyValue">object key of type <see cref="TKey"/>.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>"true" if successful; otherwise, "false".</returns>
		bool RemoveObjects<T, TKey>(TKey keyValue, int keyNumber = 1) where T : class, new();

        /// <summary>
		/// Removes the object of type "T" from the db using pair of keys if exists.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey1">int, or string.</typeparam>
		/// <typeparam name="TKey2">int, or string.</typeparam>
		/// <param name="keyValue1">object key of type <see cref="TKey1"/>.</param>
		/// <param name="keyValue2">object key of type <see cref="TKey2"/>.</param>
		/// <param name="keyNumber1">Any previously stored number that indicates the first key type. Default value is 1</param>
		/// <param name="keyNumber2">Any previously stored number that indicates the second key type. Default value is 2</param>
		/// <returns>"true" if successful; otherwise, "false".</returns>
		bool RemoveObject<T, TKey1, TKey2>(TKey1 keyValue1, TKey2 keyValue2, int keyNumber1 = 1, int keyNumber2 = 2) where T : class, new();

		/// <summary>
		/// Removes a collection of objects of type "T" from the db as instructed by the list of keyValues and the keyNumber.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyValues">List of object keys of type <see cref="TKey"/>.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>"true" if successful; otherwise, "false".</returns>
		bool RemoveObjects<T, TKey>(IEnumerable<TKey> keyValues, int keyNumber = 1) where T : class, new();

        /// <summary>
		/// Removes all objects of type "T" from the db.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <returns>"true" if successful; otherwise, "false".</returns>
		bool RemoveAllObjects<T>() where T : class, new();
	}
}
