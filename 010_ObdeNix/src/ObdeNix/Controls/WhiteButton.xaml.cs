using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls {
	/// <summary>
	/// A Button that has white text by default (but can be changed). 
    /// Default style is that no border can be seen. 
	/// </summary>
	/// <remarks>This does not perform any custom function.</remarks>
	public partial class WhiteButton : Button {
		/// <summary>
		/// Constructor
		/// </summary>
		public WhiteButton() {
			// All of the look comes from the XAML, so no code is needed beyond loading it.
			this.InitializeComponent();

		}
	}
}
