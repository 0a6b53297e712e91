/*
 * Applies the WinForms and DevExpress skin settings when constructed, then Initialize loads and
 * refreshes the data and shows the main form; Application.Run on this context keeps the message
 * loop alive until that form closes.
 */
using System;
using System.Windows.Forms;
using DevExpress.LookAndFeel;

using MelmeVex.Model;
using MelmeVex.UI.Forms;

namespace MelmeVex
{
	public class ApplicationContext : System.Windows.Forms.ApplicationContext
	{
		private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		public ApplicationContext()
		{
			Log.Trace("Initializing visual styles...");
			Application.EnableVisualStyles();
			// This setting only takes effect before any window exists, so styling happens here
			// rather than after Initialize creates MainForm.
			Application.SetCompatibleTextRenderingDefault(false);
			DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.BonusSkins).Assembly);
			DevExpress.Skins.SkinManager.EnableFormSkins();
			DevExpress.LookAndFeel.DefaultLookAndFeel lookAndFeel = new DefaultLookAndFeel();
			lookAndFeel.LookAndFeel.UseWindowsXPTheme = false;
			lookAndFeel.LookAndFeel.Style = LookAndFeelStyle.Skin;
			lookAndFeel.LookAndFeel.SkinName = "Sharp Plus";
			Application.ApplicationExit += OnApplicationExit;
		}

		public void Initialize()
		{
			DataContext dataContext = DataContext.Load();
			dataContext.Refresh();

			MainForm = new MainForm()
			{
				DataContext = dataContext
			};
			MainForm.Show();
		}

		private void OnApplicationExit(object sender, EventArgs e)
		{
			Log.Trace("Exiting application...");
		}
	}
}
