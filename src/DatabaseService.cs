using System.IO;
using Newtonsoft.Json.Linq;
using QuadaRel.Correspondence.Services;

namespace QuadaRel
{
    /// <summary>
    /// Database setup for the whole program: the correspondence repository and the program's own
    /// settings, all on the paths that AppPaths resolved.
    /// </summary>
    internal sealed class DatabaseService
    {
        private readonly AppPaths _paths;

        /// <summary>
        /// Building the repository creates or upgrades the schema, so a bad database path fails
        /// here, at startup.
        /// </summary>
        public DatabaseService(AppPaths paths)
        {
            _paths = paths;
            Correspondence = new CorrespondenceRepository(paths);
        }

        public CorrespondenceRepository Correspondence { get; }

        /// <summary>
        /// Reads update_feed_url from storage_settings.json; a missing file, bad JSON or blank
        /// value all give an empty string, which means no feed is configured.
        /// </summary>
        public string GetUpdateFeedUrl()
        {
            if (!File.Exists(_paths.StorageSettingsPath))
            {
                return string.Empty;
            }

            try
            {
                var data = JObject.Parse(File.ReadAllText(_paths.StorageSettingsPath));
                return (data.Value<string>("update_feed_url") ?? string.Empty).Trim();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
