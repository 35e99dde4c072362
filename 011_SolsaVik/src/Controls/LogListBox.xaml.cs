/*
 * List box whose ScrollToBottom looks up the template part named ScrollViewer and scrolls it so
 * the last item shows.
 */
using System.Windows.Controls;

namespace SolsaVik.Controls
{
    public partial class LogListBox
    {
        public LogListBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Auto scroll to bottom
        /// </summary>
        public void ScrollToBottom()
        {

            ScrollViewer scroller = this.GetTemplateChild("ScrollViewer") as ScrollViewer;
            scroller.ScrollToBottom();
        }
    }
}
