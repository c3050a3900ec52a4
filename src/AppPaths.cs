/*
 * Works out the folders and files the application uses, all resolved once in the constructor. The
 * project root is the base directory when it holds one of the Python helper files; otherwise it is
 * the fallback folder probed below. The settings files, the processed-files log and the default
 * database sit directly in that root. storage_settings.json may redirect the database through its
 * db_path value.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace QuadaRel
{
    internal sealed class AppPaths
    {
        public AppPaths()
        {
            ProjectRoot = ResolveProjectRoot();
            DataDirectory = ProjectRoot;
            StorageSettingsPath = Path.Combine(DataDirectory, "storage_settings.json");
            PdfSettingsPath = Path.Combine(DataDirectory, "pdf_folder_settings.json");
            ProcessedLogPath = Path.Combine(DataDirectory, "processed_files.txt");
            // Must run last: ResolveDatabasePath reads DataDirectory and StorageSettingsPath,
            // which are still null until the lines above assign them.
            DatabasePath = ResolveDatabasePath();
        }

        public string ProjectRoot { get; }

        public string DataDirectory { get; }

        public string DatabasePath { get; }

        public string PdfSettingsPath { get; }

        public string ProcessedLogPath { get; }

        public string StorageSettingsPath { get; }

        private static string ResolveProjectRoot()
        {
            // Trailing separators are removed, so the base directory, when returned as the root,
            // ends in a folder name rather than a slash.
            var current = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var probeFiles = new[]
            {
                Path.Combine(current, "pdf_metadata_bridge.py"),
                Path.Combine(current, "pdf_scanner_engine.py"),
                Path.Combine(current, "python", "python.exe")
            };

            foreach (var probe in probeFiles)
            {
                if (File.Exists(probe))
                {
                    return current;
                }
            }

            // Otherwise climbs four levels, such as from bin\Debug under the project, and accepts
            // that folder only if it holds QuadaRel\pdf_metadata_bridge.py.
            var fallback = Path.GetFullPath(Path.Combine(current, "..", "..", "..", ".."));
            var fallbackBridge = Path.Combine(fallback, "QuadaRel", "pdf_metadata_bridge.py");
            if (File.Exists(fallbackBridge))
            {
                return fallback;
            }

            return current;
        }

        private string ResolveDatabasePath()
        {
            var defaultPath = Path.Combine(DataDirectory, "db.sqlite3");
            if (!File.Exists(StorageSettingsPath))
            {
                return defaultPath;
            }

            try
            {
                var payload = File.ReadAllText(StorageSettingsPath);
                var data = JObject.Parse(payload);
                var configured = data.Value<string>("db_path");
                // A missing or blank db_path falls back to db.sqlite3 in the data directory. Any
                // other value is returned exactly as written, so a relative path is not joined to
                // DataDirectory.
                return string.IsNullOrWhiteSpace(configured) ? defaultPath : configured;
            }
            catch
            {
                // A file that cannot be read, or text that does not parse as a JSON object, also
                // falls back to the default path.
                return defaultPath;
            }
        }
    }
}
