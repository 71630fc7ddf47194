/*
 * A module initializer sets the process-wide environment once, and tests then call NewStore and
 * NewFolder for their own state. Parallel test runs are turned off because PATH, PNPUTIL_STORE and
 * the LocManager singleton are shared by the whole process, so tests running side by side would
 * switch each other's store.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DriverDock.Tests
{
    // Puts stubs/pnputil first on PATH, the settings and log into a temporary folder,
    // and gives each test its own copy of the sample driver store.
    internal static class Sandbox
    {
        private static string _stubs;

        [ModuleInitializer]
        internal static void Init()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "pnputil"))) dir = Path.GetDirectoryName(dir);
            _stubs = Path.Combine(dir, "stubs");
            Environment.SetEnvironmentVariable("PATH", _stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // On non-Windows systems .NET takes ApplicationData from XDG_CONFIG_HOME, so
            // SettingsManager.Folder, and the log with it, lands in a new temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
        }

        internal static string NewFolder()
        {
            // A new GUID in each name keeps the folders apart.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "driverdock-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        internal static string NewStore()
        {
            string store = NewFolder();
            foreach (string package in Directory.GetDirectories(Path.Combine(_stubs, "store")))
            {
                string copy = Directory.CreateDirectory(Path.Combine(store, Path.GetFileName(package))).FullName;
                foreach (string file in Directory.GetFiles(package)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            }
            // PNPUTIL_STORE is set for the whole process and points at the latest copy.
            Environment.SetEnvironmentVariable("PNPUTIL_STORE", store);
            return store;
        }
    }
}
