/*
 * Runs scan, backup, backup loading and restore against the stub pnputil, with a fresh copy of the
 * sample store for each test, so every test starts from the same five packages. Results are
 * checked through counts, order, files written and log text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DriverDock.Core;
using Xunit;

namespace DriverDock.Tests
{
    public class DriverTests
    {
        [Fact]
        public void ScanListsEachPackageWithItsCategory()
        {
            Sandbox.NewStore();
            List<DriverInfo> drivers = DriverEnumerator.Scan();
            // Store order is kept; cardread's class GUID is not in the category map, so it falls
            // to "other".
            Assert.Equal(new[] { "nvdisp.inf display", "rtkaud.inf audio", "e1d.inf net", "ibtusb.inf bt", "cardread.inf other" },
                drivers.Select(d => d.OriginalName + " " + d.Category));
            Assert.Equal("NVIDIA - nvdisp.inf (03/14/2024 31.0.15.5222)", drivers[0].DisplayName);

            // pnputil on a French Windows: the labels change, the values do not.
            DriverInfo fr = DriverEnumerator.Parse("Utilitaire PnP Microsoft\r\n\r\nNom publié :      oem7.inf\r\nNom d'origine :   e1d.inf\r\n"
                + "Nom du fournisseur :  Intel\r\nNom de classe :   Cartes réseau\r\nGUID de classe :  {4d36e972-e325-11ce-bfc1-08002be10318}\r\n"
                + "Version du pilote :  05/20/2024 12.19.2.60\r\nNom du signataire :  Microsoft\r\n").Single();
            // The header block has no colon and is skipped, and the one driver block is read by
            // position from its oemN.inf name and GUID.
            Assert.Equal("oem7.inf e1d.inf Intel net 05/20/2024 12.19.2.60", string.Join(" ", fr.PublishedName, fr.OriginalName, fr.Provider, fr.Category, fr.Version));
        }

        [Fact]
        public void SanitizeNameDropsWhatAFolderNameCannotHold()
        {
            Assert.Equal("PC-1 2024", BackupService.SanitizeName("PC-1<>:\"/\\|?*\t 2024 "));
        }

        [Fact]
        public void BackupExportsTheTickedDriversAndCountsAFailureAsAnError()
        {
            Sandbox.NewStore();
            List<DriverInfo> selected = DriverEnumerator.Scan().Where(d => d.Category == "display" || d.Category == "net").ToList();
            // This package is not in the store, so its export fails and is counted as an error.
            selected.Add(new DriverInfo { PublishedName = "oem99.inf", OriginalName = "gone.inf" });
            string dest = Path.Combine(Sandbox.NewFolder(), "DriverDock", "PC_2026");
            var progress = new List<string>();

            BackupResult result = BackupService.Run(selected, dest, p => progress.Add(p.Done + "/" + p.Total));

            Assert.Equal(new[] { 2, 1 }, new[] { result.SuccessCount, result.ErrorCount });
            Assert.Equal(dest, result.Destination);
            // Progress fires after each driver, the failed one included, giving three steps for
            // two exports and one failure.
            Assert.Equal(new[] { "1/3", "2/3", "3/3" }, progress);
            Assert.True(File.Exists(Path.Combine(dest, "oem1", "nvdisp.sys")) && File.Exists(Path.Combine(dest, "oem3", "e1d.inf")));
            // Only the two successful exports reach the index.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(dest, BackupService.IndexFile)).Length);
            Assert.Contains("BACKUP ERROR oem99.inf", File.ReadAllText(Logger.FilePath));
        }

        // A backup of the whole sample store, after which the store loses the audio driver, as a fresh Windows would lack it.
        private static string BackupThenLoseAudio()
        {
            string store = Sandbox.NewStore();
            string dest = Path.Combine(Sandbox.NewFolder(), "backup");
            BackupService.Run(DriverEnumerator.Scan(), dest, p => { });
            // Deleting the oem2 package folder from the store copy is what leaves rtkaud.inf
            // uninstalled in the tests that follow.
            Directory.Delete(Path.Combine(store, "oem2"), true);
            return dest;
        }

        [Fact]
        public void OpeningABackupListsItsDriversAndMarksTheInstalledOnes()
        {
            string dest = BackupThenLoseAudio();
            bool found;
            List<DriverInfo> drivers = RestoreService.LoadBackup(dest, out found);
            Assert.True(found);
            // Entries come in index order; only rtkaud.inf no longer matches an installed name and
            // version.
            Assert.Equal(new[] { "nvdisp.inf True", "rtkaud.inf False", "e1d.inf True", "ibtusb.inf True", "cardread.inf True" },
                drivers.Select(d => d.OriginalName + " " + d.Installed));
            // Installed entries get the lbl_installed text appended to their name, and the others
            // keep the base text.
            Assert.Equal(drivers[0].BaseDisplayName + " " + LocManager.Instance["lbl_installed"], drivers[0].DisplayName);
            Assert.Equal(drivers[1].BaseDisplayName, drivers[1].DisplayName);

            // A fresh empty folder has no index, so found is false.
            RestoreService.LoadBackup(Sandbox.NewFolder(), out found);
            Assert.False(found);
        }

        [Fact]
        public void RestoreInstallsTheMissingDriverAndCountsAGoneInfAsAnError()
        {
            string dest = BackupThenLoseAudio();
            bool found;
            List<DriverInfo> drivers = RestoreService.LoadBackup(dest, out found);
            // Deleting cardread's backed-up INF makes its reinstall fail.
            File.Delete(Path.Combine(dest, drivers[4].Folder, drivers[4].OriginalName));
            var progress = new List<int>();

            // drivers[1] is rtkaud.inf, the missing one, and drivers[4] is cardread.inf with its
            // INF gone.
            RestoreResult result = RestoreService.Run(new List<DriverInfo> { drivers[1], drivers[4] }, dest, p => progress.Add(p.Done));

            Assert.Equal(new[] { 1, 1 }, new[] { result.SuccessCount, result.ErrorCount });
            Assert.Equal(new[] { 1, 2 }, progress);
            List<DriverInfo> store = DriverEnumerator.Scan();
            // The store is back to five packages, with the audio one reinstalled from the backup.
            Assert.Equal(5, store.Count);
            Assert.Contains(store, d => d.OriginalName == "rtkaud.inf");
        }
    }
}
