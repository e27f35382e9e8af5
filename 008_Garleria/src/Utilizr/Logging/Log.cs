using System;
using System.Globalization;
using System.IO;
using Utilizr.Logging.Loggers;

namespace Utilizr.Logging
{
    public static class Log
    {
        private static string _appName;

        public static void BasicConfigure(string logFile, string appName, string[] categories, LoggingLevel level, string format, bool append)
        {
            _appName = appName;
            LogC.Level = level;
            if (!append && File.Exists(logFile))
                File.Delete(logFile);
            LogC.FileName = logFile;
        }

        public static Logger GetLogger(string name) => new Logger(name);

        public static void Info(string message) => Write(LoggingLevel.Info, null, message);

        public static void Info(string message, params object[] args) => Write(LoggingLevel.Info, null, message, args);

        public static void Info(string category, string message, params object[] args) => Write(LoggingLevel.Info, category, message, args);

        public static void Debug(string category, string message, params object[] args) => Write(LoggingLevel.DEBUG, category, message, args);

        public static void Warning(string category, string message, params object[] args) => Write(LoggingLevel.Warning, category, message, args);

        public static void Error(string category, string message, params object[] args) => Write(LoggingLevel.Error, category, message, args);

        public static void Exception(Exception ex) => Exception(LoggingLevel.Error, null, ex, null);

        public static void Exception(Exception ex, string message, params object[] args) => Exception(LoggingLevel.Error, null, ex, message, args);

        public static void Exception(string category, Exception ex) => Exception(LoggingLevel.Error, category, ex, null);

        public static void Exception(string category, Exception ex, string message, params object[] args) => Exception(LoggingLevel.Error, category, ex, message, args);

        public static void Exception(LoggingLevel level, Exception ex, string message, params object[] args) => Exception(level, null, ex, message, args);

        public static void Exception(LoggingLevel level, string category, Exception ex, string message, params object[] args)
        {
            string text = message == null ? ex?.ToString() : Format(message, args) + Environment.NewLine + ex;
            Write(level, category, text);
        }

        internal static void Write(LoggingLevel level, string category, string message, params object[] args)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}",
                DateTime.Now, level, category ?? _appName, Format(message, args));
            LogC.Write(level, line);
        }

        private static string Format(string message, object[] args)
        {
            if (args == null || args.Length == 0)
                return message;
            try
            {
                return string.Format(message, args);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(", ", args);
            }
        }
    }
}
