/*
 * Dialog that collects a new client's name, UI mode, size, color scheme and numeric ID, and
 * reports the outcome through one of two events. OK raises NewClientAdded and Cancel raises
 * NewClientCanceled; closing the window any other way also raises NewClientCanceled, through
 * OnClosing. Type, scheme and size choices are kept in static fields, so the next dialog opens
 * with the last confirmed choices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ObdeNix.Controls;
using Pelredex.GraphicsModel;

namespace ObdeNix
{
	/// <summary>
	/// Payload of both events; the cancel event always receives one shared instance holding default
	/// values.
	/// </summary>
	public class NewClientEventArgs : EventArgs
	{
        public string Name
        {
            get;
            set;
        }

        public PelredexUIMode UIMode
        {
            get;
            set;
        }

        internal PelredexSize Size
        {
            get;
            set;
        }

        public PelredexUIColorScheme ColorScheme
        {
            get;
            set;
        }

        public uint ClientID
        {
            get;
            set;
        }
    }

	/// <summary>
	/// Interaction logic for NewClientWindow.xaml
	/// </summary>
	public partial class NewClientWindow : Window
	{
        /// <summary>
        /// Index positions matter: okButton_Click maps index 0 to Basic or Dark and any other index
        /// to NativeBasic or Light.
        /// </summary>
        static List<string> _typeList = new List<string>{"Basic", "Native-Basic"};
        static List<string> _uiModeList = new List<string>{"Dark", "Light"};
        /// <summary>
        /// Shared by all instances and updated only on OK, so a canceled dialog leaves them
        /// unchanged.
        /// </summary>
        static int _selectedType = 1;
        static int _selectedUIMode = 0;
        static int _selectedSize = 0;

        List<PelredexSize> _sizeList;

        static NewClientEventArgs _emptyArgs = new NewClientEventArgs();
        bool _closing = false;

        public event Action<object, NewClientEventArgs> NewClientAdded;
        public event Action<object, NewClientEventArgs> NewClientCanceled;

        internal NewClientWindow(string name, List<PelredexSize> sizeList, uint clientId)
		{
            InitializeComponent();

            nameTextBox.Text = name;
            typeComboBox.ItemsSource = _typeList;
            typeComboBox.SelectedIndex = _selectedType;
            sizeComboBox.ItemsSource = sizeList;
            // A remembered size index beyond the new list falls back to the first entry.
            if(_selectedSize < sizeList.Count)
                sizeComboBox.SelectedIndex = _selectedSize;
            else
                sizeComboBox.SelectedIndex = 0;
            _sizeList = sizeList;
            uiSchemeComboBox.ItemsSource = _uiModeList;
            uiSchemeComboBox.SelectedIndex = _selectedUIMode;
            idTextBox.Text = clientId.ToString();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            uint id;
            // A non-numeric or out-of-range ID just returns, leaving the dialog open with no event
            // raised.
            if(!uint.TryParse(idTextBox.Text, out id))
                return;
            _selectedType = typeComboBox.SelectedIndex;
            _selectedUIMode = uiSchemeComboBox.SelectedIndex;
            _selectedSize = sizeComboBox.SelectedIndex;

            if(NewClientAdded != null)
                NewClientAdded(
                    this, 
                    new NewClientEventArgs { 
                        Name = nameTextBox.Text,
                        UIMode = (PelredexUIMode)(typeComboBox.SelectedIndex == 0 ? 
                        PelredexUIMode.Basic : PelredexUIMode.NativeBasic),
                        Size = _sizeList.ElementAt(sizeComboBox.SelectedIndex),
                        ColorScheme = (PelredexUIColorScheme)(uiSchemeComboBox.SelectedIndex == 0 ?
                        PelredexUIColorScheme.Dark : PelredexUIColorScheme.Light),
                        ClientID = id
                    });
            // Set before Close so OnClosing knows the outcome was already reported and does not
            // also raise NewClientCanceled.
            _closing = true;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if(NewClientCanceled != null)
                NewClientCanceled(this, _emptyArgs);
            _closing = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Only closings not started by the OK or Cancel buttons, such as the title bar close,
            // report a cancel here.
            if(!_closing)
            {
                if(NewClientCanceled != null)
                    NewClientCanceled(this, _emptyArgs);
            }
        }
    }
}
