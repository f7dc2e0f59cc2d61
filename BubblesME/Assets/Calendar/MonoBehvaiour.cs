/*
 * An empty internal class; despite its name it derives from no Unity type.
 */
using UnityEngine;

namespace Assets.Calendar
{
    class MonoBehvaiour
    {
    }
}
