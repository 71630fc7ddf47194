/*
 * Serves UI texts by key from per-language resources embedded in the assembly, through one shared
 * instance. English is read once and backs every lookup, so a key missing in the current language
 * shows its English text, and a key missing in both shows the key itself. Load swaps the current
 * table and tells bindings on the indexer to refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace DriverDock.Core
{
    public class LocManager : INotifyPropertyChanged
    {
        public static readonly LocManager Instance = new LocManager();

        private readonly Dictionary<string, string> _english = Read("en");
        private Dictionary<string, string> _texts;

        public event PropertyChangedEventHandler PropertyChanged;
        public string CurrentLanguage { get; private set; }

        private LocManager()
        {
            _texts = _english;
            CurrentLanguage = "en";
        }

        public string this[string key]
        {
            get
            {
                string text;
                if (_texts.TryGetValue(key, out text) || _english.TryGetValue(key, out text)) return text;
                return key;
            }
        }

        public void Load(string code)
        {
            // A code with no resource falls back to English, and CurrentLanguage then reports
            // "en".
            _texts = Read(code) ?? _english;
            CurrentLanguage = _texts == _english ? "en" : code;
            // "Item[]" is the property name that makes WPF bindings on the indexer read their text
            // again.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
        }

        // Lang/<code>.txt, embedded in the exe: one "key=text" a line.
        private static Dictionary<string, string> Read(string code)
        {
            Stream stream = typeof(LocManager).Assembly.GetManifestResourceStream("Lang." + code + ".txt");
            if (stream == null) return null;
            var texts = new Dictionary<string, string>();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int eq = line.IndexOf('=');
                    // Lines with no '=' or starting with one are ignored; key and text are
                    // trimmed, the text may itself hold '=', and a repeated key keeps its last
                    // text.
                    if (eq > 0) texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return texts;
        }
    }
}
