namespace Pelredex.DBService.DBAPIExtended.Interfaces
{
	using System.Collections.Generic;

	/// <summary>
	/// Defines the saves behavior of an extended DBController API.
	/// </summary>
	public interface IExtendedSaves
	{
        /// <summary>
        /// Saves the object of type "T" in the db.
        /// </summary>
        /// <typeparam name="T">Any data type.</typeparam>
        /// <param name="obj">Any serializable object to save.</param>
        /// <returns>
        /// "true" if successful; otherwise "false".
        /// </returns>
        bool SaveObject<T>(T obj, string dbName = null) where T : class, new();

		/// <summary>
		/// Save a collection of objects of type "T" in the db.
		/// </summary>
		/// <typeparam name="T">Any data type.</typeparam>
		/// <param name="objs">List of objects to save.</param>
		/// <returns>
		/// "true" if successful; otherwise "false".
		/// </returns>
		bool SaveObjects<T>(IEnumerable<T> objs, string dbName = null) where T : class, new();
	}
}
