/*
 * Shows an editable copy of a server list and hands it back through the Save or Cancel event. Add
 * and Edit open a ServerEditWindow, disable this window until the child reports back, and pass
 * activation on to the child. When the child saves, the entry is added to or replaced in the copy,
 * and this window then saves and closes at once. When the child is cancelled, this window is
 * simply re-enabled. Deletions change only the copy until Save runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ObdeNix.Data;

namespace ObdeNix
{
	/// <summary>
	/// Interaction logic for ServerListEditWindow.xaml
	/// </summary>
	public partial class ServerListEditWindow : Window
	{
		private Window _modalWindow;
		List<DrabeRen> _source;
		int editIndex;
		bool _closing;

		public ServerListEditWindow()
		{
			InitializeComponent();
		}

		public event Action<object, List<DrabeRen>, int> Save;
		public event Action<object, List<DrabeRen>, int> Cancel;

		public List<DrabeRen> Source
		{
			get { return _source; }
			set 
			{
				// The list is copied, so Add, Edit and Delete do not change the caller's list
				// unless the caller takes the one passed with Save.
				_source = new List<DrabeRen>(value);
				serverList.ItemsSource = _source;
			}
		}

		public int SelectedIndex
		{
			get { return serverList.SelectedIndex; }
			set { serverList.SelectedIndex = value; }
		}

		private void RectangleButton_Click_Del(object sender, RoutedEventArgs e)
		{
			if( serverList.SelectedIndex >= 0 )
			{ 
				_source.RemoveAt(serverList.SelectedIndex);
				
				// Clearing and then resetting ItemsSource makes the list control redraw, because a
				// List<T> raises no change notifications.
				serverList.ItemsSource = null;
				serverList.ItemsSource = _source;

			}
		}

		private void RectangleButton_Click_Add(object sender, RoutedEventArgs e)
		{
			ServerEditWindow win = new ServerEditWindow();
			win.Cancel += Save1;
			win.Save += Save1;
			win.Left = Left + 30;
			win.Top = Top + 30;
			win.Show();
			// The child window is shown non-modally. Disabling this window and keeping
			// _modalWindow gives modal-like behaviour, and OnActivated passes activation on to the
			// child.
			this.IsEnabled = false;
			_modalWindow = win;
		}

		private void Save1(object sender, DrabeRen server)
		{
			if (server != null)
			{
				_source.Add(server);
				serverList.Items.Refresh();
				serverList.SelectedIndex = serverList.Items.Count - 1;
				// A successful add ends the whole edit session: the new entry is selected, and the
				// list is saved and closed with it.
				RectangleButton_Click_Save(null, null);
			}
			else
			{
				_modalWindow = null;
				this.IsEnabled = true;
			}
		}

		private void RectangleButton_Click_Edit(object sender, RoutedEventArgs e)
		{
			// The index is kept in a field because Save2 runs later, when the child window
			// finishes, and it must replace the same entry.
			editIndex = serverList.SelectedIndex;

			if (editIndex >= 0)
			{
				DrabeRen server = _source[editIndex];
				ServerEditWindow win = new ServerEditWindow();
				win.SetServer(server);
				win.Cancel += Save2;
				win.Save += Save2;
				win.Left = Left + 30;
				win.Top = Top + 30;
				win.Show();
				this.IsEnabled = false;
				_modalWindow = win;
			}
		}

		private void Save2(object sender, DrabeRen server)
		{
			if (server != null)
			{
				_source[editIndex] = server;
				serverList.Items.Refresh();
				serverList.SelectedIndex = editIndex;
				RectangleButton_Click_Save(null, null);
			}
			else
			{
				_modalWindow = null;
				this.IsEnabled = true;
			}
		}

		private void RectangleButton_Click_Cancel(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void RectangleButton_Click_Save(object sender, RoutedEventArgs e)
		{
			_closing = true;
			if (Save != null)
			{
				Save(this, _source, serverList.SelectedIndex);
			}
			Close();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			if (_modalWindow != null)
			{ 
				_modalWindow.Activate();
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			// Any close not started by the save handler reports Cancel with a null list and the
			// current selection.
			if (_closing == false && Cancel != null)
			{
				Cancel(this, null, serverList.SelectedIndex);
			}
		}
	}
}
