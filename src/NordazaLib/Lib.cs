/*
 * Configures log4net process-wide: BasicConfigurator attaches one rolling file appender to the
 * root logger, which writes the date, padded level and message on each line.
 */
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace NordazaLib
{
    public static class Lib
    {
        // Logs to LOG_FILENAME, rolled daily; MinimalLock lets a second copy log too.
        public static void InitAll()
        {
            var appender = new RollingFileAppender
            {
                File = NxPath.LOG_FILENAME,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "-yyyy-MM-dd",
                LockingModel = new FileAppender.MinimalLock(),
                Layout = new PatternLayout("%date %-5level %message%newline")
            };
            // Appenders apply their set properties only in ActivateOptions, so it must run before
            // Configure.
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
        }
    }
}
