/*
 * Declares GroupRole with no named values; only casts give it values.
 */
namespace RestIntegration
{
    public enum GroupRole
    {
    }
}
