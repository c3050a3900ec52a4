/*
 * Immutable record of one letter's fields; apart from the long Id, every field, including both
 * dates, is a string.
 */
namespace QuadaRel
{
    internal record CorrespondenceRow(long Id, string LetterNumber, string LetterDate, string LetterType, string SenderRecipient, string Subject, string Description, string AttachmentPath, string CreatedAt);
}
