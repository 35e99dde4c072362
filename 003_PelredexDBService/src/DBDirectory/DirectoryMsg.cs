/*
 * Request and reply message for the directory service: request kind, type name or TypeInfo, and a
 * status that starts at None.
 */
using Pelredex.DBService.TypeInfo;
using Pelredex.InterfaceAPI;

namespace Pelredex.DBService.DBDirectory
{
	class DirectoryMsg : IntMessage
	{
		internal DirectoryMsg()
		{
			ResponseStatus = ResponseStatus.None;
		}

		#region Properties

		internal string TypeName { get; set; }

		internal MessageType MessageType { get; set; }

		internal ResponseStatus ResponseStatus { get; set; }

		internal TypeInfo.TypeInfo TypeInfo { get; set; }

		#endregion
	}
}
