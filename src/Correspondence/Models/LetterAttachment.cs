/*
 * Plain data class for one file attached to a letter; LetterId holds the Id of the
 * CorrespondenceLetter it belongs to, and CreatedAt is kept as text.
 */
namespace QuadaRel.Correspondence.Models
{
    /// <summary>
    /// فایل پیوست یک نامه
    /// </summary>
    public class LetterAttachment
    {
        public long Id { get; set; }
        public long LetterId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
        public string FileType { get; set; }
        public string CreatedAt { get; set; }
    }
}
