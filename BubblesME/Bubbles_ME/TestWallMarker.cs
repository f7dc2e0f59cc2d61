/*
 * Holds a Wall value on a GameObject through a public component field.
 */
namespace Bubbles_ME
{
    using static RoomsUtils;
    using UnityEngine;

    public class TestWallMarker : MonoBehaviour
    {
        public Wall WallData;
    }
}
