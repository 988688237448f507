using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using System;
using System.IO;

namespace iPrint.Common.Logging
{
    /// <summary>
    /// Summary description for Logger.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Fetched on the first StartLogger call and then kept, so a later call with another name
        /// still logs through the first logger.
        /// </summary>
        private static ILogger iLogger;

        private static string DefaultLoggerName = "iPrintLogger";

        /// <summary>
        /// Passed to log4net as the stack boundary, so caller location, such as the file name
        /// pattern, reports the caller of these methods rather than Logger.
        /// </summary>
        private static readonly Type ThisDeclaringType = typeof(Logger);

        private static CommonConfiguration config = new CommonConfiguration();
        
        /// <summary>
        /// Initialize Logger
        /// </summary>
        public static void StartLogger(string LoggerName = null)
        {
            if (string.IsNullOrEmpty(LoggerName))
            {
                LoggerName = DefaultLoggerName;
            }
            //file info to check existance of config file.
            FileInfo configFile;

            if (iLogger == null)
            {
                iLogger = LogManager.GetLogger(LoggerName).Logger;
            }

            // Drops any earlier configuration so a restart applies the config file afresh. If no
            // config file is found, nothing is configured afterwards.
            LogManager.ResetConfiguration();

            // Set before configuring, so appenders created from the config file can read these
            // properties.
            log4net.GlobalContext.Properties["systemdrive"] = CommonConfiguration.SystemDrive;
            log4net.GlobalContext.Properties["username"] = config.LoggedInUserName;

            // First the logger's own config file from the base directory
            // then the default config file
            var LoggerConfigFile = AppDomain.CurrentDomain.BaseDirectory + "\\" + LoggerName + ".log4net";
            // Falls back to the default logger's config when no file exists for this name.
            if (!File.Exists(LoggerConfigFile))
            {
                LoggerConfigFile = AppDomain.CurrentDomain.BaseDirectory + "\\" + DefaultLoggerName + ".log4net";
            }

            configFile = new FileInfo(LoggerConfigFile);

            if (configFile.Exists)
            {
                // Also watches the file and reconfigures when it changes.
                XmlConfigurator.ConfigureAndWatch(configFile);
            }
            if (iLogger != null)
            {
                Info("Logger Started...");
            }
        }

        /// <summary>
        /// Stop Logger
        /// </summary>
        public static void StopLogger()
        {
            // Logged before shutdown, because shutdown closes the appenders.
            Logger.Info("Logger Stopped.");
            log4net.LogManager.Shutdown();
        }

        /// <summary>
        /// Call the appropriate Level function in Log4Net
        /// </summary>
        private static void Log(Level level, string message, Exception e)
        {
            // Messages sent before StartLogger are dropped silently.
            if (iLogger != null)
            {
                iLogger.Log(ThisDeclaringType, level, message, e);
            }
        }

        /// <summary>
        /// Log a Debug Message
        /// </summary>
        public static void Debug(string format, params object[] args)
        {
            // String.Format runs even with no args, so literal braces in the text must be doubled
            // (see JSonHelper.Format), or it throws FormatException.
            Log(Level.Debug, String.Format(format, args), null);
        }

        /// <summary>
        /// Log an Info message
        /// </summary>
        public static void Info(string format, params object[] args)
        {
            Log(Level.Info, String.Format(format, args), null);
        }

        /// <summary>
        /// Log a Warn message
        /// </summary>
        public static void Warn(string format, params object[] args)
        {
            Log(Level.Warn, String.Format(format, args), null);
        }

        /// <summary>
        /// Log an Error message
        /// </summary>
        public static void Error(string format, params object[] args)
        {

            Log(Level.Error, String.Format(format, args), null);
        }

        /// <summary>
        /// Log a Fatal message
        /// </summary>
        public static void Fatal(string format, params object[] args)
        {
            Log(Level.Fatal, String.Format(format, args), null);
        }

        /// <summary>
        /// Log a Debug message and exception
        /// </summary>
        public static void Debug(Exception e, string format, params object[] args)
        {
            Log(Level.Debug, String.Format(format, args), e);
        }

        /// <summary>
        /// Log an Info message and exception
        /// </summary>
        public static void Info(Exception e, string format, params object[] args)
        {
            Log(Level.Info, String.Format(format, args), e);
        }

        /// <summary>
        /// Log a Warn message and exception
        /// </summary>
        public static void Warn(Exception e, string format, params object[] args)
        {
            Log(Level.Warn, String.Format(format, args), e);
        }

        /// <summary>
        /// Log an Error message and exception
        /// </summary>
        public static void Error(Exception e, string format, params object[] args)
        {
            Log(Level.Error, String.Format(format, args), e);
        }

        /// <summary>
        /// Log a Fatal message and exception
        /// </summary>
        public static void Fatal(Exception e, string format, params object[] args)
        {

            Log(Level.Fatal, String.Format(format, args), e);
        }
    }
}
