/*
 * Code-behind that only loads the text box's XAML-defined content.
 */
namespace SolsaVik.Controls
{
    public partial class FlatTextBox
    {
        public FlatTextBox()
        {
            this.InitializeComponent();
        }
    }
}
