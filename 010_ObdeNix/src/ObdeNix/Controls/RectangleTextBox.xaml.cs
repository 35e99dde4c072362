/*
 * TextBox subclass with no logic of its own; the constructor only loads its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObdeNix.Controls
{
    /// <summary>
    /// RectangleTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class RectangleTextBox : TextBox
    {
        public RectangleTextBox()
        {
            InitializeComponent();
        }
    }
}
