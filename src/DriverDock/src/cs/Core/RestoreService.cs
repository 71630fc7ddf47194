/*
 * Reads a backup folder's index back into DriverInfo entries, marks those already installed, and
 * reinstalls chosen ones with pnputil from their backed-up INF files. Run needs the Folder field
 * that LoadBackup fills. Each driver is tried on its own: failures are logged and counted, and
 * progress is reported after every one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DriverDock.Core
{
    public class RestoreResult
    {
        public int SuccessCount { get; set; }
        public int ErrorCount { get; set; }
    }

    public static class RestoreService
    {
        public static List<DriverInfo> LoadBackup(string path, out bool found)
        {
            var drivers = new List<DriverInfo>();
            string index = Path.Combine(path, BackupService.IndexFile);
            // found tells the caller whether the folder holds an index at all; without one the
            // list stays empty.
            found = File.Exists(index);
            if (!found) return drivers;
            // The store is scanned once, before the loop, and every entry is compared against that
            // one list.
            List<DriverInfo> installed = DriverEnumerator.Scan();
            foreach (string line in File.ReadAllLines(index))
            {
                string[] f = line.Split('\t');
                // Short or blank lines are skipped rather than failing the whole load.
                if (f.Length < 6) continue;
                var d = new DriverInfo { Folder = f[0], PublishedName = f[1], OriginalName = f[2], Provider = f[3], Version = f[4], Category = f[5] };
                // Installed means the same original INF name, ignoring case, and exactly the same
                // version text.
                d.Installed = installed.Any(i => string.Equals(i.OriginalName, d.OriginalName, StringComparison.OrdinalIgnoreCase) && i.Version == d.Version);
                d.DisplayName = d.Installed ? d.BaseDisplayName + " " + LocManager.Instance["lbl_installed"] : d.BaseDisplayName;
                drivers.Add(d);
            }
            return drivers;
        }

        public static RestoreResult Run(List<DriverInfo> selected, string root, Action<ProgressInfo> progress)
        {
            var result = new RestoreResult();
            for (int i = 0; i < selected.Count; i++)
            {
                DriverInfo d = selected[i];
                try
                {
                    string output;
                    // The INF path is root/Folder/OriginalName, such as backup/oem2/rtkaud.inf; a
                    // deleted INF makes pnputil fail and counts as an error.
                    string inf = Path.Combine(Path.Combine(root, d.Folder), d.OriginalName);
                    int code = DriverEnumerator.RunPnputil("/add-driver \"" + inf + "\" /install", out output);
                    // Exit codes 0 and 3010 both count as success; any other code is thrown with
                    // pnputil's output for the log.
                    if (code != 0 && code != 3010) throw new Exception("pnputil exit " + code + ": " + output.Trim());
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    Logger.Log("RESTORE ERROR " + d.OriginalName + " " + ex.Message);
                    result.ErrorCount++;
                }
                progress(new ProgressInfo { Done = i + 1, Total = selected.Count, CurrentName = d.BaseDisplayName });
            }
            return result;
        }
    }
}
