using System;
using System.Linq;
using System.Windows;

namespace ObdeNix {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		//Raw strings from Args
		string[] _args;

		/// <summary>
		/// Broadcasts "Exit" through GlobalEvents so listeners can react when the application shuts
		/// down.
		/// </summary>
		private void Application_Exit(object sender, ExitEventArgs e) {
			Console.WriteLine("Exit");
			GlobalEvents.FireEvent("Exit", new EventArgs());
		}

		/// <summary>
		/// When the application is intialized, this function will run and store the parameters from
		/// the command-line.
		/// </summary>
		/// <param name="e">The event arguments</param>
		protected override void OnStartup(StartupEventArgs e) {
			base.OnStartup(e);
			// Args is null until startup has run; after that it holds the command-line strings
			// unchanged.
			_args = e.Args;
		}

		#region Public Properties

		/// <summary>
		/// The Raw string arguments.
		/// </summary>
		public string[] Args {
			get {
				return this._args;
			}
		}

		#endregion
		
	}

}
