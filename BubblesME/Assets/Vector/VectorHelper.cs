/*
 * An empty internal class that declares no members.
 */
using UnityEngine;

namespace Assets.Vector
{
    class VectorHelper
    {
    }
}
