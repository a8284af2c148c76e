using System.Windows;

namespace solnevo
{
	/// <summary>
	/// The program's start: sets up the shared sections, then opens the main window.
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			MainWindow = new MainWindow();
			MainWindow.Show();
		}
	}
}
