namespace Pelredex.TorlaVo
{
	/// <summary>
	/// DomainEnumeration: APITargets
	/// The kinds of component an output port's API may be used from.
	/// </summary>
	[global::System.Flags]
	[global::System.CLSCompliant(true)]
	public enum APITargets
	{
		/// <summary>
		/// Services may use the API.
		/// </summary>
		Service = 1,
		/// <summary>
		/// Applications may use the API.
		/// </summary>
		App = 2,
	}

	/// <summary>
	/// DomainEnumeration: AppTemplate
	/// Whether an application is built on the application template; None leaves it unset.
	/// </summary>
	[global::System.CLSCompliant(true)]
	public enum AppTemplate
	{
		/// <summary>
		/// Not set.
		/// </summary>
		None,
		/// <summary>
		/// The application uses the template.
		/// </summary>
		@true,
		/// <summary>
		/// The application does not use the template.
		/// </summary>
		@false,
	}
}
