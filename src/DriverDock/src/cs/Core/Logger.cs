/*
 * Appends timestamped lines to a log file in the settings folder, one write at a time under a
 * lock.
 */
using System;
using System.IO;

namespace DriverDock.Core
{
    public static class Logger
    {
        private static readonly object Sync = new object();

        public static string FilePath { get { return Path.Combine(SettingsManager.Folder, "driverdock.log"); } }

        public static void Log(string text)
        {
            lock (Sync)
            {
                // A failure to create the folder or to write is swallowed, so logging never throws
                // into its caller.
                try
                {
                    Directory.CreateDirectory(SettingsManager.Folder);
                    File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
                catch (Exception) { }
            }
        }
    }
}
