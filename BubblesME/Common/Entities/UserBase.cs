
/*
 * Holds a user's role, session id and user id as strings.
 */
namespace Common.Entities
{
#region UserBase
    public class UserBase
    {
        public string Role { get; set; }
        public string SessionId { get; set; }
        public string UserId { get; set; }
    }
#endregion
}
