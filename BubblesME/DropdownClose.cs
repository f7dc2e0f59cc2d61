/*
 * Clears the static PopupManager.NoMouseZoom flag whenever this component is disabled.
 */
using FendaTo.Framework;
using UnityEngine;

public class DropdownClose : MonoBehaviour
{
    private void OnDisable()
    {
        PopupManager.NoMouseZoom = false;
    }
}
