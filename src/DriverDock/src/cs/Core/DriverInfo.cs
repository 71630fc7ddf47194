/*
 * Holds one driver package's fields, used both for scan results and for backup index entries. Only
 * IsChecked and DisplayName raise PropertyChanged; the other properties change without telling
 * bound views.
 */
using System.ComponentModel;

namespace DriverDock.Core
{
    public class DriverInfo : INotifyPropertyChanged
    {
        private bool _isChecked;
        private string _displayName;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PublishedName { get; set; }
        public string OriginalName { get; set; }
        public string Provider { get; set; }
        public string Version { get; set; }
        public string Category { get; set; }
        public string Folder { get; set; }
        public bool Installed { get; set; }

        /// <summary>
        /// Computed on every read: Provider P, OriginalName a.inf and Version 1.0 give "P - a.inf
        /// (1.0)".
        /// </summary>
        public string BaseDisplayName
        {
            get { return Provider + " - " + OriginalName + " (" + Version + ")"; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; Changed("IsChecked"); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; Changed("DisplayName"); }
        }

        private void Changed(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
