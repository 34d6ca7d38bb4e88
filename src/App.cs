using System;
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

        [STAThread]
        public static void Main()
        {
        }
    }
}
