/*
 * Code-behind for the main window, which lists privacy tweaks by category, lets the user switch
 * each one on or off, and applies bulk presets or snapshot files. On load, a worker thread builds
 * the catalog and reads each tweak's current state, then the navigation list is filled with one
 * entry per category. Navigation and search both feed ApplyFilter, which picks the visible tweaks,
 * while UpdateStats recomputes the protected counts after every change. Bulk actions all go
 * through BulkAsync, which confirms, backs up, applies a per-tweak decision on a worker thread and
 * then refreshes the UI. The _all list is shared by every handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using LanvoTia.Models;
using LanvoTia.Services;
using LanvoTia.Views;
using Microsoft.Win32;

namespace LanvoTia;

public partial class MainWindow : Window
{
    private const string AppTitle = "Seldelio PrivacyShield";

    /// <summary>
    /// Keys must match a tweak's Category string exactly; any category missing here gets a plain
    /// bullet in the navigation list instead of an icon.
    /// </summary>
    private static readonly Dictionary<string, string> Glyphs = new()
    {
        ["Telemetry & Diagnostics"] = "📊",
        ["Advertising & Suggestions"] = "📢",
        ["App Permissions"] = "🔐",
        ["Location & Sensors"] = "📍",
        ["Search & AI Features"] = "🔎",
        ["Input, Speech & Clipboard"] = "⌨\uFE0F",
        ["Activity History & Sync"] = "☁\uFE0F",
        ["Start Menu, Taskbar & Explorer"] = "🗂\uFE0F",
        ["Lock Screen & Sign-in"] = "🔒",
        ["Network & Connectivity"] = "🌐",
        ["Windows Services"] = "⚙\uFE0F",
        ["Scheduled Tasks"] = "⏱\uFE0F",
        ["Apps, Store & Gaming"] = "🎮",
        ["Security & Cloud Protection"] = "🛡\uFE0F",
        ["Microsoft Edge"] = "🧭",
        ["Google Chrome"] = "🌍",
        ["Mozilla Firefox"] = "🦊",
        ["Brave Browser"] = "🦁",
        ["Vivaldi Browser"] = "🎼",
        ["Adobe Acrobat & Reader"] = "📕",
        ["Windows Update & Delivery"] = "🔄",
        ["Microsoft Office"] = "📄",
    };

    /// <summary>
    /// Bound to NavList in the constructor, so entries added later in Window_Loaded appear without
    /// rebinding.
    /// </summary>
    private readonly System.Collections.ObjectModel.ObservableCollection<NavItem> _nav = new();
    /// <summary>
    /// Holds only tweaks whose IsApplicable was true after their first Refresh. It stays empty if
    /// loading failed.
    /// </summary>
    private List<Tweak> _all = new();
    /// <summary>
    /// A null category means "All settings", with no category filter.
    /// </summary>
    private string? _category;
    /// <summary>
    /// Set for the whole of a bulk run so that a second bulk action started meanwhile returns at
    /// once.
    /// </summary>
    private bool _busy;

    public MainWindow()
    {
        InitializeComponent();

        var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
        VersionText.Text = "Version " + version;
        AboutText.Text =
            "Seldelio PrivacyShield v" + version + " lets you switch off Windows tracking, telemetry, " +
            "advertising, suggestions and cloud features with one click per setting. Created by " +
            "Alex Morgan (www.alexmorgan.example).";

        NavList.ItemsSource = _nav;
    }

    // ---------------------------------------------------------------- startup

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Without admin rights the window still loads; the banner is the only effect here.
        if (!IsAdmin())
        {
            AdminBanner.Visibility = Visibility.Visible;
        }

        try
        {
            // Building the catalog and reading every tweak's state run off the UI thread, so the
            // loading overlay stays responsive.
            _all = await System.Threading.Tasks.Task.Run(() =>
            {
                SystemAccess.LoadTasks();
                var list = Catalog.Build();
                foreach (var t in list) t.Refresh();
                return list.Where(t => t.IsApplicable).ToList();
            });
        }
        catch (Exception ex)
        {
            // On failure _all keeps its empty list, so the window still opens with just the "All
            // settings" entry and 0 of 0 counts.
            MessageBox.Show(this, "Couldn't read your settings:\n\n" + ex.Message, AppTitle,
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // The first entry has a null category and stands for every tweak; BackToSettings_Click
        // relies on it being at index 0.
        _nav.Add(new NavItem("All settings", "🛡\uFE0F", null));
        foreach (var category in _all.Select(t => t.Category).Distinct())
        {
            _nav.Add(new NavItem(category, Glyphs.GetValueOrDefault(category, "•"), category));
        }

        LoadingOverlay.Visibility = Visibility.Collapsed;
        UpdateStats();
        // Selecting the first entry last fires Nav_Changed, which fills the tweak list; it must
        // follow the load so that _all is already populated.
        NavList.SelectedIndex = 0;
    }

    private static bool IsAdmin()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    // --------------------------------------------------------------- navigate

    private void Nav_Changed(object sender, SelectionChangedEventArgs e)
    {
        // A null selection, as set by ShowInfo_Click, leaves the info page showing and the filter
        // untouched.
        if (NavList.SelectedItem is not NavItem item) return;
        // The category is stored before the search is cleared, because clearing fires
        // Search_Changed, whose ApplyFilter must already see the new category.
        _category = item.Category;
        if (SearchBox.Text.Length > 0) SearchBox.Text = "";
        ShowSettings();
        ApplyFilter();
    }

    private void Search_Changed(object sender, TextChangedEventArgs e)
    {
        SearchPlaceholder.Visibility = SearchBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        ShowSettings();
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        var query = _all.AsEnumerable();
        var search = SearchBox.Text.Trim();

        // A non-empty search matches title, description or category across all tweaks and ignores
        // the selected category. For example, "location" finds matching tweaks in any group.
        if (search.Length > 0)
        {
            query = query.Where(t => t.Title.Contains(search, StringComparison.OrdinalIgnoreCase)
                || t.Description.Contains(search, StringComparison.OrdinalIgnoreCase)
                || t.Category.Contains(search, StringComparison.OrdinalIgnoreCase));
            TitleText.Text = "Search results";
        }
        else
        {
            if (_category != null) query = query.Where(t => t.Category == _category);
            TitleText.Text = _category ?? "All settings";
        }

        var shown = query.ToList();
        TweakList.ItemsSource = shown;
        // Shows the empty-state text when the filter or search matched nothing.
        EmptyText.Visibility = shown.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        UpdateStats();
    }

    private void UpdateStats()
    {
        int total = _all.Count;
        int on = _all.Count(t => t.IsOn);

        SubtitleText.Text = $"{on} of {total} settings protected";
        // For example, 12 on out of 40 gives 30. The zero check keeps an empty list from dividing
        // 0 by 0.
        ProgressBar.Value = total == 0 ? 0 : 100.0 * on / total;

        foreach (var nav in _nav)
        {
            // The null-category entry counts over all tweaks; each other entry counts only its own
            // category, giving text such as "3/8".
            var group = nav.Category == null ? _all : _all.Where(t => t.Category == nav.Category).ToList();
            nav.CountText = $"{group.Count(t => t.IsOn)}/{group.Count}";
        }
    }

    // ------------------------------------------------------------ info pages

    private void ShowSettings()
    {
        SettingsView.Visibility = Visibility.Visible;
        InfoView.Visibility = Visibility.Collapsed;
    }

    private void ShowInfo_Click(object sender, RoutedEventArgs e)
    {
        // Clearing the selection lets BackToSettings_Click later set index 0 as a real change, so
        // Nav_Changed fires and restores the settings view.
        NavList.SelectedItem = null;
        SettingsView.Visibility = Visibility.Collapsed;
        InfoView.Visibility = Visibility.Visible;
    }

    private void BackToSettings_Click(object sender, RoutedEventArgs e)
    {
        NavList.SelectedIndex = 0;
    }

    // --------------------------------------------------------------- actions

    private void Toggle_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Primitives.ToggleButton toggle) return;
        if (toggle.DataContext is not Tweak tweak) return;

        // By the time Click fires the toggle has already flipped, so IsChecked is the state the
        // user asked for.
        bool wanted = toggle.IsChecked == true;
        try
        {
            tweak.SetState(wanted);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Couldn't change \"" + tweak.Title + "\".\n\n" + ex.Message, AppTitle,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            // Re-reads the real state after a failed change so IsOn reflects what the system
            // actually holds.
            tweak.Refresh();
        }
        finally
        {
            // Runs on success and failure alike, so the shown state follows IsOn either way.
            tweak.NotifyIsOn();
            UpdateStats();
        }
    }

    private async void ApplyRecommended_Click(object sender, RoutedEventArgs e)
    {
        // The decision returns true to switch a tweak on, false to switch it off, or null to leave
        // it as is. Here only Recommended tweaks are switched on and nothing is switched off.
        await BulkAsync(
            "Recommended settings applied", t => t.Rating == Rating.Recommended ? true : null,
            "Turn on every setting marked Recommended?\n\nThese are the safest choices and shouldn't break anything. A backup is saved first.");
    }

    private async void ApplyBalanced_Click(object sender, RoutedEventArgs e)
    {
        // Turns on everything except NotRecommended tweaks and leaves those unchanged.
        await BulkAsync(
            "Stronger protection applied", t => t.Rating != Rating.NotRecommended ? true : null,
            "Turn on every Recommended and Limited setting?\n\nA few features (for example location, background apps or clipboard history) may stop working. A backup is saved first.");
    }

    private async void ApplyMax_Click(object sender, RoutedEventArgs e)
    {
        await BulkAsync(
            "Maximum privacy applied", _ => true,
            "Turn on EVERY setting, including those marked Not recommended?\n\nThis can reduce security protections and stop some features working. Create a restore point first if you're unsure.");
    }

    private async void RestoreDefaults_Click(object sender, RoutedEventArgs e)
    {
        // Switches every tweak off.
        await BulkAsync(
            "Windows defaults restored", _ => false,
            "Restore every setting to the Windows default?\n\nYour current choices will be backed up first.");
    }

    private async System.Threading.Tasks.Task BulkAsync(string heading, Func<Tweak, bool?> decide, string confirm)
    {
        // The busy check comes before the confirmation box, so no second prompt appears while a
        // run is in progress.
        if (_busy) return;
        if (MessageBox.Show(this, confirm, AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question)
            != MessageBoxResult.Yes) return;

        _busy = true;
        LoadingText.Text = "Applying changes…";
        LoadingOverlay.Visibility = Visibility.Visible;

        string? backup = null;
        int changed = 0;
        var errors = new List<string>();

        await System.Threading.Tasks.Task.Run(() =>
        {
            // If the backup throws, backup stays null and the result dialog simply omits the saved
            // path.
            try { backup = SnapshotService.AutoBackup(_all); } catch { }

            foreach (var tweak in _all)
            {
                bool? want = decide(tweak);
                // Tweaks already in the wanted state are skipped and not counted. Running the same
                // preset twice therefore reports 0 changes.
                if (want == null || want == tweak.IsOn) continue;
                try
                {
                    tweak.SetState(want.Value);
                    changed++;
                }
                catch (Exception ex)
                {
                    tweak.Refresh();
                    errors.Add(tweak.Title + ": " + ex.Message);
                }
            }
        });

        // State changes happened on the worker thread, so every tweak is notified afterwards from
        // the UI thread.
        foreach (var t in _all) t.NotifyIsOn();
        UpdateStats();
        LoadingOverlay.Visibility = Visibility.Collapsed;
        LoadingText.Text = "Scanning your Windows privacy settings…";
        _busy = false;

        // Pluralises the count, for example "1 setting changed." versus "3 settings changed."
        var body = $"{changed} setting{(changed == 1 ? "" : "s")} changed.";
        if (errors.Count > 0)
        {
            // Only the first error's text is shown, alongside the total number of failures.
            body += $"\n\n{errors.Count} couldn't be changed (some are protected by Windows). First problem: {errors[0]}";
        }
        body += "\n\nRestart your PC so every change takes effect.";
        if (backup != null) body += "\n\nYour previous settings were saved to:\n" + backup;

        new ResultDialog(heading, body) { Owner = this }.ShowDialog();
    }

    // ---------------------------------------------------------- maintenance

    private void More_Click(object sender, RoutedEventArgs e)
    {
        MoreButton.ContextMenu.PlacementTarget = MoreButton;
        MoreButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        MoreButton.ContextMenu.IsOpen = true;
    }

    private async void RestorePoint_Click(object sender, RoutedEventArgs e)
    {
        LoadingText.Text = "Creating a restore point…";
        LoadingOverlay.Visibility = Visibility.Visible;
        (int code, string output) result;
        try
        {
            // Within 24 hours of the last restore point, Checkpoint-Computer only warns and exits 0,
            // so -WarningAction Stop makes that a failure too.
            result = await System.Threading.Tasks.Task.Run(() => SystemAccess.Run(
                "powershell.exe",
                "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command \"Checkpoint-Computer -Description 'Seldelio PrivacyShield' -RestorePointType MODIFY_SETTINGS -ErrorAction Stop -WarningAction Stop\"",
                180_000));
        }
        catch (Exception ex)
        {
            // A thrown exception becomes a non-zero code, so the same failure message covers both
            // a failed command and a failed launch.
            result = (-1, ex.Message);
        }
        LoadingOverlay.Visibility = Visibility.Collapsed;
        LoadingText.Text = "Scanning your Windows privacy settings…";

        if (result.code == 0)
        {
            MessageBox.Show(this, "Restore point created. You can roll back from Windows' System Restore.", AppTitle,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else
        {
            MessageBox.Show(this,
                "Couldn't create a restore point. Make sure System Protection is switched on for your system drive (Windows allows one restore point every 24 hours by default).\n\n" + result.output.Trim(),
                AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void SaveSnapshot_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog
        {
            Title = "Save a snapshot",
            Filter = "Snapshot (*.json)|*.json",
            FileName = $"LanvoTia-snapshot-{DateTime.Now:yyyyMMdd-HHmm}.json"
        };
        if (dialog.ShowDialog(this) != true) return;

        try
        {
            SnapshotService.Save(dialog.FileName, _all);
            MessageBox.Show(this, "Snapshot saved.", AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private async void LoadSnapshot_Click(object sender, RoutedEventArgs e)
    {
        // Ensures the folder exists so the dialog can open in it.
        Directory.CreateDirectory(SnapshotService.BackupFolder);
        var dialog = new OpenFileDialog
        {
            Title = "Load a snapshot",
            Filter = "Snapshot (*.json)|*.json",
            InitialDirectory = SnapshotService.BackupFolder
        };
        if (dialog.ShowDialog(this) != true) return;

        Dictionary<string, bool> snap;
        try
        {
            snap = SnapshotService.Load(dialog.FileName);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "That file isn't a valid snapshot.\n\n" + ex.Message, AppTitle,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            // An unreadable file stops here, before any confirmation or backup.
            return;
        }

        // Ids found in the snapshot get their saved state; tweaks absent from it return null and
        // are left unchanged. The current state is still backed up first inside BulkAsync.
        await BulkAsync("Snapshot restored", t => snap.TryGetValue(t.Id, out var v) ? v : null,
            "Restore your settings from this snapshot?");
    }

    private void OpenBackups_Click(object sender, RoutedEventArgs e)
    {
        Directory.CreateDirectory(SnapshotService.BackupFolder);
        Open(SnapshotService.BackupFolder);
    }

    private void OpenTag_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string target }) Open(target);
    }

    private void Link_Navigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        Open(e.Uri.AbsoluteUri);
        // Marks the navigation handled so the hyperlink does not also try to navigate itself.
        e.Handled = true;
    }

    private void DismissBanner_Click(object sender, RoutedEventArgs e)
    {
        DonateBanner.Visibility = Visibility.Collapsed;
    }

    private static void Open(string target)
    {
        // Shell execution lets Windows pick the handler for a folder path or URL. Any launch error
        // is ignored.
        try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }); } catch { }
    }
}
