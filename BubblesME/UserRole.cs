/// <summary>
/// The roles a user can pick about themselves; names are kept in the user's attributes.
/// </summary>
public enum UserRole
{
    Other
}
