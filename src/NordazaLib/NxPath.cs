using System;
using System.IO;

namespace NordazaLib
{
    // Every path lies beside the program's own files, whatever the working directory.
    public static class NxPath
    {
        public static readonly string LOG_PATH = Path.Combine(AppContext.BaseDirectory, "log");
        // Rolled logs are named LOG_FILENAME + "-yyyy-MM-dd".
        public static readonly string LOG_FILENAME = Path.Combine(LOG_PATH, "Program.log");
        public static readonly string STOP_FILE = Path.Combine(AppContext.BaseDirectory, "stop");
        public static readonly string CONFIG_FILE = Path.Combine(AppContext.BaseDirectory, "config.txt");
    }
}
