using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Text;

namespace GarlaRel.Helper
{
    /// <summary>
    /// Writes the program's own log through log4net into the "logs" folder under the program
    /// folder, the folder the log menu opens. log4net is configured here in code on first use, so
    /// no XML section is needed in the config file.
    /// </summary>
    public static class LogHelper
    {
        private const string LoggerName = "GarlaRel";
        private static readonly object initLock = new object();
        private static ILog logger;

        public static void WriteLog(string tag, string message)
        {
            try
            {
                string text = string.IsNullOrEmpty(tag) ? message : string.Format("[{0}] {1}", tag, message);
                GetLogger().Info(text);
            }
            catch (Exception)
            {
                // Logging must never break the caller.
            }
        }

        private static ILog GetLogger()
        {
            if (logger != null)
            {
                return logger;
            }

            lock (initLock)
            {
                if (logger == null)
                {
                    PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                    layout.ActivateOptions();

                    // One file per run of sizes up to 10 MB, keeping the last 10 rolled files.
                    RollingFileAppender appender = new RollingFileAppender();
                    appender.Name = "GarlaRelRollingFile";
                    appender.File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "GarlaRel.log");
                    appender.AppendToFile = true;
                    appender.Encoding = Encoding.UTF8;
                    appender.RollingStyle = RollingFileAppender.RollingMode.Size;
                    appender.MaximumFileSize = "10MB";
                    appender.MaxSizeRollBackups = 10;
                    appender.StaticLogFileName = true;
                    // The minimal lock keeps the file readable and writable by others between
                    // writes, so the log can be opened while the program runs.
                    appender.LockingModel = new FileAppender.MinimalLock();
                    appender.Layout = layout;
                    appender.ActivateOptions();

                    Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LogHelper).Assembly);
                    Logger own = (Logger)hierarchy.GetLogger(LoggerName);
                    own.AddAppender(appender);
                    own.Additivity = false;
                    own.Level = Level.All;

                    // When nothing else configured log4net, other log4net loggers of the program
                    // write into the same file.
                    if (!hierarchy.Configured)
                    {
                        hierarchy.Root.AddAppender(appender);
                        hierarchy.Root.Level = Level.All;
                        hierarchy.Configured = true;
                    }

                    logger = LogManager.GetLogger(typeof(LogHelper).Assembly, LoggerName);
                }
            }

            return logger;
        }
    }
}
