/*
 * Starts the application: applies an optional culture, installs global exception handlers, sets
 * the shared title and icon, then builds and initializes the application context before running
 * its message loop.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MelmeVex.Exceptions;
using MelmeVex.Model;

namespace MelmeVex
{
	static class Program
	{
		private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// An empty setting keeps the system culture.
			if (!string.IsNullOrEmpty(AppSettings.Culture))
			{
				System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo(AppSettings.Culture);
				Thread.CurrentThread.CurrentCulture = customCulture;
				Thread.CurrentThread.CurrentUICulture = customCulture;
			}

			Log.Trace("Initializing exception handlers...");
			Runtime.ExceptionHandler = new ExceptionHandler();
			// Routes UI-thread exceptions to ThreadException instead of the default dialog; other
			// threads fall to the domain handler.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += Runtime.ExceptionHandler.HandleThreadException;
			AppDomain.CurrentDomain.UnhandledException += Runtime.ExceptionHandler.HandleDomainException;

			Log.Trace("Initializing application context...");
			Runtime.ApplicationTitle = string.Format("MelmeVex {0}", Assembly.GetExecutingAssembly().GetName().Version);
			Runtime.ApplicationIcon = Properties.Resources.AppIcon;
			Runtime.ApplicationContext = new ApplicationContext();
			Runtime.ApplicationContext.Initialize();
			Application.Run(Runtime.ApplicationContext);
		}
	}
}
