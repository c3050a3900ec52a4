/*
 * Checks that StartupHealthCheck reports nothing for the default paths. It must report exactly one
 * warning, naming the folder, when storage_settings.json points the database into a folder that
 * does not exist.
 */
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace QuadaRel.Tests
{
    public class StartupTests
    {
        [Fact]
        public void HealthCheck_WarnsOnlyWhenTheDatabaseFolderIsMissing()
        {
            Assert.Empty(StartupHealthCheck.Validate(new AppPaths()));

            var missing = Path.Combine(Path.GetTempPath(), "quadarel-missing-" + System.Guid.NewGuid().ToString("N"));
            using (new StorageSettings(JsonConvert.SerializeObject(new { db_path = Path.Combine(missing, "db.sqlite3") })))
            {
                var warning = Assert.Single(StartupHealthCheck.Validate(new AppPaths()));
                Assert.Contains(missing, warning);
            }
        }
    }
}
