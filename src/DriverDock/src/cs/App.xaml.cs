/*
 * Starts the application: it loads the saved settings into a static field that the main window
 * reads and writes, then applies the saved theme and language and logs the process id.
 */
using System.Windows;
using DriverDock.Core;

namespace DriverDock
{
    public partial class App : Application
    {
        internal static AppSettings Settings;
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The settings must be loaded first, because the theme and language steps below read
            // from them.
            Settings = SettingsManager.Load();
            ThemeManager.Apply(Settings.Theme);
            LocManager.Instance.Load(Settings.Language);
            Logger.Log("APP START pid=" + System.Diagnostics.Process.GetCurrentProcess().Id);
        }
    }
}
