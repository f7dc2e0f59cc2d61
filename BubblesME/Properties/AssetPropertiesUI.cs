/*
 * Holds the selected node and selection flags for an asset properties panel, and shows or hides
 * that panel.
 */
using UnityEngine;
using TMPro;
using DraraVel.Eventing;
using Taxonomy;

namespace Properties
{
    public class AssetPropertiesUI : MyMonoBehaviour
    {
        public FendaTo.Framework.BaseNodeController CurrentNode;
        public bool HandlesMultiSelect;
        public string ControllerType;
        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Activates or deactivates the whole panel GameObject.
        /// </summary>
        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
