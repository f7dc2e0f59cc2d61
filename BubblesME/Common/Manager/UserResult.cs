/*
 * Wraps a single UserBase instance under a property named Result.
 */
using Common.Entities;

namespace Common.Manager
{
#region UserResult
    public class UserResult
    {
        public UserBase Result { get; set; }
    }
#endregion
}
