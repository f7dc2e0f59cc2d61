/*
 * Tags a configuration object with the mechanism id Handing matches to show it.
 */
using UnityEngine;

namespace Properties
{
    public class OpeningHandingConfiguration : MyMonoBehaviour
    {
        public string OpeningMechanismId;
    }
}
