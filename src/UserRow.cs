/*
 * Immutable record of a user account; Id is a long, IsActive a bool, and every other field a
 * string.
 */
namespace QuadaRel
{
    internal record UserRow(long Id, string Username, string FirstName, string LastName, string Role, string PhoneNumber, string RegistrationArea, bool IsActive);
}
