/*
 * Sends the barcode text the user entered back as the result of a pending function, by firing a
 * "Function Return" event through GlobalEvents. Each of the two text boxes is packed as a 2-byte
 * little-endian count of UTF-16 characters followed by its UTF-16 bytes. For example, "AB" and ""
 * give 8 bytes: 2,0, then the four bytes of "AB", then 0,0.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ObdeNix.Data;
using ObdeNix.PelredexFunctions;

namespace ObdeNix {
    /// <summary>
    /// Interaction logic for BarcodeWindow.xaml
    /// </summary>
    public partial class BarcodeWindow : Window {
        private PelredexFunctionBarcode _currentFunction = null;
        public BarcodeWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// The Closing handler is attached only here, so a window built with the parameterless
        /// constructor never reports a result.
        /// </summary>
        public BarcodeWindow(PelredexFunctionBarcode function) : this() {
            this._currentFunction = function;
            this.Closing += BarcodeWindow_Closing;
        }

        /// <summary>
        /// Closing the window any way other than the button reports the typed data with a Failed
        /// result.
        /// </summary>
        void BarcodeWindow_Closing(object sender, CancelEventArgs e) {
            if (_currentFunction != null) {
                ushort len1 = (ushort)(mainTextBox.Text.Length);
                byte[] data1 = Encoding.Unicode.GetBytes(mainTextBox.Text);

                ushort len2 = (ushort)(additionalTextBox.Text.Length);
                byte[] data2 = Encoding.Unicode.GetBytes(additionalTextBox.Text);

                byte[] rawData = new byte[(len1 + len2) * 2 + 4];
                rawData[0] = (byte)len1;
                rawData[1] = (byte)(len1 >> 8);
                Array.Copy(data1, 0, rawData, 2, len1 * 2);
                rawData[len1 * 2 + 2] = (byte)len2;
                rawData[len1 * 2 + 3] = (byte)(len2 >> 8);
                Array.Copy(data2, 0, rawData, len1 * 2 + 4, len2 * 2);

                FunctionResultEventArgs e1 = new FunctionResultEventArgs();
                e1.Function = _currentFunction;
                e1.FunctionResult = PelredexFunctionResult.Failed;
                e1.Data = new RawData(rawData, 0, (ushort)rawData.Length);

                GlobalEvents.FireEvent("Function Return", e1);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            ushort len1 = (ushort)(mainTextBox.Text.Length);
            byte[] data1 = Encoding.Unicode.GetBytes(mainTextBox.Text);

            ushort len2 = (ushort)(additionalTextBox.Text.Length);
            byte[] data2 = Encoding.Unicode.GetBytes(additionalTextBox.Text);

            byte[] rawData = new byte[(len1 + len2) * 2 + 4];
            rawData[0] = (byte)len1;
            rawData[1] = (byte)(len1 >> 8);
            Array.Copy(data1, 0, rawData, 2, len1 * 2);
            rawData[len1 * 2 + 2] = (byte)len2;
            rawData[len1 * 2 + 3] = (byte)(len2 >> 8);
            Array.Copy(data2, 0, rawData, len1 * 2 + 4, len2 * 2);

            FunctionResultEventArgs e1 = new FunctionResultEventArgs();
            e1.Function = _currentFunction;
            e1.FunctionResult = PelredexFunctionResult.OK;
            e1.Data = new RawData(rawData, 0, (ushort)rawData.Length);

            GlobalEvents.FireEvent("Function Return", e1);

            // Clearing the function before Close makes the Closing handler skip its Failed report,
            // so only the OK result is sent.
            this._currentFunction = null;
            this.Close();
        }
    }
}
