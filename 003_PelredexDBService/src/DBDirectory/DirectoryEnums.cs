namespace Pelredex.DBService.DBDirectory
{
	using DBAPIObjects;
	using DBAttributes;
	using DBController;
	using TypeInfo;

	/// <summary>
	/// Response status.
	/// <para/>
	/// Used to indicate the status of a response to client request.
	/// </summary>
	enum ResponseStatus
	{
		/// <summary>
		/// None is the default value, so an unset status reads as neither OK nor Failed.
		/// </summary>
		None,
		OK,
		Failed
	}

	/// <summary>
	/// Request type.
	/// <para/>
	/// Used to indicate the type of a request to DB directory.
	/// </summary>
	enum MessageType
	{
		/// <summary>
		/// Values follow member order, so new kinds belong at the end.
		/// </summary>
		SaveTypeInfo,
		GetTypeInfo,
		UpdateTypeInfo
	}
}
