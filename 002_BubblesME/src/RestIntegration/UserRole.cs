namespace RestIntegration
{
    /// <summary>
    /// Roles a user picks about themselves, kept by name in the user's attributes; Other has its own text.
    /// </summary>
    public enum UserRole
    {
        Other
    }
}
