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
        public static readonly string SYSDATA_DIR = Path.Combine(Path.GetDirectoryName(BIN_DIR.TrimEnd('\\', '/')), "sysdata");
        public static readonly string USER_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RALRAREX4D");
        public static readonly CultureInfo CULTURE = CultureInfo.InvariantCulture;
        internal static readonly License.Rights RIGHTS = new License.Rights("Aktuell");
        public static System.Windows.Window MAIN_WINDOW;
        public static bool STARTUP_SUCCESSFUL;
        public static Configuration.ConfigurationFile<Configuration.User> USER_CONFIG;
        public static Configuration.ConfigurationFile<Configuration.Application> APPLICATION_CONFIG;
        public static Configuration.ConfigurationFile<Configuration.Application> DEFAULT_APPLICATION_CONFIG;
        public static UI.IRecentProjectManager RECENT_PROJECT_MANAGER;
        public static Model.Basics.MaterialManager MATERIAL_MANAGER;
        public static Model.Basics.NuklidManager NUKLID_MANAGER;
        public static Model.Project.Project CURRENT_PROJECT;

        [STAThread]
        public static void Main()
        {
        }
    }
}
