/*
 * Starts the WPF program and holds its globals. Main creates the user folder, sets up logging and
 * builds a WPF Application whose unhandled dispatcher exceptions are logged, shown and marked
 * handled. It then fills the static fields in a fixed order: the configuration files, the settings
 * built from them, the material and nuclide managers from sysdata, the recent-project and
 * workspace managers from the user configuration, and last the main menu. Any exception in that
 * chain is logged and shown, and Main returns before the message loop, leaving STARTUP_SUCCESSFUL
 * false.
 */
using System;
using System.Globalization;
using System.IO;
using log4net;

namespace RALRAREX.Application
{
    /// <summary>
    /// The program's start and its globals. A static class, not a System.Windows.Application, so that
    /// the code that does not name a WPF type can run without WPF.
    /// </summary>
    public static class App
    {
        public static readonly ILog LOG = LogManager.GetLogger(typeof(App));

        public static readonly string BIN_DIR = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The trailing separator is trimmed so that GetDirectoryName yields the parent of the
        /// binary folder rather than the folder itself; for a base directory "X\bin\" this gives
        /// "X\bin", then "X", then "X\sysdata".
        /// </summary>
        public static readonly string SYSDATA_DIR = Path.Combine(Path.GetDirectoryName(BIN_DIR.TrimEnd('\\', '/')), "sysdata");
        /// <summary>
        /// Per-user folder under local application data; the log file and the user configuration
        /// file live here.
        /// </summary>
        public static readonly string USER_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RALRAREX4D");
        public static readonly CultureInfo CULTURE = CultureInfo.InvariantCulture;
        internal static readonly License.Rights RIGHTS = new License.Rights("Aktuell");
        public static System.Windows.Window MAIN_WINDOW;
        public static bool STARTUP_SUCCESSFUL;
        public static Configuration.ConfigurationFile<Configuration.User> USER_CONFIG;
        public static Configuration.ConfigurationFile<Configuration.Application> APPLICATION_CONFIG;
        public static Configuration.ConfigurationFile<Configuration.Application> DEFAULT_APPLICATION_CONFIG;
        public static UI.IRecentProjectManager RECENT_PROJECT_MANAGER;
        public static Model.Settings.ProgramSettings SETTINGS;
        public static Model.Basics.MaterialManager MATERIAL_MANAGER;
        public static Model.Basics.NuklidManager NUKLID_MANAGER;
        public static UI.WindowManager WINDOW_MANAGER;
        public static UI.WorkspaceManager WORKSPACE_MANAGER;
        public static Model.Project.Project CURRENT_PROJECT;

        [STAThread]
        public static void Main()
        {
            // the license store writes here too
            Directory.CreateDirectory(USER_DIR);
            // The log file is written into USER_DIR, so the directory has to exist before this
            // call.
            Logging.Configurator.Configure(USER_DIR);
            LOG.InfoFormat("Start: {0}", Utils.ProgramVersionHelper.VERSION);

            // Closing the main menu ends app.Run even while other windows are still open.
            var app = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose };
            // Marking the exception handled keeps the program running after an unexpected error on
            // the UI thread instead of ending it.
            app.DispatcherUnhandledException += (sender, e) =>
            {
                LOG.Error("Unhandled exception.", e.Exception);
                UI.InfoBox.Show("Fehler", "Unerwarteter Fehler", e.Exception.Message, e.Exception.ToString(), null, unhandledException: true);
                e.Handled = true;
            };

            // Created before the try block because the workspace manager below receives it.
            WINDOW_MANAGER = new UI.WindowManager();
            UI.MainMenu mainMenu = null;
            try
            {
                USER_CONFIG = new Configuration.ConfigurationFile<Configuration.User>("Benutzer", Path.Combine(USER_DIR, Configuration.User.FILE_NAME), loadFromFile: true);
                // The application configuration comes from sysdata and is also given the path of
                // the defaults file; DEFAULT_APPLICATION_CONFIG below reads that defaults file on
                // its own.
                APPLICATION_CONFIG = new Configuration.ConfigurationFile<Configuration.Application>("Anwendung", Path.Combine(SYSDATA_DIR, Configuration.Application.FILE_NAME), Path.Combine(SYSDATA_DIR, Configuration.Application.DEFAULTS_FILE_NAME), loadFromFile: true);
                DEFAULT_APPLICATION_CONFIG = new Configuration.ConfigurationFile<Configuration.Application>("Standard", Path.Combine(SYSDATA_DIR, Configuration.Application.DEFAULTS_FILE_NAME), loadFromFile: true);
                // Needs both configurations loaded, which is why the settings come after the three
                // configuration files.
                SETTINGS = new Model.Settings.ProgramSettings(USER_CONFIG.Content, APPLICATION_CONFIG.Content);
                MATERIAL_MANAGER = new Model.Basics.MaterialManager(SYSDATA_DIR);
                NUKLID_MANAGER = new Model.Basics.NuklidManager(SYSDATA_DIR);
                RECENT_PROJECT_MANAGER = new UI.RecentProjectManager(USER_CONFIG.Content.RecentProjects);
                // the windows of the main menu's buttons
                WORKSPACE_MANAGER = new UI.WorkspaceManager(USER_CONFIG.Content.Workspaces, WINDOW_MANAGER,
                    typeof(UI.Window3D.Window3D), typeof(UI.Quellen.QuellenListeWindow), typeof(UI.Aufpunkte.AufpunktListeWindow),
                    typeof(UI.Aufpunkte.AufpunktPosQuellenPosWindow), typeof(UI.Bauteile.BauteilListeWindow),
                    typeof(UI.Positionen.PositionenListeWindow), typeof(UI.Basisdaten.RpsfWindow));

                mainMenu = new UI.MainMenu();
                MAIN_WINDOW = mainMenu;
                app.MainWindow = mainMenu;
                // With no saved layout the main menu keeps its own default size and position.
                USER_CONFIG.Content.MainMenuLayout?.ApplyWindowLayout(mainMenu);
                // after the main menu has loaded its project and its buttons have found their windows
                mainMenu.Loaded += (sender, e) => mainMenu.ctrlButtonWorkspace1.IsChecked = true;
                mainMenu.Show();
                // Set only once Show has returned without an exception.
                STARTUP_SUCCESSFUL = true;
            }
            catch (Exception ex)
            {
                LOG.Error("Startup failed.", ex);
                UI.InfoBox.Show("Fehler", "Programmstart fehlgeschlagen", ex.Message, ex.ToString(), null, unhandledException: true);
                // mainMenu is still null when the failure happened before it was constructed.
                // Returning here skips app.Run, so the program ends.
                mainMenu?.Close();
                return;
            }

            // Runs the message loop; it returns when the main menu closes.
            app.Run();
        }
    }
}
