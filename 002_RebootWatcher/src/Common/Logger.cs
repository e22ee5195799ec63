using System;
using System.IO;

namespace RebootWatcher.Common
{
    /// <summary>
    /// Appends time-stamped lines to a log file.
    /// </summary>
    public class Logger
    {
        private readonly string _file;

        public Logger(string file)
        {
            _file = file;
        }

        public void Information(string message)
        {
            Write("INFO", message);
        }

        public void Warning(string message)
        {
            Write("WARNING", message);
        }

        public void Error(string source, string message)
        {
            Write("ERROR", source + ": " + message);
        }

        private void Write(string level, string message)
        {
            try
            {
                File.AppendAllText(_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message + Environment.NewLine);
            }
            catch (Exception)
            {
                // The user instance may have no write access to the program folder; a log line
                // that cannot be written must not end the program.
            }
        }
    }
}
