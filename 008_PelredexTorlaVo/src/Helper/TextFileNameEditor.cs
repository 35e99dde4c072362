/*
 * A file picker for property grids that opens in a PelredexMobile Library folder under Program
 * Files and offers two component libraries. When the shared CurrentElement is not a Dispatcher, it
 * shows a yes/no message and arms a 50 ms timer. The timer's tick finds the dialog by its title
 * and sends it a close message, so the picker shuts almost as soon as it appears.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo.Helper
{
    public class TextFileNameEditor : FileNameEditor
    {
        /// <summary>
        /// Static, so every editor instance shares it. InitializeDialog reads it once to decide
        /// whether the dialog may stay open.
        /// </summary>
        public static ModelElement CurrentElement { get; set; }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        private const int WmClose = 0x0010;

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private Timer timer = new Timer();

        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            timer.Interval = 50;
            timer.Tick += new EventHandler(timer_Tick);
            Dispatcher currentElement = CurrentElement as Dispatcher;

            base.InitializeDialog(openFileDialog);

            string runningPath = Environment.GetEnvironmentVariable("PROGRAMFILES");
            // The folder is the PROGRAMFILES value followed by PelredexMobile\Library.
            openFileDialog.InitialDirectory = String.Format("{0}\\PelredexMobile\\Library\\", runningPath);
            openFileDialog.Filter = "DispatcherService|DispatcherService.dll|DBService|DBService.dll";
            openFileDialog.Title = "Select a component library";

            if (currentElement == null)
            {
                DialogResult result = MessageBox.Show("Pelredex library is not used in this type of component.", "Form Closing", MessageBoxButtons.YesNo,
                     MessageBoxIcon.Question);
                // Either answer starts the timer. InitializeDialog runs before the dialog is
                // shown, so the tick finds the window already open.
                if (result == DialogResult.Yes || result == DialogResult.No)
                {
                    timer.Start();
                }
            }
            
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // The title must stay identical to the Title set above, or no window is found.
            IntPtr notepadHWND = FindWindow("#32770", "Select a component library");
            SendMessage(notepadHWND, WmClose, IntPtr.Zero, IntPtr.Zero);
            // Stopping the timer here makes each armed timer close the dialog only once.
            timer.Stop();
        }
    }
}
