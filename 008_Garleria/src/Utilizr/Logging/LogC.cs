using System;
using System.IO;
using System.Text;

namespace Utilizr.Logging
{
    public static class LogC
    {
        private static readonly object LOCK = new object();
        private static StreamWriter _writer;
        private static string _fileName;

        public static string FileName
        {
            get => _fileName;
            set
            {
                lock (LOCK)
                {
                    _writer?.Dispose();
                    _writer = null;
                    _fileName = value == null || Path.IsPathRooted(value)
                        ? value
                        : Path.Combine(Info.AppInfo.LogDirectory, value);
                }
            }
        }

        public static LoggingLevel Level { get; set; } = LoggingLevel.Info;

        internal static void Write(LoggingLevel level, string line)
        {
            if (level < Level)
                return;

            lock (LOCK)
            {
                if (_fileName == null)
                    return;
                if (_writer == null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                    _writer = new StreamWriter(new FileStream(_fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 1 << 16), Encoding.UTF8, 1 << 16) { AutoFlush = true };
                }
                _writer.WriteLine(line);
            }
        }

        public static void Flush()
        {
            lock (LOCK)
                _writer?.Flush();
        }
    }
}
