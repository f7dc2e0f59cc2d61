using System.Collections.Generic;
using UnityEngine;

namespace FendaTo.Framework.BuildData
{
    // The ScriptableObject attributes allows to create the asset in the project interface
    // with a right click -> Create
    [CreateAssetMenu(fileName = "SlimBuildData", menuName = "FendaTo/Lightweight Build Data Asset")]
    public class BuildDataScriptableObject : ScriptableObject
    {
        /// <summary>
        /// Ordered list of metadata entries; the shown code does not check for duplicate names.
        /// </summary>
        public List<BuildData> BuildData;

    }
}
