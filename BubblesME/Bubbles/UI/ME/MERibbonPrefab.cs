using System;
using UnityEngine;

namespace Bubbles.UI.ME
{
    /// <summary>
    /// The ribbon prefab built for one UI mode.
    /// </summary>
    [Serializable]
    public class MERibbonPrefab
    {
        public eME_UIMode Type;
        public GameObject Prefab;
    }
}
