using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using QuadaRel.Correspondence.Services;

namespace QuadaRel
{
    /// <summary>
    /// Database setup for the whole program: the correspondence repository, the document archive
    /// with its recordings and the program's own settings, all on the paths that AppPaths
    /// resolved.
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
            EnsureArchiveSchema();
        }

        public CorrespondenceRepository Correspondence { get; }

        /// <summary>
        /// Returns an open connection that the caller must dispose.
        /// </summary>
        private SqliteConnection Open()
        {
            var conn = new SqliteConnection($"Data Source={_paths.DatabasePath}");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Documents and their recordings are added by another part of the program; this one only
        /// lists them and deletes recordings, so the tables are created here if they are missing.
        /// </summary>
        private void EnsureArchiveSchema()
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
CREATE TABLE IF NOT EXISTS core_document (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    number TEXT NOT NULL DEFAULT '',
    title TEXT NOT NULL DEFAULT '',
    parties TEXT NOT NULL DEFAULT '',
    pdf_path TEXT NOT NULL DEFAULT '',
    created_at TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS core_recording (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    document_id INTEGER NOT NULL,
    video_path TEXT NOT NULL DEFAULT '',
    hash TEXT NOT NULL DEFAULT '',
    party_name TEXT NOT NULL DEFAULT '',
    created_at TEXT NOT NULL DEFAULT '',
    FOREIGN KEY(document_id) REFERENCES core_document(id) ON DELETE CASCADE
);";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Newest first, by creation time and then by id.
        /// </summary>
        public List<DocumentRow> GetDocuments()
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT id, number, title, parties, pdf_path, created_at FROM core_document ORDER BY created_at DESC, id DESC";

            var list = new List<DocumentRow>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new DocumentRow(reader.GetInt64(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5)));
            }
            return list;
        }

        /// <summary>
        /// The recordings of one document in the order they were made.
        /// </summary>
        public List<RecordingRow> GetRecordings(long documentId)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT id, document_id, video_path, hash, party_name, created_at FROM core_recording WHERE document_id = @doc ORDER BY created_at, id";
            cmd.Parameters.AddWithValue("@doc", documentId);

            var list = new List<RecordingRow>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new RecordingRow(reader.GetInt64(0), reader.GetInt64(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5)));
            }
            return list;
        }

        /// <summary>
        /// Removes the row only; deleting the video file is left to the caller.
        /// </summary>
        public void DeleteRecording(long id)
        {
            using var conn = Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM core_recording WHERE id = @id";
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
        }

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
