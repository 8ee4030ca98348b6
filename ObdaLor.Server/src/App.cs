using System;
using System.Windows;

using ObdaLor.Api;

namespace ObdaLor.Server
{
	/// <summary>
	/// The program's start: one TiaraServerManager, started before the main window opens and
	/// stopped when it closes.
	/// </summary>
	public class App : Application
	{
		[STAThread]
		public static void Main()
		{
			// Hooks the resolution of embedded libraries before the manager is created.
			TiaraServerManager.Bootstrapper();
			var serverManager = new TiaraServerManager();
			serverManager.Start();
			new App { ShutdownMode = ShutdownMode.OnMainWindowClose }.Run(new MainWindow(serverManager));
		}
	}
}
