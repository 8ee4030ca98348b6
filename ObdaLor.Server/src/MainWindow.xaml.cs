using System;
using System.Windows;

using ObdaLor.Api;

namespace ObdaLor.Server
{
	public partial class MainWindow
	{
		private readonly TiaraServerManager serverManager;

		public MainWindow(TiaraServerManager serverManager)
		{
			InitializeComponent();
			this.serverManager = serverManager;
		}

		/// <summary>
		/// Each button's Tag names the window it opens; every window takes the started manager.
		/// </summary>
		private void WindowButton_OnClick(object sender, RoutedEventArgs e)
		{
			var windowType = (Type) ((FrameworkElement) e.OriginalSource).Tag;
			((Window) Activator.CreateInstance(windowType, serverManager)).Show();
		}

		protected override void OnClosed(EventArgs e)
		{
			serverManager.Stop();
			serverManager.Dispose();
			base.OnClosed(e);
		}
	}
}
