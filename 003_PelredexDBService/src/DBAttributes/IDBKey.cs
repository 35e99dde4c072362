namespace Pelredex.DBService.DBAttributes
{
	/// <summary>
	/// Defines a behavior for a key that is added to any DB contract within its key members.
	/// </summary>
	public interface IDBKey
	{
        /// <summary>
        /// Numbers the key within its contract, matching the keyNumber passed to the API calls.
        /// </summary>
        int KeyNumber { get; set; }
        bool KeyUniqueness { get; set; }
    }
}
