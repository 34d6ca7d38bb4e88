/*
 * Main window that drives the project life cycle and the license display. The constructor binds
 * each details button to a manager, hooks load and close events, and starts an auto-reset timer.
 * Each tick is marshalled to the dispatcher and refreshes the license figures unless the license
 * dialog is open. On load it reopens the folder stored in the user configuration, or falls back to
 * an unsaved new project. NewProject and TryLoadProject both end in InitializeProject, which
 * stamps the load time that later gates project usage registration. Closing captures layout and
 * saves a project that has a folder, and Closed writes the user configuration and disposes the
 * window manager.
 */
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.UI.UIElemente;
using RALRAREX.Application.UI.Window3D;
using RALRAREX.Application.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : Window
    {
        /// <summary>
        /// Period of the background timer. Each tick can refresh the license fields and register
        /// project usage.
        /// </summary>
        static readonly TimeSpan BACKGROUND_TICK_INTERVAL = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Minimum time since projectLoadedAt before usage of the current project is registered.
        /// Example: load at 10:00:00; a call at 10:00:15 skips (15 s &lt; 20 s), a call at 10:00:20
        /// registers.
        /// </summary>
        static readonly TimeSpan PROJECT_USAGE_DWELL = TimeSpan.FromSeconds(20);

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread pool threads, not on the UI thread, hence
        /// the dispatcher hop in BackgroundTimerElapsed.
        /// </summary>
        private System.Timers.Timer backgroundTimer = new System.Timers.Timer();
        /// <summary>
        /// Null until InitializeProject first runs. It is restamped for every new or loaded
        /// project, so the dwell always counts from the latest project.
        /// </summary>
        private DateTime? projectLoadedAt = null;
        /// <summary>
        /// ShowDialog runs a nested message loop, so queued tick callbacks still execute while the
        /// license dialog is up. This flag makes them skip creating and validating a second
        /// LicenseWindow.
        /// </summary>
        private bool licenseWindowOpen = false;

        /// <summary>
        /// One manager per details button, each given its button and this window. The array is
        /// object[] because the closed generic types share no common type here.
        /// </summary>
        private readonly object[] mDetailsWindowManagers;

        public MainMenu()
        {
            // Must run first: the ctrl fields used below are assigned by InitializeComponent.
            InitializeComponent();
            ctrlTextVersion.Text = ProgramVersionHelper.SHORT_VERSION;

            mDetailsWindowManagers = new object[]
            {
                new DetailsWindowManager<Window3D.Window3D>(ctrlButton3dAnsicht, this),
                new DetailsWindowManager<Quellen.QuellenListeWindow>(ctrlButtonQuellenliste, this),
                new DetailsWindowManager<Aufpunkte.AufpunktListeWindow>(ctrlButtonAufpunktliste, this),
                new DetailsWindowManager<Aufpunkte.AufpunktPosQuellenPosWindow>(ctrlButtonAPktQPktliste, this),
                new DetailsWindowManager<Bauteile.BauteilListeWindow>(ctrlButtonBauteilliste, this),
                new DetailsWindowManager<Positionen.PositionenListeWindow>(ctrlButtonPositionsliste, this),
                new DetailsWindowManager<Basisdaten.RpsfWindow>(ctrlButtonRpsfBasisdaten, this)
            };

            // Loaded is hooked before the timer starts, but a tick may still be queued before
            // Loaded runs; both paths only refresh license data.
            Loaded += MainMenu_Loaded;
            this.Closing += MainMenu_Closing;
            Closed += MainMenu_Closed;

            // AutoReset keeps the timer firing every interval until stopped. Interval is in
            // milliseconds, so 5 s becomes 5000.
            backgroundTimer.AutoReset = true;
            backgroundTimer.Interval = BACKGROUND_TICK_INTERVAL.TotalMilliseconds;
            backgroundTimer.Elapsed += BackgroundTimerElapsed;
            backgroundTimer.Start();
        }

        

        private void BackgroundTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed lands on a ThreadPool thread, but the step touches UI objects
            // and spawns WPF windows (LicenseWindow). Hopping onto the dispatcher
            // avoids cross-thread issues.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                // Checked on the UI thread when the queued callback runs, not when Elapsed fired.
                if (!licenseWindowOpen)
                {
                    UpdateLicenseInformation(showDialog: false);
                }
            }));
        }

        /// <summary>
        /// Two separate try blocks, so a failure while capturing layout still lets the project be
        /// saved.
        /// </summary>
        private void MainMenu_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // A fresh WindowLayoutState replaces the previous one and is then filled from this
                // window.
                App.USER_CONFIG.Content.MainMenuLayout = new Configuration.WindowLayoutState();
                App.USER_CONFIG.Content.MainMenuLayout.CaptureWindowLayout(this);

                // These values are only placed into the configuration content here;
                // MainMenu_Closed writes it to file.
                App.USER_CONFIG.Content.Workspaces = App.WORKSPACE_MANAGER.GetWorkspaces();
                App.USER_CONFIG.Content.RecentProjects = App.RECENT_PROJECT_MANAGER.GetRecentProjects().ToArray();
            }
            catch (Exception ex)
            {
                App.LOG.ErrorFormat("Error while trying to retrieve window layout information: {0}.", ex);
            }

            try
            {
                // A project without a folder is an unsaved new project, and its data is not
                // written here.
                if (App.CURRENT_PROJECT != null && !string.IsNullOrEmpty(App.CURRENT_PROJECT.Folder))
                {
                    App.CURRENT_PROJECT.Save();
                }
            }
            catch (Exception ex)
            {
                // The error is shown and logged, but e.Cancel is left untouched, so the window
                // still closes.
                InfoBox.Show("Fehler", "Fehler beim Speichern", "Die Projektdaten konnten nicht gespeichert werden in " + App.CURRENT_PROJECT.Folder + ".", ex.ToString(), null, false);
                App.LOG.ErrorFormat("Error while trying to save project data to {0}: {1}.", App.CURRENT_PROJECT.Folder, ex);
            }
        }

        private void MainMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before any project is loaded, while projectLoadedAt is still null, so no usage
            // is registered on this call.
            UpdateLicenseInformation(showDialog: false);

            // Reopen the last-active project. The license window is
            // shown only when the user clicks on the license status.
            if (!string.IsNullOrEmpty(App.USER_CONFIG.Content.ProjectFolder))
            {
                this.TryLoadProject(App.USER_CONFIG.Content.ProjectFolder);
            }
            // Covers both cases: no stored folder, and a load that failed and left no project set.
            if (App.CURRENT_PROJECT == null)
            {
                this.NewProject("Neues Projekt", null);
            }
        }

        /// <summary>
        /// Called from Loaded, from every timer tick, from InitializeProject and from a license
        /// click. Each call builds a new LicenseWindow owned by this window and optionally shows it
        /// modally. It then validates it, possibly registers usage, and fills the four license text
        /// fields.
        /// </summary>
        private void UpdateLicenseInformation(bool showDialog)
        {
            LicenseWindow lw = new LicenseWindow();
            lw.Owner = this;

            if (showDialog)
            {
                // The flag and the paused startup timer cover only the modal dialog. The finally
                // block restores both even if ShowDialog throws.
                licenseWindowOpen = true;
                License.LicenseInformation.PauseStartupTimer();
                try
                {
                    lw.ShowDialog();
                }
                finally
                {
                    License.LicenseInformation.ResumeStartupTimer();
                    licenseWindowOpen = false;
                }
            }

            // Runs whether or not the dialog was shown, before any LicenseInformation value is
            // read below.
            lw.Validate();

            // All three conditions must hold: a current project, a stamped load time, and at least
            // PROJECT_USAGE_DWELL elapsed. Once past the dwell, every later call (roughly every 5
            // s) calls RegisterProjectUsage again for the same ID.
            if (App.CURRENT_PROJECT != null && projectLoadedAt.HasValue && (DateTime.Now - projectLoadedAt.Value) >= PROJECT_USAGE_DWELL)
            {
                lw.LicenseInformation.RegisterProjectUsage(App.CURRENT_PROJECT.ID);
            }

            // A null or empty licensee shows TESTVERSION. An invalid license shows 0 remaining
            // days instead of RemainingDays.
            ctrlLicensedUser.Text = string.IsNullOrEmpty(lw.LicenseInformation.LicensedTo) ? "TESTVERSION" : lw.LicenseInformation.LicensedTo;
            ctrlLicenseDaysRemaining.Text = lw.LicenseInformation.IsValid ? lw.LicenseInformation.RemainingDays.ToString() : "0";
            ctrlLicenseDaysUsed.Text = lw.LicenseInformation.ConsumedDays.ToString();

            // Stays 0 without a project. With one, the boolean result is ignored, and whatever the
            // out parameter receives is shown, since C# requires the callee to assign it.
            int projectDays = 0;
            if (App.CURRENT_PROJECT != null)
            {
                lw.LicenseInformation.TryGetConsumedDaysForProject(App.CURRENT_PROJECT.ID, out projectDays);
            }
            ctrlLicenseDaysUsedProject.Text = projectDays.ToString();
        }

        private void MainMenu_Closed(object sender, EventArgs e)
        {
            // The user configuration is only written after a successful startup, while the window
            // manager is disposed in either case.
            if (App.STARTUP_SUCCESSFUL)
            {
                // Null for an unsaved project. The next Loaded then sees an empty folder and
                // starts a new project.
                App.USER_CONFIG.Content.ProjectFolder = App.CURRENT_PROJECT?.Folder;
                App.USER_CONFIG.SaveToFile(true);
            }
            App.WINDOW_MANAGER.Dispose();
        }

        private void ctrlButton3dAnsicht_Click(object sender, RoutedEventArgs e)
        {
            App.WINDOW_MANAGER.Open<Window3D.Window3D>();
        }

        private void ctrlButtonExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// A null or empty folder creates an unsaved project that is neither saved nor added to the
        /// recent list. A given folder is created first when missing.
        /// </summary>
        private void NewProject(string name, string folder)
        {
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                App.CURRENT_PROJECT = new Model.Project.Project(name, folder, legacyFormat: false, materialManager: App.MATERIAL_MANAGER);
            }
            catch (OperationCanceledException)
            {
                // the material selection was cancelled: the previous project stays
                return;
            }
            // Only a project with a folder is saved right away, so it exists on disk for the
            // recent-projects list.
            if (!string.IsNullOrEmpty(folder))
            {
                App.CURRENT_PROJECT.Save();
                App.RECENT_PROJECT_MANAGER.Add(folder);
            }
            this.InitializeProject();
        }

        /// <summary>
        /// Any exception from Load or from adding to the recent list is reported and
        /// InitializeProject is skipped. A failed Load leaves App.CURRENT_PROJECT unassigned by
        /// this call.
        /// </summary>
        private void TryLoadProject(string folder)
        {
            try
            {
                App.CURRENT_PROJECT = Model.Project.Project.Load(folder, App.MATERIAL_MANAGER, App.NUKLID_MANAGER);
                App.RECENT_PROJECT_MANAGER.Add(folder);
            }
            catch (Exception ex)
            {
                InfoBox.Show("Fehler", "Projekt wurde nicht geladen", "Fehler beim Laden des Projekts in Ordner " + folder + ": " + ex.Message, ex.ToString(), null, false);
                return;
            }
            this.InitializeProject();
        }

        /// <summary>
        /// Shared tail of NewProject and TryLoadProject; it expects App.CURRENT_PROJECT to be the
        /// project just created or loaded.
        /// </summary>
        private void InitializeProject()
        {
            if (App.CURRENT_PROJECT == null)
            {
                return;
            }

            // Start the per-project dwell timer. Usage is registered by
            // UpdateLicenseInformation once PROJECT_USAGE_DWELL has passed.
            projectLoadedAt = DateTime.Now;

            try
            {
                // A window manager failure is only reported. Title, scheduler and license refresh
                // below still run for the new project.
                App.WINDOW_MANAGER.SetProject(App.CURRENT_PROJECT);
            }
            catch (Exception ex)
            {
                InfoBox.Show("Fehler", "Projekt wurde nicht geladen", "Grafische Oberfläche konnte nicht aktualisiert werden: " + ex.Message, ex.ToString(), null, false);
            }
            this.UpdateProjectNameAndPath();

            // Each initialization creates a new Scheduler for the current project, using the
            // dispatcher of App.MAIN_WINDOW.
            App.CURRENT_PROJECT.VerteilungsBerechnungScheduler = new Scheduler(App.CURRENT_PROJECT, App.MAIN_WINDOW.Dispatcher);

            // projectLoadedAt was just set, so this refresh registers no usage. It updates the
            // per-project consumed days for the new project ID.
            this.UpdateLicenseInformation(showDialog: false);
        }

        private void UpdateProjectNameAndPath()
        {
            ctrlProjectTitle.Text = App.CURRENT_PROJECT.Name;
            // An unsaved project has a null Folder and shows the placeholder text instead.
            ctrlProjectSubtitle.Text = App.CURRENT_PROJECT.Folder ?? "(nicht gespeichert)";
        }

        private void ProjectTitleGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove throws InvalidOperationException unless the left mouse button is
            // down, hence both checks.
            if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void ctrlButtonLogs_Click(object sender, RoutedEventArgs e)
        {
            // Opens the log file in the user directory, by the file name the logging configurator
            // defines.
            Process.Start(Path.Combine(App.USER_DIR, Logging.Configurator.FILE_NAME));
        }

        /// <summary>
        /// Makes the four toggle buttons behave as a radio group. The checked one is disabled so it
        /// can't be clicked off, and the others are unchecked and re-enabled.
        /// </summary>
        private void ctrlButtonWorkspace_Checked(object sender, RoutedEventArgs e)
        {
            var buttons = new System.Windows.Controls.Primitives.ToggleButton[]
            {
                ctrlButtonWorkspace1, ctrlButtonWorkspace2, ctrlButtonWorkspace3, ctrlButtonWorkspace4
            };
            var checkedButton = (System.Windows.Controls.Primitives.ToggleButton)sender;
            // Ignores the event unless IsChecked is exactly true; a null or false state returns.
            if (checkedButton.IsChecked != true)
            {
                return;
            }

            foreach (var button in buttons)
            {
                if (button == checkedButton)
                {
                    continue;
                }
                button.IsChecked = false;
                button.IsEnabled = true;
            }
            checkedButton.IsEnabled = false;

            // Each button's DataContext carries the workspace key as a string. The cast throws if
            // it holds anything else.
            App.WORKSPACE_MANAGER.SwitchToWorkspace((string)checkedButton.DataContext);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Guarded because WINDOW_MANAGER may be unset when activation fires.
            if (App.WINDOW_MANAGER != null)
            {
                App.WINDOW_MANAGER.BringToFront(this);
            }
        }

        #region Context menu

        /// <summary>
        /// Lets a left click open the same menu as a right click. The opening handler is called
        /// directly with null args (it never reads e) to rebuild the items first. Handled stops
        /// further routing of the event.
        /// </summary>
        private void ctrlProjectStackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ctrlProjectContextMenu_ContextMenuOpening(sender, null);
                ctrlProjectContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Number of fixed menu items, captured on first opening. Items at that index and beyond
        /// are recent-project entries. Example: with 6 fixed items and 3 recent folders the menu
        /// holds 9, and the next opening removes index 6 until 6 remain.
        /// </summary>
        static int CTRL_PROJECT_CONTEXT_MENU_STATIC_ITEMS = 0;

        private void ctrlProjectContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (CTRL_PROJECT_CONTEXT_MENU_STATIC_ITEMS == 0)
            {
                CTRL_PROJECT_CONTEXT_MENU_STATIC_ITEMS = ctrlProjectContextMenu.Items.Count;
            }

            // Always removes at the first dynamic index, so each removal shifts the next dynamic
            // item into it.
            while (ctrlProjectContextMenu.Items.Count > CTRL_PROJECT_CONTEXT_MENU_STATIC_ITEMS)
            {
                ctrlProjectContextMenu.Items.RemoveAt(CTRL_PROJECT_CONTEXT_MENU_STATIC_ITEMS);
            }

            // Null folders are skipped. Each item stores its folder in DataContext, which the
            // click handler reads back to load it.
            foreach (var recentFolder in App.RECENT_PROJECT_MANAGER.GetRecentProjects())
            {
                if (recentFolder != null)
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = recentFolder + " öffnen";
                    menuItem.DataContext = recentFolder;
                    menuItem.Click += (sender2, e2) =>
                    {
                        var folder = (string)((MenuItem)sender2).DataContext;
                        this.TryLoadProject(folder);
                    };
                    ctrlProjectContextMenu.Items.Add(menuItem);
                }
            }
        }

        private void ctrlProjectContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Restores hit testing that was disabled when the menu opened.
            ctrlProjectStackPanel.IsHitTestVisible = true;
        }

        private void ctrlProjectContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // While the menu is open, clicks on the panel don't reach
            // ctrlProjectStackPanel_MouseDown, so the menu isn't rebuilt and reopened.
            ctrlProjectStackPanel.IsHitTestVisible = false;
        }

        private void ctrlProjectContextMenu_ChangeProjectNameClick(object sender, RoutedEventArgs e)
        {
            if (App.CURRENT_PROJECT == null)
            {
                return;
            }

            UI.Projekt.ProjektNameWindow projektNameWindow = new Projekt.ProjektNameWindow();
            projektNameWindow.ctrlName.Text = App.CURRENT_PROJECT.Name;

            var res = projektNameWindow.ShowDialog();
            // ShowDialog returns bool?, and only true applies the new name. The title is refreshed
            // either way.
            if (res.HasValue && res.Value)
            {
                App.CURRENT_PROJECT.Name = projektNameWindow.ctrlName.Text;
            }

            this.UpdateProjectNameAndPath();
        }

        private void ctrlProjectContextMenu_NewProjectClick(object sender, RoutedEventArgs e)
        {
            var name = "Neues Projekt";
            // Suggested folder derived from the name and the recent projects, editable in the
            // dialog.
            var folder = ProjectFolderBrowser.GetSuitableStorageFolder(name, App.RECENT_PROJECT_MANAGER.GetRecentProjects());

            Projekt.NeuesProjektWindow dialog = new Projekt.NeuesProjektWindow();
            dialog.ctrlName.Text = name;
            dialog.ctrlFolder.Text = folder;

            var res = dialog.ShowDialog();
            // A cancelled dialog creates nothing and keeps the current project.
            if (res.HasValue && res.Value)
            {
                name = dialog.ctrlName.Text;
                folder = dialog.ctrlFolder.Text;
                this.NewProject(name, folder);
            }
        }

        private void ctrlProjectContextMenu_OpenProjectClick(object sender, RoutedEventArgs e)
        {
            // The browser starts in the current project's folder, else the first recent project,
            // else null when there are none.
            var folder = ProjectFolderBrowser.Open(App.CURRENT_PROJECT?.Folder ?? App.RECENT_PROJECT_MANAGER.GetRecentProjects().FirstOrDefault(), createIfNotExists: false);
            if (folder != null)
            {
                this.TryLoadProject(folder);
            }
        }

        private void ctrlProjectContextMenu_SaveProjectClick(object sender, RoutedEventArgs e)
        {
            // An unsaved project has no folder, so Save goes through Save As instead.
            if (string.IsNullOrEmpty(App.CURRENT_PROJECT.Folder))
            {
                this.ctrlProjectContextMenu_SaveAsProjectClick(sender, e);
                return;
            }
            App.CURRENT_PROJECT.Save();
            App.RECENT_PROJECT_MANAGER.Add(App.CURRENT_PROJECT.Folder);
        }

        private void ctrlProjectContextMenu_SaveAsProjectClick(object sender, RoutedEventArgs e)
        {
            string name = App.CURRENT_PROJECT.Name;
            string folder = App.CURRENT_PROJECT.Folder;
            if (string.IsNullOrEmpty(folder))
            {
                // Suggests a folder only for an unsaved project; a saved one starts from its own
                // folder.
                folder = ProjectFolderBrowser.GetSuitableStorageFolder(name, App.RECENT_PROJECT_MANAGER.GetRecentProjects());
            }

            var dlg = new Projekt.ProjektSpeichernUnterWindow();
            dlg.ctrlName.Text = name;
            dlg.ctrlFolder.Text = folder;
            // The legacy-format checkbox is only enabled for legacy projects. Its state goes to
            // SaveAs, where unchecked or indeterminate becomes false.
            dlg.ctrlAltesFormat.IsEnabled = App.CURRENT_PROJECT.LegacyFormat;

            var res = dlg.ShowDialog();
            if (res.HasValue && res.Value)
            {
                name = dlg.ctrlName.Text;
                folder = dlg.ctrlFolder.Text;
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                App.CURRENT_PROJECT.SaveAs(name, folder, dlg.ctrlAltesFormat.IsChecked.GetValueOrDefault());
                // Uses the project's Folder as set by SaveAs, not the dialog's text.
                App.RECENT_PROJECT_MANAGER.Add(App.CURRENT_PROJECT.Folder);
                this.UpdateProjectNameAndPath();
            }
        }

        private void ctrlProjectContextMenu_CloseProjectClick(object sender, RoutedEventArgs e)
        {
            // Replaces the current project with an unsaved new one without saving it first. If the
            // material selection is cancelled, the current project stays.
            this.NewProject("Neues Projekt", null);
        }
        #endregion // Context menu

        private void ctrlTextVersionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VersionsInfoWindow versionsInfoWindow = new VersionsInfoWindow();
            versionsInfoWindow.ShowDialog();
        }

        /// <summary>
        /// Accepted settings are copied into App.SETTINGS and into both configuration contents.
        /// Only the application configuration is written to file here; the user configuration is
        /// written in MainMenu_Closed.
        /// </summary>
        private void ctrlButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow sw = new SettingsWindow();
            sw.Initialize(App.SETTINGS);
            var res = sw.ShowDialog();
            if (res.HasValue && res.Value)
            {
                sw.GetSettings(App.SETTINGS);
                App.SETTINGS.WriteToUserConfiguration(App.USER_CONFIG.Content);
                App.SETTINGS.WriteToApplicationConfiguration(App.APPLICATION_CONFIG.Content);
                App.APPLICATION_CONFIG.SaveToFile(false);

                // Notify windows of changed settings
                App.WINDOW_MANAGER.AppSettingsChanged();
            }
        }

        private void LicenseClicked(object sender, RoutedEventArgs e)
        {
            // The only path that shows the license dialog modally.
            UpdateLicenseInformation(showDialog: true);
        }
    }
}
