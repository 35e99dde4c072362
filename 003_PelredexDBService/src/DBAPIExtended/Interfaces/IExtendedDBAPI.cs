namespace Pelredex.DBService.DBAPIExtended.Interfaces
{
	using DBAPIObjects;
	using System.Collections.Generic;

	/// <summary>
	/// Defines the behavior of an extended DBController API.
	/// </summary>
	public interface IExtendedDBAPI : IExtendedSaves, IExtendedGets, IExtendedUpdates, IExtendedRemoves
	{
		/// <summary>
		/// Gets the db keys of type "TKey" as in the specified KeyNumber.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyNumber">Any previously stored number that indicates the object key. Default value is 1.</param>
		/// <returns>List of keys of type <see cref="TKey"/>.</returns>
		IEnumerable<TKey> GetKeys<T, TKey>(int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Gets the maximum key of type "TKey" as in the specified KeyNumber.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyNumber">Any previously stored number that indicates the object key. Default value is 1.</param>
		/// <returns>maximum key of type <see cref="TKey"/>.</returns>
		int GetMaxKey<T, TKey>(int keyNumber = 1) where T : class, new();

		/// <summary>
		/// Determines whether the specified key of type "TKey" as in the specified keynumber exists in the db.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey">int, or string.</typeparam>
		/// <param name="keyValue"> object key of type <see cref="TKey"/></param>
		/// <param name="keyNumber">Any previously stored number that indicates the keyValue type. Default value is 1.</param>
		/// <returns>"true" if a key of type "TKey" exists with the corresponding keyNumber; otherwise, "false".</returns>
		bool KeyExists<T, TKey>(TKey keyValue, int keyNumber = 1) where T : class, new();

        /// <summary>
		/// Determines whether the specified keynumber pair exists in the db.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <typeparam name="TKey1">int, or string.</typeparam>
		/// <typeparam name="TKey2">int, or string.</typeparam>
		/// <param name="keyNumber1">Any previously stored number that indicates the first key. Default value is 1.</param>
		/// <param name="keyNumber2">Any previously stored number that indicates the second key. Default value is 2.</param>
		/// <returns>"true" if a the specified keyNumber pair exists; otherwise, "false".</returns>
		bool KeyPairExists<T, TKey1, TKey2>(TKey1 keyValue1, TKey2 keyValue2, int keyNumber1 = 1, int keyNumber2 = 2) where T : class, new();
	}
}
