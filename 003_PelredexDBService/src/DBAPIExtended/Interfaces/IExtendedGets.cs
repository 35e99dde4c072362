namespace Pelredex.DBService.DBAPIExtended.Interfaces
{
	using DBAPIObjects;
	using System.Collections.Generic;

	/// <summary>
	/// Defines the gets behavior of an extended DBController API.
	/// </summary>
	public interface IExtendedGets
	{
		/// <summary>
		/// Gets the object of type "T" from the db as instructed by the keyValue and the keyNumber.
		/// </summary>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyValue">object key of type <see cref="TKey"/>.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>The object of type "T" if successful; otherwise, "null".</returns>
		T GetObject<T, TKey>(TKey keyValue, int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Gets a list of objects of type "T" from the db as instructed by the keyValue and the keyNumber.
		/// </summary>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyValue">object key of type <see cref="TKey"/>.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>List of objects of type "T".</returns>
		IEnumerable<T> GetObjects<T, TKey>(TKey keyValue, int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Gets the object of type "T" from the db using pair of keys if exists.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey1">int, or string.</typeparam>
		/// <typeparam name="TKey2">int, or string.</typeparam>
		/// <param name="keyValue1">object key of type <see cref="TKey1"/>.</param>
		/// <param name="keyValue2">object key of type <see cref="TKey2"/>.</param>
		/// <param name="keyNumber1">Any previously stored number that indicates the first key type. Default value is 1</param>
		/// <param name="keyNumber2">Any previously stored number that indicates the second key type. Default value is 2</param>
		/// <returns> The object of type "T" if successful; otherwise, null.</returns>
		T GetObject<T, TKey1, TKey2>(TKey1 keyValue1, TKey2 keyValue2, int keyNumber1 = 1, int keyNumber2 = 2) where T : class, new();

		/// <summary>
		/// Gets a collection of pairs of the form (object key, object) for type "T" from the db as instructed by the list of keyValues and the keyNumber.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyValues">list of object keys of type <see cref="TKey"/>.</param>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>List of objects of type "T".</returns>
		IEnumerable<Relation<T, TKey>> GetObjects<T, TKey>(IEnumerable<TKey> keyValues, int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Gets a collection of pairs of the form (object key, object) for type "T" from the db as instructed by the key number.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyNumber">Any previously stored number that indicates the key type. Default value is 1.</param>
		/// <returns>List of objects of type "T".</returns>
		IEnumerable<Relation<T, TKey>> GetAllObjects<T, TKey>(int keyNumber = 1) where T : class, new();
	}
}
