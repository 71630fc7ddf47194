/*
 * Main window for backing up installed drivers and restoring them from a backup folder. It keeps
 * two lists of drivers, one for the backup tab and one for the restore tab. Each list has its own
 * set of category checkboxes, so both tabs use the same helpers for selection and labels. Scans,
 * backups and restores run on the thread pool. Their progress and results are posted back to the
 * UI thread. Language and theme changes update the text and are saved into the shared settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DriverDock.Core;

namespace DriverDock
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by backup and restore, so only one of the two operations can run at a time; it is
        /// cleared only inside the code posted back to the UI thread when the work ends.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Starts out true so that selecting the current language in the constructor does not
        /// reload the strings or save the settings; it is cleared once setup is done.
        /// </summary>
        private bool _suppressEvents = true;
        private List<DriverInfo> _drivers = new List<DriverInfo>();
        private List<DriverInfo> _restoreDrivers = new List<DriverInfo>();
        /// <summary>
        /// True only after a folder has been loaded successfully as a backup; restore refuses to
        /// start while it is false.
        /// </summary>
        private bool _restoreLoaded;
        /// <summary>
        /// Maps a category key to its checkbox on the backup tab; the keys must match
        /// DriverInfo.Category and the "cat_" text keys.
        /// </summary>
        private Dictionary<string, CheckBox> _catBoxes;
        private Dictionary<string, CheckBox> _rCatBoxes;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = LocManager.Instance;
            _catBoxes = new Dictionary<string, CheckBox>
            {
                { "display", chkCatDisplay }, { "audio", chkCatAudio },
                { "net", chkCatNet }, { "bt", chkCatBt }, { "other", chkCatOther }
            };
            _rCatBoxes = new Dictionary<string, CheckBox>
            {
                { "display", chkRCatDisplay }, { "audio", chkRCatAudio },
                { "net", chkRCatNet }, { "bt", chkRCatBt }, { "other", chkRCatOther }
            };
            // The Tag values are the language codes passed to LocManager and stored in the
            // settings.
            cmbLang.Items.Add(new ComboBoxItem { Content = "Türkçe", Tag = "tr" });
            cmbLang.Items.Add(new ComboBoxItem { Content = "English", Tag = "en" });
            cmbLang.Items.Add(new ComboBoxItem { Content = "Español", Tag = "es" });
            cmbLang.Items.Add(new ComboBoxItem { Content = "Français", Tag = "fr" });
            cmbLang.Items.Add(new ComboBoxItem { Content = "Русский", Tag = "ru" });
            SelectCurrentLang();
            UpdateThemeButton();
            _suppressEvents = false;
            txtBackupName.Text = DefaultBackupName();
            ShowStatus(LocManager.Instance["status_ready"]);

            // Checked and Unchecked from each driver row's checkbox bubble up to the list, so one
            // handler per list keeps the category boxes in step.
            lstDrivers.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(OnDriverCheckChanged));
            lstDrivers.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(OnDriverCheckChanged));
            lstRestoreDrivers.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(OnDriverCheckChangedR));
            lstRestoreDrivers.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(OnDriverCheckChangedR));

            LocManager.Instance.PropertyChanged += (s, e) =>
            {
                // WPF bindings use "Item[]" to mean that an indexer changed, so this block runs
                // when new strings are loaded and rebuilds every piece of text that was put
                // together in code.
                if (e.PropertyName == "Item[]")
                {
                    RebuildDisplayNames();
                    RefreshCategoryLabels(_catBoxes, _drivers);
                    RefreshCategoryLabels(_rCatBoxes, _restoreDrivers);
                    txtFound.Text = string.Format(LocManager.Instance["drivers_found"], _drivers.Count);
                    // The restore count is left blank until a backup has been loaded.
                    if (_restoreLoaded)
                        txtRestoreFound.Text = string.Format(LocManager.Instance["drivers_found"], _restoreDrivers.Count);
                }
            };
            // Not awaited: the scan runs in the background while the window shows.
            LoadDriversAsync();
        }

        /// <summary>
        /// Queues the action on the UI thread and returns at once; the worker callbacks use this to
        /// update controls.
        /// </summary>
        private void Post(Action a) { Dispatcher.BeginInvoke(a); }
        /// <summary>
        /// For example, machine "WS01" gives "WS01_" followed by today's local date in
        /// year-month-day form.
        /// </summary>
        private string DefaultBackupName() { return Environment.MachineName + "_" + DateTime.Now.ToString("yyyy-MM-dd"); }
        private void ShowStatus(string text) { txtStatus.Text = LocManager.Instance["lbl_status"] + ": " + text; }

        private void RebuildDisplayNames()
        {
            foreach (DriverInfo d in _drivers)
                d.DisplayName = d.BaseDisplayName;
            // Restore entries flagged as Installed get the translated "installed" suffix, so this
            // must run again after each language change.
            foreach (DriverInfo d in _restoreDrivers)
                d.DisplayName = d.Installed ? d.BaseDisplayName + " " + LocManager.Instance["lbl_installed"] : d.BaseDisplayName;
        }

        private async void LoadDriversAsync()
        {
            ShowStatus(LocManager.Instance["status_scanning"]);
            // The scan runs off the UI thread, and the list is replaced after the await, back on
            // the UI thread.
            _drivers = await System.Threading.Tasks.Task.Run(() => DriverEnumerator.Scan());
            lstDrivers.ItemsSource = _drivers;
            txtFound.Text = string.Format(LocManager.Instance["drivers_found"], _drivers.Count);
            RefreshCategoryLabels(_catBoxes, _drivers);
            ShowStatus(LocManager.Instance["status_ready"]);
        }

        private void RefreshCategoryLabels(Dictionary<string, CheckBox> boxes, List<DriverInfo> list)
        {
            foreach (var kv in boxes)
            {
                // Counts are recomputed from the whole list each time; for example, 4 drivers in
                // "audio" give "Audio (4)".
                int n = list.Count(d => d.Category == kv.Key);
                kv.Value.Content = LocManager.Instance["cat_" + kv.Key] + " (" + n + ")";
            }
        }

        private void RefreshCategoryStates(Dictionary<string, CheckBox> boxes, List<DriverInfo> list)
        {
            foreach (var kv in boxes)
            {
                var inCat = list.Where(d => d.Category == kv.Key).ToList();
                // A category box is checked only when the category has drivers and all of them are
                // checked; with 3 audio drivers and 2 checked it shows unchecked, and an empty
                // category never shows checked.
                kv.Value.IsChecked = inCat.Count > 0 && inCat.All(d => d.IsChecked);
            }
        }

        private void OnDriverCheckChanged(object sender, RoutedEventArgs e)
        {
            RefreshCategoryStates(_catBoxes, _drivers);
        }

        /// <summary>
        /// Pushes the category box's new state onto every backup driver whose Category equals the
        /// box's Tag.
        /// </summary>
        private void OnCategoryClick(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box == null || box.Tag == null) return;
            string key = box.Tag.ToString();
            bool val = box.IsChecked == true;
            foreach (DriverInfo d in _drivers)
                if (d.Category == key) d.IsChecked = val;
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        { foreach (DriverInfo d in _drivers) d.IsChecked = true; }

        private void BtnDeselectAll_Click(object sender, RoutedEventArgs e)
        { foreach (DriverInfo d in _drivers) d.IsChecked = false; }

        private void BtnChange_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms folder dialog is used here, and it is disposed after use.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = LocManager.Instance["dlg_folder"];
                dlg.ShowNewFolderButton = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    txtBackupDir.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Copies the running executable into the DriverDock folder under the chosen root,
        /// overwriting any older copy, so it sits beside the backups made into that same folder.
        /// </summary>
        private void BtnCopyTool_Click(object sender, RoutedEventArgs e)
        {
            string root = txtBackupDir.Text.Trim();
            if (string.IsNullOrEmpty(root))
            {
                ShowStatus(LocManager.Instance["msg_no_dir"]);
                return;
            }
            try
            {
                string dest = System.IO.Path.Combine(root, "DriverDock");
                System.IO.Directory.CreateDirectory(dest);
                string src = Assembly.GetExecutingAssembly().Location;
                System.IO.File.Copy(src, System.IO.Path.Combine(dest, "DriverDock.exe"), true);
                Logger.Log("TOOL COPIED to " + dest);
                ShowStatus(LocManager.Instance["msg_tool_copied"]);
            }
            catch (Exception ex)
            {
                Logger.Log("COPY TOOL ERROR " + ex.Message);
                ShowStatus(string.Format(LocManager.Instance["status_error"], ex.Message));
            }
        }

        private async void BtnStartBackup_Click(object sender, RoutedEventArgs e)
        {
            // A second click while work is running is ignored.
            if (_running) return;
            string root = txtBackupDir.Text.Trim();
            if (string.IsNullOrEmpty(root)) { ShowStatus(LocManager.Instance["msg_no_dir"]); return; }
            // The selection is taken as a snapshot, so ticking boxes during the run does not
            // change what is backed up.
            var selected = _drivers.Where(d => d.IsChecked).ToList();
            if (selected.Count == 0) { ShowStatus(LocManager.Instance["msg_no_selection"]); return; }
            string name = BackupService.SanitizeName(txtBackupName.Text.Trim());
            // If the name is empty after sanitizing, the machine-and-date default is used.
            if (string.IsNullOrEmpty(name)) name = DefaultBackupName();
            // For example, root "D:\Backups" with name "PC1" gives "D:\Backups\DriverDock\PC1".
            string dest = System.IO.Path.Combine(System.IO.Path.Combine(root, "DriverDock"), name);

            _running = true;
            btnStartBackup.IsEnabled = false;
            // The bar counts drivers, so each progress report's Done value maps straight onto it.
            progressBar.Maximum = selected.Count;
            progressBar.Value = 0;
            try
            {
                // BackupService.Run calls the progress callback on the worker thread, so each
                // report is posted to the UI thread before it touches controls.
                BackupResult result = await System.Threading.Tasks.Task.Run(() =>
                    BackupService.Run(selected, dest, p =>
                        Post(() =>
                        {
                            progressBar.Value = p.Done;
                            ShowStatus(string.Format(LocManager.Instance["status_backing"], p.CurrentName, p.Done, p.Total));
                        })));
                Logger.Log("BACKUP DONE success=" + result.SuccessCount + " errors=" + result.ErrorCount);
                // The final state is posted too, so it is queued behind any progress updates that
                // are still pending; otherwise a late report could overwrite the final status.
                Post(() =>
                {
                    _running = false;
                    btnStartBackup.IsEnabled = true;
                    progressBar.Value = progressBar.Maximum;
                    if (result.ErrorCount == 0)
                        ShowStatus(LocManager.Instance["status_done"] + " → " + result.Destination);
                    else
                        ShowStatus(string.Format(LocManager.Instance["msg_errors"], result.ErrorCount));
                });
            }
            catch (Exception ex)
            {
                // The whole exception is logged, and only its message is shown to the user.
                Logger.Log("BACKUP UI ERROR " + ex);
                Post(() =>
                {
                    _running = false;
                    btnStartBackup.IsEnabled = true;
                    ShowStatus(string.Format(LocManager.Instance["status_error"], ex.Message));
                });
            }
        }

        private async void BtnRestoreChange_Click(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = LocManager.Instance["dlg_folder"];
                // Restore reads an existing backup, so the dialog does not offer to create a
                // folder.
                dlg.ShowNewFolderButton = false;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtRestoreDir.Text = dlg.SelectedPath;
                    await LoadBackupAsync(dlg.SelectedPath);
                }
            }
        }

        private async System.Threading.Tasks.Task LoadBackupAsync(string path)
        {
            ShowStatus(LocManager.Instance["status_scanning"]);
            bool found = false;
            // The out flag is set on the worker thread and read only after the await has finished.
            var items = await System.Threading.Tasks.Task.Run(() => RestoreService.LoadBackup(path, out found));
            if (!found)
            {
                // If the folder holds no backup, the tab is cleared so that an earlier backup
                // cannot be restored by mistake.
                _restoreLoaded = false;
                _restoreDrivers = new List<DriverInfo>();
                lstRestoreDrivers.ItemsSource = null;
                txtRestoreFound.Text = "";
                RefreshCategoryLabels(_rCatBoxes, _restoreDrivers);
                ShowStatus(LocManager.Instance["msg_no_backup"]);
                return;
            }
            _restoreLoaded = true;
            _restoreDrivers = items;
            lstRestoreDrivers.ItemsSource = _restoreDrivers;
            txtRestoreFound.Text = string.Format(LocManager.Instance["drivers_found"], _restoreDrivers.Count);
            RefreshCategoryLabels(_rCatBoxes, _restoreDrivers);
            ShowStatus(LocManager.Instance["status_ready"]);
        }

        /// <summary>
        /// Same as the backup tab's handlers, but for the restore list and its category boxes.
        /// </summary>
        private void OnDriverCheckChangedR(object sender, RoutedEventArgs e)
        {
            RefreshCategoryStates(_rCatBoxes, _restoreDrivers);
        }

        private void OnCategoryClickR(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box == null || box.Tag == null) return;
            string key = box.Tag.ToString();
            bool val = box.IsChecked == true;
            foreach (DriverInfo d in _restoreDrivers)
                if (d.Category == key) d.IsChecked = val;
        }

        private void BtnSelectAllR_Click(object sender, RoutedEventArgs e)
        { foreach (DriverInfo d in _restoreDrivers) d.IsChecked = true; }

        private void BtnDeselectAllR_Click(object sender, RoutedEventArgs e)
        { foreach (DriverInfo d in _restoreDrivers) d.IsChecked = false; }

        private async void BtnStartRestore_Click(object sender, RoutedEventArgs e)
        {
            if (_running) return;
            if (!_restoreLoaded) { ShowStatus(LocManager.Instance["msg_no_backup"]); return; }
            var selected = _restoreDrivers.Where(d => d.IsChecked).ToList();
            if (selected.Count == 0) { ShowStatus(LocManager.Instance["msg_no_selection"]); return; }
            // The folder comes straight from the text box, which is set when a backup is loaded.
            string root = txtRestoreDir.Text.Trim();
            _running = true;
            btnStartRestore.IsEnabled = false;
            progressBar.Maximum = selected.Count;
            progressBar.Value = 0;
            try
            {
                // Same pattern as backup: the work runs on a worker thread, and each progress
                // report is posted to the UI thread.
                RestoreResult result = await System.Threading.Tasks.Task.Run(() =>
                    RestoreService.Run(selected, root, p =>
                        Post(() =>
                        {
                            progressBar.Value = p.Done;
                            ShowStatus(string.Format(LocManager.Instance["status_restoring"], p.CurrentName, p.Done, p.Total));
                        })));
                Logger.Log("RESTORE DONE success=" + result.SuccessCount + " errors=" + result.ErrorCount);
                Post(() =>
                {
                    _running = false;
                    btnStartRestore.IsEnabled = true;
                    progressBar.Value = progressBar.Maximum;
                    if (result.ErrorCount == 0)
                        ShowStatus(string.Format(LocManager.Instance["msg_restore_ok"], result.SuccessCount));
                    else
                        ShowStatus(string.Format(LocManager.Instance["msg_errors"], result.ErrorCount));
                });
            }
            catch (Exception ex)
            {
                Logger.Log("RESTORE UI ERROR " + ex);
                Post(() =>
                {
                    _running = false;
                    btnStartRestore.IsEnabled = true;
                    ShowStatus(string.Format(LocManager.Instance["status_error"], ex.Message));
                });
            }
        }

        /// <summary>
        /// Opens a web page through the shell; any error from the launch is swallowed, so the click
        /// never throws.
        /// </summary>
        private void Footer_Product_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try { System.Diagnostics.Process.Start("https://developer.example/driverdock/"); } catch { }
        }
        private void Footer_Author_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try { System.Diagnostics.Process.Start("https://developer.example/"); } catch { }
        }

        private void SelectCurrentLang()
        {
            foreach (ComboBoxItem item in cmbLang.Items)
            {
                // Selects the item whose Tag matches the active language; if none matches, nothing
                // is selected.
                if ((string)item.Tag == LocManager.Instance.CurrentLanguage)
                { cmbLang.SelectedItem = item; break; }
            }
        }

        private void CmbLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the programmatic selection made during construction.
            if (_suppressEvents) return;
            ComboBoxItem item = cmbLang.SelectedItem as ComboBoxItem;
            if (item == null) return;
            string code = (string)item.Tag;
            LocManager.Instance.Load(code);
            // The choice is saved at once, so the next start loads it in App.OnStartup.
            App.Settings.Language = code;
            SettingsManager.Save(App.Settings);
            ShowStatus(LocManager.Instance["status_ready"]);
        }

        private void BtnTheme_Click(object sender, RoutedEventArgs e)
        {
            // Any value other than "Dark" switches to Dark.
            string next = App.Settings.Theme == "Dark" ? "Light" : "Dark";
            App.Settings.Theme = next;
            ThemeManager.Apply(next);
            SettingsManager.Save(App.Settings);
            UpdateThemeButton();
        }

        private void UpdateThemeButton()
        {
            // The button shows the theme it will switch to.
            btnTheme.Content = App.Settings.Theme == "Dark" ? "☀" : "🌙";
        }
    }
}
