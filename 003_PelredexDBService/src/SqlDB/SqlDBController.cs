namespace Pelredex.DBService.SqlDB
{
	using DBController;

	/// <summary>
	/// Adds nothing to the base controller; all behavior comes from DBController.
	/// </summary>
	internal class SqlDBController<AppType> : DBController<AppType> where AppType : class
	{
	}
}
