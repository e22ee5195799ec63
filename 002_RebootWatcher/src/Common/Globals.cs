using System;
using System.IO;
using RebootLib.Models;

namespace RebootWatcher.Common
{
    /// <summary>
    /// State shared by the whole program: the loaded settings and the log.
    /// </summary>
    public static class Globals
    {
        public static FullSettings Settings { get; set; }

        public static Logger Log { get; } = new Logger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RebootWatcher.log"));
    }
}
