/*
 * Checks the language resources against English, the language switch of the shared LocManager, and
 * the settings round trip with its fallback.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DriverDock.Core;
using Xunit;

namespace DriverDock.Tests
{
    public class AppShellTests
    {
        /// <summary>
        /// Reads a language resource raw, splitting each line at its first '=' without trimming; a
        /// repeated key makes ToDictionary throw and fails the test.
        /// </summary>
        private static Dictionary<string, string> LanguageFile(string code)
        {
            using (var reader = new StreamReader(typeof(LocManager).Assembly.GetManifestResourceStream("Lang." + code + ".txt")))
                return reader.ReadToEnd().Split('\n').Where(l => l.Contains('=')).ToDictionary(l => l.Split('=')[0], l => l.Substring(l.IndexOf('=') + 1));
        }

        private static string Placeholders(string text)
        {
            // Sorted list of single-digit placeholders, so "{1} of {0}" gives "{0},{1}": their
            // order in the text does not matter, but their count does.
            return string.Join(",", Regex.Matches(text, @"\{\d\}").Select(m => m.Value).OrderBy(p => p));
        }

        [Fact]
        public void EveryLanguageHoldsEveryKeyWithItsPlaceholders()
        {
            Dictionary<string, string> english = LanguageFile("en");
            // English must hold exactly 33 keys, and each other language every English key with
            // the same placeholders; extra keys go unchecked.
            Assert.Equal(33, english.Count);
            foreach (string code in new[] { "tr", "es", "fr", "ru" })
            {
                Dictionary<string, string> texts = LanguageFile(code);
                foreach (var kv in english)
                    Assert.True(texts.ContainsKey(kv.Key) && Placeholders(texts[kv.Key]) == Placeholders(kv.Value), code + ": " + kv.Key);
            }
        }

        [Fact]
        public void LoadSwitchesTheTextsAndRaisesItemIndexer()
        {
            var raised = new List<string>();
            LocManager.Instance.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            LocManager.Instance.Load("fr");
            Assert.Equal("fr", LocManager.Instance.CurrentLanguage);
            Assert.Equal("Modifier", LocManager.Instance["btn_change"]);
            // A single Load must raise exactly one notification, the one for the indexer.
            Assert.Equal(new[] { "Item[]" }, raised);
            // Switching back leaves the shared instance in English for the other tests.
            LocManager.Instance.Load("en");
            Assert.Equal("Change", LocManager.Instance["btn_change"]);
        }

        [Fact]
        public void SettingsComeBackAsSavedAndFallBackToDefaults()
        {
            SettingsManager.Save(new AppSettings { Theme = "Dark", Language = "ru" });
            AppSettings loaded = SettingsManager.Load();
            Assert.Equal("Dark", loaded.Theme);
            Assert.Equal("ru", loaded.Language);

            // Unreadable XML must make Load fall back to defaults rather than throw.
            File.WriteAllText(Path.Combine(SettingsManager.Folder, "settings.xml"), "not settings");
            loaded = SettingsManager.Load();
            Assert.Equal("Light", loaded.Theme);
            Assert.Contains(loaded.Language, new[] { "tr", "en", "es", "fr", "ru" });
        }
    }
}
