/*
 * Code-behind that only loads the button's XAML-defined content.
 */
namespace SolsaVik.Controls
{
    public partial class FlatButton
    {
        public FlatButton()
        {
            this.InitializeComponent();
        }
    }
}
