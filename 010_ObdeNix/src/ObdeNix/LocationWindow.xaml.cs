/*
 * Code-behind for a location window whose handler for the GPS-supported checkbox switches the
 * separate GPS checkbox on or off, keeping it usable only while support is ticked.
 */
namespace ObdeNix
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LocationWindow.xaml
    /// </summary>
    public partial class LocationWindow : Window
    {
        public LocationWindow()
        {
            InitializeComponent();
        }

        private void gpsSupportedCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Copies the checked state into IsEnabled, so ticking the box enables gpsCheckBox and
            // clearing it, if this handler runs then, disables it.
            gpsCheckBox.IsEnabled = gpsSupportedCheckBox.IsChecked.Value;
        }

        private void approximateSupportedCheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void altitudeTextField_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
