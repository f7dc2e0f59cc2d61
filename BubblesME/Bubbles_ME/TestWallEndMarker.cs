/*
 * Holds a WallEnd value on a GameObject through a public component field.
 */
namespace Bubbles_ME
{
    using static RoomsUtils;
    using UnityEngine;

    public class TestWallEndMarker : MonoBehaviour
    {
        public WallEnd WallEndData;
    }
}
