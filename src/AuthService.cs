namespace QuadaRel
{
    /// <summary>
    /// Holds the database service for the main window; this part of the program has no login, so
    /// it offers no members yet.
    /// </summary>
    internal sealed class AuthService
    {
        private readonly DatabaseService _db;

        public AuthService(DatabaseService db)
        {
            _db = db;
        }
    }
}
