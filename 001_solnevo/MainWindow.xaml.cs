using System.Windows;

namespace solnevo
{
	/// <summary>
	/// The main window: creates the clip, its player, panes and views, and opens the other windows.
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set while an alert (licence or expiry) is shown, so that the window's close goes on to it.
		/// </summary>
		public bool ForwardClose { get; set; }

		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
