/*
 * Appends INFO and ERROR entries to a log file under the local application data folder, with one
 * file for each yyyyMMdd date. Any failure while building or writing an entry is swallowed, so
 * logging calls do not throw to their callers.
 */
using System;
using System.IO;

namespace QuadaRel
{
    internal static class AppDiagnostics
    {
        private static readonly object Sync = new object();

        public static void LogInfo(string message)
        {
            Write("INFO", message, null);
        }

        public static void LogError(string message, Exception ex = null)
        {
            Write("ERROR", message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            try
            {
                var logDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "QuadaRel",
                    "logs");
                Directory.CreateDirectory(logDir);

                var logPath = Path.Combine(logDir, $"app-{DateTime.Now:yyyyMMdd}.log");
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
                if (ex != null)
                {
                    // The exception's ToString text follows the header line; it carries the
                    // message and any stack trace.
                    line += Environment.NewLine + ex;
                }

                // The lock serializes appends from threads in this process. Each entry ends with a
                // blank line.
                lock (Sync)
                {
                    File.AppendAllText(logPath, line + Environment.NewLine + Environment.NewLine);
                }
            }
            catch
            {
                // ignore logging failures
            }
        }
    }
}
