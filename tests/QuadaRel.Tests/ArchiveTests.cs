/*
 * Checks the document archive queries against rows written straight into SQLite. A document and
 * two recordings are inserted through a raw connection, then read back through DatabaseService's
 * GetDocuments and GetRecordings, and one recording is removed with DeleteRecording. The raw
 * inserts expect the core_document and core_recording tables to exist once DatabaseService has
 * been constructed on the same AppPaths.
 */
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace QuadaRel.Tests
{
    public class ArchiveTests
    {
        [Fact]
        public void Recordings_AreListedPerDocumentAndDeletedOneByOne()
        {
            var paths = new AppPaths();
            var db = new DatabaseService(paths);
            long docId;
            using (var conn = new SqliteConnection("Data Source=" + paths.DatabasePath))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = @"INSERT INTO core_document (number, title, parties, pdf_path, created_at) VALUES ('T-9', 'سند آزمون', 'الف - ب', '', '2999-01-01 00:00:00');
SELECT last_insert_rowid();";
                // ExecuteScalar runs both statements, and the INSERT yields no rows, so the value
                // comes from last_insert_rowid(). That is the new document's id, returned as a
                // SQLite integer (long).
                docId = (long)cmd.ExecuteScalar();
                cmd.CommandText = @"INSERT INTO core_recording (document_id, video_path, hash, party_name, created_at) VALUES
(@d, 'a_1.mp4.enc', 'h1', 'الف', '2999-01-01 00:01:00'), (@d, 'b_1.mp4.enc', 'h2', 'ب', '2999-01-01 00:02:00')";
                // The one @d parameter feeds both recording rows, so both belong to the document
                // just inserted.
                cmd.Parameters.AddWithValue("@d", docId);
                cmd.ExecuteNonQuery();
            }

            // The test expects this document, with its far-future created_at, to be the first one
            // GetDocuments returns.
            var newest = db.GetDocuments().First();
            Assert.Equal((docId, "T-9", "سند آزمون", "الف - ب"), (newest.Id, newest.Number, newest.Title, newest.Parties));
            var recordings = db.GetRecordings(docId);
            Assert.Equal(new[] { "a_1.mp4.enc", "b_1.mp4.enc" }, recordings.Select(r => r.VideoPath).ToArray());
            // A document id with no recordings must give an empty list, not an error.
            Assert.Empty(db.GetRecordings(docId + 1000));

            db.DeleteRecording(recordings[0].Id);
            Assert.Equal("b_1.mp4.enc", Assert.Single(db.GetRecordings(docId)).VideoPath);
        }
    }
}
