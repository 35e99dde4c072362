/*
 * Code-behind that only loads the combo box's XAML-defined content.
 */
namespace SolsaVik.Controls
{
    public partial class FlatComboBox
    {
        public FlatComboBox()
        {
            this.InitializeComponent();
        }
    }
}
