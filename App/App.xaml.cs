using System.Threading;
using System.Windows;

namespace solnevo
{
	/// <summary>
	/// The program's start: sets up the shared sections, then opens the main window.
	/// </summary>
	public partial class App : Application
	{
		// held for the process's life: a second start finds it and brings the first forward
		private Mutex _instance;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			Environment_.get();
			var ver = VersionInfo.get();
			if (!ver.RunMultiple)
			{
				_instance = new Mutex(true, "solnevo.App", out bool first);
				if (!first)
				{
					MoveToForeground.DoOnCurrentProcess();
					Shutdown();
					return;
				}
			}

			// the pane's mask drawing and its context menu (dewarp, capture) are settings, off by default
			var pref = Preference.get();
			// the web service's base URL, the program's one argument
			if (e.Args.Length > 0)
				pref.WebServiceUrl = e.Args[0];
			pref.Screen.DoMouseActionHandling = true;
			pref.Screen.UseCameraPaneContextMenu = true;

			var strings = StringTable.get();
			strings.LanguageID = pref.Language;
			strings.build();
			strings.fillTable();
			// the texts under their STR_ keys, for the windows' XAML
			var texts = strings.resource((Language.ID)strings.LanguageID);
			if (texts != null)
				Resources.MergedDictionaries.Add(texts);

			var res = ResourceMap.get();
			res.buildResources();
			res.FnLookUpResource = key => TryFindResource(key);

			if (ver.UseCaptureProtection)
				GlobalKeyHooker.get().acitvateHook();

			// the logger ClipCopyWindow gets through WebLogger.get(WebLoggerType)
			WebLogger logger = ver.WebLoggerType == WEB_LOG_SERVICE_OP.MIVENIX ?
				new MIVENIXWebLogger(pref.WebServiceUrl) : new BTypeWebLogger(pref.WebServiceUrl);
			if (ver.UseWebLog)
			{
				logger.fetchAppVersion(VersionInfo.CURRENT_VER);
				logger.fetchPublicKey();
			}

			MainWindow = new MainWindow();
			MainWindow.Show();

			if (ver.DisplayEULA)
				new EULAViewWindow(MainWindow).ShowDialog();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			if (VersionInfo.get().UseCaptureProtection)
				GlobalKeyHooker.get().deactivateHook();
			base.OnExit(e);
		}
	}
}
