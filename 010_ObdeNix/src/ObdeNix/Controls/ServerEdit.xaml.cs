/*
 * Draggable form for one server entry: SetServer fills the name, IP and port fields from a
 * DrabeRen. Save validates them and raises Save with a new DrabeRen. Cancel raises Cancel with
 * null, so a listener can use one handler for both events and tell them apart by the null. The IP
 * and port are each optional, behind a check label, and a value of 0 means "not set" in both
 * directions. Only a 10-unit strip along the top edge is reported as hit-available.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObdeNix.Data;
using System.Net;
using System.Net.Sockets;

namespace ObdeNix.Controls
{
    /// <summary>
    /// ServerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class ServerEdit : Draggable
    {
        public ServerEdit()
        {
            InitializeComponent();
        }

        public event ReturnEvent Cancel;
        public event ReturnEvent Save;

        private void RectangleButton_Click_Cancel(object sender, RoutedEventArgs e)
        {
            if (Cancel != null) { Cancel(this, null); }
        }

        private void RectangleButton_Click_Save(object sender, RoutedEventArgs e)
        {
            // Labels are reset to black on every attempt, so a red mark only remains for a field
            // that fails again.
            ipLabel.Foreground = new SolidColorBrush(Colors.Black);
            portLabel.Foreground = new SolidColorBrush(Colors.Black);
            string name = nameTextBox.Text;
            UInt32 ip = 0;
            UInt16 port = 0;
            IPAddress a;
            bool valid = true;
            if (ipLabel.IsChecked.Value)
            {
                if (IPAddress.TryParse(ipTextBox.Text, out a) && a.AddressFamily == AddressFamily.InterNetwork)
                {
                    byte[] bytes = a.GetAddressBytes();
                    ip = 0;
                    foreach (byte b in bytes.Reverse())
                    {
                        ip = (ip << 8) | b;
                    }
                }
                else
                {
                    ipLabel.Foreground = new SolidColorBrush(Colors.Red);
                    valid = false;
                }
            }
            else
            {
                ip = 0;
            }
            if (portLabel.IsChecked.Value)
            {
                // UInt16 limits the port to 0–65535. A checked "0" is saved as 0, which SetServer
                // treats as no port.
                if (!UInt16.TryParse(portTextBox.Text, out port))
                {
                    portLabel.Foreground = new SolidColorBrush(Colors.Red);
                    valid = false;
                }
            }
            else
            {
                port = 0;
            }
            if (valid)
            {
                // A DrabeRen is built only when every checked field parsed, so a failed save
                // raises no event and leaves the form open.
                DrabeRen result = new DrabeRen() { ServerName = name, IP = ip, Port = port };
                if (Save != null) { Save(this, result); }
            }
        }

        public override Boolean IsHitAvailable(Point point)
        {
            // True only strictly inside the width and the top 10 units, and only where the base
            // test also agrees.
            if (point.X > 0 && point.X < ActualWidth && point.Y > 0 && point.Y < 10 && base.IsHitAvailable(point)) { return true; }
            return false;
        }

        public void SetServer(DrabeRen server)
        {
            nameTextBox.Text = server.ServerName;
            // A zero IP or port unchecks its label and empties the box, mirroring how Save stores
            // unchecked fields.
            if (server.IP == 0) { ipLabel.IsChecked = false; ipTextBox.Text = ""; }
            else { ipLabel.IsChecked = true; ipTextBox.Text = new IPAddress(server.IP).ToString(); }
            if (server.Port == 0) { portLabel.IsChecked = false; portTextBox.Text = ""; }
            else { portLabel.IsChecked = true; portTextBox.Text = server.Port.ToString(); }
        }

        private void ipLabel_Checked_1(object sender, RoutedEventArgs e)
        {
            // The null check covers Checked firing while InitializeComponent is still loading the
            // XAML, before ipTextBox is assigned.
            if (ipTextBox != null)
            {
                ipTextBox.IsEnabled = true;
            }
        }

        private void ipLabel_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (ipTextBox != null)
            {
                ipTextBox.IsEnabled = false;
            }
        }

        private void portLabel_Checked_1(object sender, RoutedEventArgs e)
        {
            if (portTextBox != null)
            {
                portTextBox.IsEnabled = true;
            }
        }

        private void portLabel_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (portTextBox != null)
            {
                portTextBox.IsEnabled = false;
            }
        }
    }
}
