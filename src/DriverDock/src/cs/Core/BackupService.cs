/*
 * Exports each chosen driver package with pnputil into its own subfolder under a destination, then
 * writes a tab-separated index of the exported ones that RestoreService.LoadBackup reads back.
 * Each package is tried on its own: a failure is logged and counted, and the loop goes on. The
 * caller's progress callback runs once per driver, after success or failure alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DriverDock.Core
{
    public class ProgressInfo
    {
        public int Done { get; set; }
        public int Total { get; set; }
        public string CurrentName { get; set; }
    }

    public class BackupResult
    {
        public int SuccessCount { get; set; }
        public int ErrorCount { get; set; }
        public string Destination { get; set; }
    }

    public static class BackupService
    {
        // Written into each backup folder, one line a driver: folder, published, original INF name, provider, version, category.
        public const string IndexFile = "drivers.txt";

        /// <summary>
        /// Drops control characters and every character in the literal list, then trims, so
        /// "PC-1&lt;&gt;:\t 2024 " gives "PC-1 2024".
        /// </summary>
        public static string SanitizeName(string name)
        {
            return new string(name.Where(c => !char.IsControl(c) && "<>:\"/\\|?*".IndexOf(c) < 0).ToArray()).Trim();
        }

        public static BackupResult Run(List<DriverInfo> selected, string dest, Action<ProgressInfo> progress)
        {
            var result = new BackupResult { Destination = dest };
            var index = new List<string>();
            Directory.CreateDirectory(dest);
            for (int i = 0; i < selected.Count; i++)
            {
                DriverInfo d = selected[i];
                // The subfolder is the published name without its extension, so oem7.inf is
                // exported into oem7.
                string folder = Path.GetFileNameWithoutExtension(d.PublishedName);
                try
                {
                    string output;
                    string target = Path.Combine(dest, folder);
                    Directory.CreateDirectory(target);
                    int code = DriverEnumerator.RunPnputil("/export-driver " + d.PublishedName + " \"" + target + "\"", out output);
                    // A non-zero exit becomes an exception, so the catch below logs and counts it
                    // like any other failure.
                    if (code != 0) throw new Exception("pnputil exit " + code + ": " + output.Trim());
                    // Only successful exports are indexed, and the field order must match the
                    // split in RestoreService.LoadBackup.
                    index.Add(string.Join("\t", folder, d.PublishedName, d.OriginalName, d.Provider, d.Version, d.Category));
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    Logger.Log("BACKUP ERROR " + d.PublishedName + " " + ex.Message);
                    result.ErrorCount++;
                }
                progress(new ProgressInfo { Done = i + 1, Total = selected.Count, CurrentName = d.BaseDisplayName });
            }
            // The index is written once, after the loop, and replaces any earlier index in dest.
            File.WriteAllLines(Path.Combine(dest, IndexFile), index);
            return result;
        }
    }
}
