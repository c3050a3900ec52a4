using System.Collections.Generic;

namespace QuadaRel.Correspondence.Models
{
    /// <summary>
    /// نامه رسمی دفترخانه (صادره، وارده یا پیش‌نویس)
    /// </summary>
    public class CorrespondenceLetter
    {
        /// <summary>
        /// Zero until the repository first saves the letter and writes the new row id back.
        /// </summary>
        public long Id { get; set; }
        public string LetterNumber { get; set; }
        public string IncomingNumber { get; set; }
        public string OutgoingNumber { get; set; }
        public string LetterDate { get; set; }
        public string FolderType { get; set; }
        public string RecipientOrg { get; set; }
        public string RecipientDept { get; set; }
        public string RecipientPerson { get; set; }
        public string Subject { get; set; }
        public string ReferenceNumber { get; set; }
        public string ReferenceDate { get; set; }
        public string Priority { get; set; }
        public string Confidentiality { get; set; }
        public string Category { get; set; }
        public string Body { get; set; }
        public string InternalNotes { get; set; }
        public string AttachmentPath { get; set; }
        public int AttachmentCount { get; set; }
        public string Status { get; set; }
        public bool IsArchived { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsFavorite { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }

        /// <summary>
        /// Filled only by GetLetterById; letters from GetLetters keep this empty list.
        /// </summary>
        public List<LetterAttachment> Attachments { get; set; } = new List<LetterAttachment>();
    }
}
