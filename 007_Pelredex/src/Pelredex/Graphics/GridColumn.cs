namespace Pelredex.Graphics
{
	/// <summary>
	///   Defines width of grid's column.
	/// </summary>
	public sealed class GridColumn : IGridDefinition
	{
		/// <summary>
		///   Gets and defines relative of grid's width
		/// </summary>
		public RelativeDistance Width
		{
			get { return _width; }
			set { _width = value; }
		}

		// submitting default value
		private RelativeDistance _width = new RelativeDistance();
	}
}
