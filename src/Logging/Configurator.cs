/*
 * Configures log4net in code rather than from a file. A timestamped line layout feeds one
 * size-based rolling file appender that writes ralrarex.log into the given folder, and the
 * appender is attached to this assembly's repository.
 */
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace RALRAREX.Application.Logging
{
    /// <summary>
    /// Sets log4net up to write the program's log file.
    /// </summary>
    public static class Configurator
    {
        public const string FILE_NAME = "ralrarex.log";

        public static void Configure(string logDir)
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            // log4net objects apply their properties only in ActivateOptions, so it must run after
            // the setup and before use.
            layout.ActivateOptions();

            var appender = new RollingFileAppender
            {
                File = Path.Combine(logDir, FILE_NAME),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "5MB",
                MaxSizeRollBackups = 3,
                Layout = layout
            };
            appender.ActivateOptions();

            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Configurator).Assembly), appender);
        }
    }
}
