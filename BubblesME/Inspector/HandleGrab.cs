/*
 * Gives a handle a public direction vector to be set per instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Inspector
{
    public class HandleGrab : MonoBehaviour
    {
        public Vector2 direction;

    }
}
