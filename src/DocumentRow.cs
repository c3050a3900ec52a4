/*
 * Immutable record of a document's number, title, parties, PDF path and creation time, all held as
 * strings.
 */
namespace QuadaRel
{
    internal record DocumentRow(long Id, string Number, string Title, string Parties, string PdfPath, string CreatedAt);
}
