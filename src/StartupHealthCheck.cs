using System;
using System.Collections.Generic;
using System.IO;

namespace QuadaRel
{
    /// <summary>
    /// Checks the folders that AppPaths resolved before the database is opened; each problem
    /// becomes one Persian warning, and an empty list means all is well.
    /// </summary>
    internal static class StartupHealthCheck
    {
        public static List<string> Validate(AppPaths paths)
        {
            var errors = new List<string>();

            // Writing and removing a probe file is the only sure test of write access.
            try
            {
                var probe = Path.Combine(paths.DataDirectory, ".write_test_" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
            }
            catch
            {
                errors.Add("پوشه داده‌های برنامه قابل نوشتن نیست: " + paths.DataDirectory);
            }

            var databaseFolder = Path.GetDirectoryName(Path.GetFullPath(paths.DatabasePath));
            if (!string.IsNullOrEmpty(databaseFolder) && !Directory.Exists(databaseFolder))
            {
                errors.Add("پوشه پایگاه داده وجود ندارد: " + databaseFolder);
            }

            return errors;
        }
    }
}
