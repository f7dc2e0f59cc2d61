/*
 * Data holders for a user reply whose Result carries the role, the session id and the user id, all
 * kept as strings.
 */
using UnityEngine;

namespace Assets.Bubbles_UI.Scripts.Data_Classes
{
    public class UserBase
    {
        public string Role { get; set; }
        public string SessionId { get; set; }
        public string UserId { get; set; }
    }

    public class UserResult
    {
        public UserBase Result { get; set; }
    }
}
