using Pelredex.Graphics;

namespace Pelredex.GraphicsModel
{
	#region BaseModel
	/// <summary>
	/// Layout state shared by visual models; both directions default to FillParent.
	/// </summary>
	internal abstract class BaseModel
	{
		internal BaseModel() {
			VerticalSizeComputing = PelredexSizeComputing.FillParent;
			HorizontalSizeComputing = PelredexSizeComputing.FillParent;
		}
		/// <summary>
		/// Computes a measured size by the specified size (available size or size
		/// of the parent control). Also <see cref="BaseModel.MeasuredSize"/> property
		/// with computed size is applied.
		/// </summary>
		/// <param name="size">Available size.</param>
		internal abstract void Measure(PelredexSize size);
		internal virtual void Arrange() {}
		/// <summary>
		/// Gets and sets a measured size on visual model.
		/// </summary>
		/// <value>Measured size.</value>
		internal PelredexSize MeasuredSize { get; set; }
		/// <summary>
		/// Gets or sets the position relative to the origin of a Container or
		/// Screen whose center is passed through the Origin property.
		/// </summary>
		internal PelredexPoint Position { get; set; }
		/// <summary>
		/// Gets or sets the margin.
		/// </summary>
		/// <value>The margin.</value>
		internal PelredexThickness Margin { get; set; }
		/// <summary>
		/// Gets or sets the padding.
		/// </summary>
		/// <value>The padding.</value>
		internal PelredexThickness Padding { get; set; }
		/// <summary>
		/// Gets and sets the origin point of the control.
		/// </summary>
		internal PelredexPoint? Origin { get; set; }
		/// <summary>
		/// Gets and sets the size of the control.
		/// </summary>
		internal PelredexSize Size { get; set; }
		/// <summary>
		/// Gets and sets the vertical alignment of the UI control.
		/// </summary>
		internal PelredexVerticalAlignment VerticalAlignment { get; set; }
		/// <summary>
		/// Gets and sets the horizontal alignment of the UI control.
		/// </summary>
		internal PelredexHorizontalAlignment HorizontalAlignment { get; set; }
		/// <summary>
		/// Gets and sets the computing mode of the vertical size.
		/// </summary>
		internal PelredexSizeComputing VerticalSizeComputing { get; set; }
		/// <summary>
		/// Gets and sets the computing mode of the horizontal size.
		/// </summary>
		internal PelredexSizeComputing HorizontalSizeComputing { get; set; }
	}
	#endregion
}
