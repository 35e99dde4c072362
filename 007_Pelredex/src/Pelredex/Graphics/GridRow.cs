namespace Pelredex.Graphics
{
	/// <summary>
	///   Defines height of grid's row.
	/// </summary>
	public sealed class GridRow : IGridDefinition
	{
		/// <summary>
		///   Gets and defines relative height of grid's row
		/// </summary>
		public RelativeDistance Height
		{
			get { return _height; }
			set { _height = value; }
		}

		// submitting default value
		private RelativeDistance _height = new RelativeDistance();
	}
}
