/*
 * Immutable record of a video entry that carries a long DocumentId, hash and party name beside its
 * own Id.
 */
namespace QuadaRel
{
    internal record RecordingRow(long Id, long DocumentId, string VideoPath, string Hash, string PartyName, string CreatedAt);
}
