/*
 * Draggable editor for an ordered list of DrabeRen servers. It works on a private copy of the list
 * given to Source, and it can delete, reorder, add and edit entries. Add and Edit open a
 * ServerEdit on the parent CanvasDrag and disable this list until that form returns. Save hands
 * the edited copy to the Save listeners, while Cancel passes null. As in ServerEdit, only the top
 * 10-unit strip is hit-available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ObdeNix.Data;

namespace ObdeNix.Controls
{
    /// <summary>
    /// ServerList.xaml 的交互逻辑
    /// </summary>
    public partial class ServerList : Draggable
    {
        public ServerList()
        {
            InitializeComponent();
        }

        private ServerEdit serverEdit;
        private CanvasDrag canvas;
        public event ReturnListEvent Save;
        public event ReturnListEvent Cancel;

        public List<DrabeRen> Source
        {
            set
            {
                // Copying the list means edits do not touch the caller's list until Save passes
                // _source back. The getter returns this internal copy.
                _source = new List<DrabeRen>(value);
                serverList.ItemsSource = _source;
            }
            get
            {
                return _source;
            }
        }

        private void RectangleButton_Click_Del(object sender, RoutedEventArgs e)
        {
            if (serverList.SelectedIndex >= 0)
            {
                _source.RemoveAt(serverList.SelectedIndex);
                // List<T> sends no change notifications, so ItemsSource is cleared and set again
                // to make the view show the new contents; the other edits below do the same.
                serverList.ItemsSource = null;
                serverList.ItemsSource = _source;
            }
        }

        public override Boolean IsHitAvailable(Point point)
        {
            if (point.X > 0 && point.X < ActualWidth && point.Y > 0 && point.Y < 10 && base.IsHitAvailable(point)) { return true; }
            return false;
        }

        List<DrabeRen> _source = null;

        private void RectangleButton_Click_Up(object sender, RoutedEventArgs e)
        {
            int index = serverList.SelectedIndex;
            // Reverse over two items swaps neighbours; e.g. index 2 runs Reverse(1, 2), swapping
            // items 1 and 2, and the selection follows to 1.
            if (index > 0) { _source.Reverse(index - 1, 2); serverList.ItemsSource = null; serverList.ItemsSource = _source; serverList.SelectedIndex = index - 1; }
        }

        private void RectangleButton_Click_Down(object sender, RoutedEventArgs e)
        {
            int index = serverList.SelectedIndex;
            // The upper bound stops the last item, which has no neighbour below, from moving.
            if (index >= 0 && index < _source.Count - 1) { _source.Reverse(index, 2); serverList.ItemsSource = null; serverList.ItemsSource = _source; serverList.SelectedIndex = index + 1; }
        }

        private void RectangleButton_Click_Add(object sender, RoutedEventArgs e)
        {
            // The form is only opened when this list sits directly in a CanvasDrag. It is placed
            // 30 units right of and below this list's top-left corner.
            canvas = Parent as CanvasDrag;
            if (canvas != null)
            {
                serverEdit = new ServerEdit();
                serverEdit.IsDraggable = true;
                // ServerEdit's Cancel passes null, so Save1 adds an entry only on Save, and it
                // closes the form either way.
                serverEdit.Cancel += Save1;
                serverEdit.Save += Save1;
                Canvas.SetLeft(serverEdit, Canvas.GetLeft(this) + 30);
                Canvas.SetTop(serverEdit, Canvas.GetTop(this) + 30);
                canvas.Children.Add(serverEdit);
                // Disabling this list while the form is open keeps Del, Up and Down from shifting
                // indices until the form returns.
                IsEnabled = false;
            }
        }

        void Save1(object sender, DrabeRen server)
        {
            if (server != null) { _source.Add(server); serverList.ItemsSource = null; serverList.ItemsSource = _source; }
            canvas.Children.Remove(serverEdit);
            IsEnabled = true;
        }

        private void RectangleButton_Click_Edit(object sender, RoutedEventArgs e)
        {
            canvas = Parent as CanvasDrag;
            // The selected index is kept in a field so Save2 can write the edited server back into
            // the same slot after the form returns.
            editIndex = serverList.SelectedIndex;
            if (canvas != null && editIndex >= 0)
            {
                DrabeRen src = _source[editIndex];
                serverEdit = new ServerEdit();
                serverEdit.SetServer(src);
                serverEdit.IsDraggable = true;
                serverEdit.Cancel += Save2;
                serverEdit.Save += Save2;
                Canvas.SetLeft(serverEdit, Canvas.GetLeft(this) + 30);
                Canvas.SetTop(serverEdit, Canvas.GetTop(this) + 30);
                canvas.Children.Add(serverEdit);
                IsEnabled = false;
            }
        }

        void Save2(object sender, DrabeRen server)
        {
            // A null server means the form was cancelled and the entry stays unchanged. In both
            // cases the form is removed and the list re-enabled.
            if (server != null) { _source[editIndex] = server; serverList.ItemsSource = null; serverList.ItemsSource = _source; }
            canvas.Children.Remove(serverEdit);
            IsEnabled = true;
        }

        int editIndex;

        private void RectangleButton_Click_Cancel(object sender, RoutedEventArgs e)
        {
            if (Cancel != null) { Cancel(this, null); }
        }

        private void RectangleButton_Click_Save(object sender, RoutedEventArgs e)
        {
            if (Save != null) { Save(this, _source); }
        }
    }
}
