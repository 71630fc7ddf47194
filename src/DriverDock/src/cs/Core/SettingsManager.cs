/*
 * Keeps AppSettings as XML in a DriverDock folder under the user's application data folder, which
 * the logger shares. Load never throws: any failure to read gives defaults instead.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DriverDock.Core
{
    public static class SettingsManager
    {
        private static readonly string[] Languages = { "tr", "en", "es", "fr", "ru" };

        public static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DriverDock"); }
        }

        private static string FilePath { get { return Path.Combine(Folder, "settings.xml"); } }

        public static AppSettings Load()
        {
            try
            {
                using (var stream = File.OpenRead(FilePath))
                    return (AppSettings)new XmlSerializer(typeof(AppSettings)).Deserialize(stream);
            }
            catch (Exception)
            {
                string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                // The default language follows the UI culture when it is one of the five listed:
                // fr-FR gives fr, de-DE gives en. Theme keeps its Light default.
                return new AppSettings { Language = Languages.Contains(lang) ? lang : "en" };
            }
        }

        public static void Save(AppSettings settings)
        {
            // The folder is created first, since the file may be the first thing written there; an
            // existing file is overwritten.
            Directory.CreateDirectory(Folder);
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(AppSettings)).Serialize(stream, settings);
        }
    }
}
