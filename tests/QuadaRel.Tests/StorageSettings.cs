using System;
using System.IO;

namespace QuadaRel.Tests
{
    /// <summary>
    /// Writes storage_settings.json beside the test assembly, where AppPaths and DatabaseService
    /// read it, and removes it on dispose. Tests run one at a time (xunit.runner.json), so no
    /// other test sees the file.
    /// </summary>
    internal sealed class StorageSettings : IDisposable
    {
        public static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "storage_settings.json");

        public StorageSettings(string json)
        {
            File.WriteAllText(FilePath, json);
        }

        public void Dispose()
        {
            File.Delete(FilePath);
        }
    }
}
