/*
 * Runs pnputil to list the driver store and turns its text output into DriverInfo objects, one for
 * each block that holds both an oemN.inf name and a class GUID. RunPnputil is shared with the
 * backup and restore services, which pass their own arguments. If pnputil cannot be started, Scan
 * logs the error and returns an empty list; otherwise the output is parsed whatever the exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace DriverDock.Core
{
    public static class DriverEnumerator
    {
        /// <summary>
        /// Class GUIDs are matched ignoring case, and a GUID not listed here gets the category
        /// "other".
        /// </summary>
        private static readonly Dictionary<string, string> Categories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "{4d36e968-e325-11ce-bfc1-08002be10318}", "display" },
            { "{4d36e96c-e325-11ce-bfc1-08002be10318}", "audio" },
            { "{4d36e972-e325-11ce-bfc1-08002be10318}", "net" },
            { "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}", "bt" }
        };

        public static List<DriverInfo> Scan()
        {
            string output;
            try
            {
                RunPnputil("/enum-drivers", out output);
            }
            catch (Exception ex)
            {
                Logger.Log("SCAN ERROR " + ex.Message);
                return new List<DriverInfo>();
            }
            return Parse(output);
        }

        // pnputil translates its labels, so a block is read by its values: the oemN.inf name and the
        // class GUID are the same in every language, and the other fields stand in a fixed order around them
        // (Published Name, Original Name, Provider Name, Class Name, Class GUID, Driver Version, Signer Name).
        internal static List<DriverInfo> Parse(string output)
        {
            var drivers = new List<DriverInfo>();
            // Carriage returns are removed first so CRLF output splits too; a blank line, even one
            // holding spaces, separates blocks.
            foreach (string block in Regex.Split(output.Replace("\r", ""), @"\n\s*\n"))
            {
                var values = new List<string>();
                foreach (string line in block.Split('\n'))
                {
                    int colon = line.IndexOf(':');
                    // Only the text after the first colon is kept, so a line with no colon, such
                    // as a header, adds no value.
                    if (colon >= 0) values.Add(line.Substring(colon + 1).Trim());
                }
                int name = values.FindIndex(v => Regex.IsMatch(v, @"^oem\d+\.inf$", RegexOptions.IgnoreCase));
                int guid = values.FindIndex(v => Regex.IsMatch(v, @"^\{[0-9a-fA-F-]{36}\}$"));
                // Blocks missing either anchor, or too short to hold Provider two after the name
                // or Version one after the GUID, are skipped. For the values oem7.inf, e1d.inf,
                // provider, class name, GUID, version, signer, name is 0 and guid is 4, so
                // Provider is values[2] and Version is values[5].
                if (name < 0 || guid < 0 || name + 2 >= values.Count || guid + 1 >= values.Count) continue;
                string category;
                var d = new DriverInfo
                {
                    PublishedName = values[name],
                    OriginalName = values[name + 1],
                    Provider = values[name + 2],
                    Version = values[guid + 1],
                    Category = Categories.TryGetValue(values[guid], out category) ? category : "other"
                };
                // DisplayName is a stored field rather than a computed one, so it is filled here
                // from the base text.
                d.DisplayName = d.BaseDisplayName;
                drivers.Add(d);
            }
            return drivers;
        }

        internal static int RunPnputil(string arguments, out string output)
        {
            var info = new ProcessStartInfo("pnputil", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                // Standard output is read to its end before WaitForExit, so a full output pipe
                // cannot block pnputil while this thread waits on it.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
