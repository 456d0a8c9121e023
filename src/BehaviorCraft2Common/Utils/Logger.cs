/*
 * Appends single lines of text to a log file at a static, settable path, opening and closing the
 * file again on every call.
 */
using System.IO;

namespace BehaviorCraft2Common.Utils
{
    /// <summary>
    /// Static logger. 
    /// </summary>
    public static class Logger
    {
        private static StreamWriter writer;

        private static string logPath = "c:\\btlog.log";

        public static string LogPath { get { return logPath; } set { logPath = value; } }
        public static void WriteLine(string text)
        {
            // Passing true appends to an existing file instead of overwriting it, and the using
            // block flushes and closes it after each line.
            using (writer = new StreamWriter(logPath, true))
            {
                writer.WriteLine(text);
            }
        }
    }
}
