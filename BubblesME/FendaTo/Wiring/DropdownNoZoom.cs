/*
 * Sets PopupManager.NoMouseZoom to true on Start and back to false when this component is
 * destroyed.
 */
using FendaTo.Framework;
using UnityEngine;

namespace FendaTo.Wiring
{
    using PopupManager = FendaTo.Framework.PopupManager;

    public class DropdownNoZoom : MonoBehaviour
    {
        private void Start()
        {
            PopupManager.NoMouseZoom = true;
        }

        private void OnDestroy()
        {
            PopupManager.NoMouseZoom = false;
        }
    }
}
