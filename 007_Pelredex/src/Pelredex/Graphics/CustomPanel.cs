namespace Pelredex.Graphics
{
	/// <summary>
	///   Panel which adds and removes elements (as children) on demand.
	/// </summary>
	public abstract class CustomPanel : AbstractPanel
	{
		/// <summary>
		/// No background or children are drawn; derived panels render their own content.
		/// </summary>
		internal override void Draw(IPainter painter)
		{ }
	}
}
