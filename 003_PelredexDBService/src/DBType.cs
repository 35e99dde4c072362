namespace Pelredex.DBService
{
	/// <summary>
	/// The kind of storage backend.
	/// </summary>
	internal enum DBType
	{
		/// <summary>
		/// Member order fixes the numeric values, so SqlDB is 0 and BinaryDB is 1.
		/// </summary>
		SqlDB,
		BinaryDB
	}
}
