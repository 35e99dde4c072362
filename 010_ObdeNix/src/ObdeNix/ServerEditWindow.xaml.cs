/*
 * Edits one server entry in a dialog with a name box and three optional fields (IP, port and
 * certificate id), each turned on by its check box. Save validates only the checked fields. A
 * field that fails has its label turned red, and the window stays open. On success the window
 * raises Save with a new DrabeRen and closes. Any other way of closing raises Cancel with a null
 * server. SetServer fills the form and treats a zero value as an unset field, which is the value
 * Save stores for an unchecked one.
 */
using System;
using System.Net;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ObdeNix.Data;

namespace ObdeNix
{
	/// <summary>
	/// Interaction logic for ServerEditWindow.xaml
	/// </summary>
	public partial class ServerEditWindow : Window
	{
		/// <summary>
		/// Set only on a successful save, so that OnClosing does not also raise Cancel.
		/// </summary>
		bool _closing;

		public ServerEditWindow()
		{
			InitializeComponent();
		}

		public event Action<object, DrabeRen> Cancel;
		public event Action<object, DrabeRen> Save;

		private void RectangleButton_Click_Cancel(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void RectangleButton_Click_Save(object sender, RoutedEventArgs e)
		{
			// Labels are reset to black first, so a field that has been corrected since the last
			// attempt no longer shows red.
			ipLabel.Foreground = new SolidColorBrush(Colors.Black);
			portLabel.Foreground = new SolidColorBrush(Colors.Black);
			certLabel.Foreground = new SolidColorBrush(Colors.Black);

			string name = nameTextBox.Text;

			UInt32 ip = 0;
			UInt16 port = 0;
			UInt32 cid = 1;

			bool ok = true;

			if (ipLabel.IsChecked == true)
			{
				IPAddress newIp;
				// Only IPv4 text is accepted; an IPv6 address can parse but is rejected here.
				if (IPAddress.TryParse(ipTextBox.Text, out newIp) &&
					newIp.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					byte[] a = newIp.GetAddressBytes();
					
					ip = 0;
					foreach(byte b in a.Reverse())
					{ 
						ip = (ip<<8)|b;
					}
 
				}
				else
				{
					ipLabel.Foreground = new SolidColorBrush(Colors.Red);
					ok = false;
				}

			}
			else
			{ 
				ip = 0;
			}


			if (portLabel.IsChecked == true)
			{
				// TryParse fails on non-numeric text or on values outside 0 to 65535, and it sets
				// port to 0 when it fails.
				if (UInt16.TryParse(portTextBox.Text, out port) == false)
				{
					portLabel.Foreground = new SolidColorBrush(Colors.Red);
					ok = false;
				}
			}
			else
			{ 
				port = 0;
			}

			if (certLabel.IsChecked == true)
			{
				// The starting value of 1 never reaches the result: TryParse overwrites cid, and
				// an unchecked box sets cid to 0.
				if (UInt32.TryParse(certTextBox.Text, out cid) == false)
				{
					certLabel.Foreground = new SolidColorBrush(Colors.Red);
					ok = false;
				}
			}
			else 
			{ 
				cid = 0;
			}

			if (ok)
			{
				DrabeRen server = new DrabeRen
				{
					ServerName = name,
					IP = ip,
					Port = port,
					CertificateId = cid
				};


				if (Save != null)
				{
					Save(this, server);
				}
				_closing = true;
				Close();
			}

		}

		/// <summary>
		/// Cancel is raised with a null server so that subscribers can tell it apart from a save.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			if (_closing == false && Cancel != null)
			{
				Cancel(this, null);
			}
		}

		public void SetServer(DrabeRen server)
		{
			nameTextBox.Text = server.ServerName;
			if (server.IP == 0)
			{
				ipLabel.IsChecked = false;
				ipTextBox.Text = "";
			}
			else
			{
				ipLabel.IsChecked = true;
				// This reverses the byte folding in the save handler, so a stored address shows as
				// the same dotted text.
				ipTextBox.Text = (new IPAddress(server.IP)).ToString();
			}

			if (server.Port == 0)
			{
				portLabel.IsChecked = false;
				portTextBox.Text = "";
			}
			else
			{
				portLabel.IsChecked = true;
				portTextBox.Text = server.Port.ToString();
			}

			if (server.CertificateId == 0)
			{
				certLabel.IsChecked = false;
				certTextBox.Text = "";
			}
			else
			{
				certLabel.IsChecked = true;
				certTextBox.Text = server.CertificateId.ToString();
			}
		}

		/// <summary>
		/// The text box field can still be null if a check box event fires during
		/// InitializeComponent, before the box has been connected.
		/// </summary>
		private void ipLabel_Checked_1(object sender, RoutedEventArgs e)
		{
			if (ipTextBox != null) ipTextBox.IsEnabled = true;
		}

		private void ipLabel_Unchecked_1(object sender, RoutedEventArgs e)
		{
			if (ipTextBox != null) ipTextBox.IsEnabled = false;
		}

		private void portLabel_Checked_1(object sender, RoutedEventArgs e)
		{
			if (portTextBox != null) portTextBox.IsEnabled = true;
		}

		private void portLabel_Unchecked_1(object sender, RoutedEventArgs e)
		{
			if (portTextBox != null) portTextBox.IsEnabled = false;
		}

		private void certLabel_Checked_1(object sender, RoutedEventArgs e)
		{
			if (certTextBox != null) certTextBox.IsEnabled = true;
		}

		private void certLabel_Unchecked_1(object sender, RoutedEventArgs e)
		{
			if (certTextBox != null) certTextBox.IsEnabled = false;
		}
	}
}
