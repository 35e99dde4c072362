/*
 * A SQL-backed DBTypeInfo that holds only a path; the constructor ignores typeName.
 */
namespace Pelredex.DBService.SqlDB
{
	using DBAttributes;
	using TypeInfo;

	[DBContract]
	internal class SqlDBTypeInfo : DBTypeInfo
	{
		internal SqlDBTypeInfo(string typeName) : base()
		{
		}

		internal override string DBPath
		{
			get { return dbPath; }
			set { dbPath = value; }
		}

		internal override void UpdateDBTypeInfo(object info)
		{
			// The cast throws unless info is a string or null.
			DBPath = (string)info;
		}
	}
}
