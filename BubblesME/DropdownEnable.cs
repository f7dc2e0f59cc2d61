/*
 * Sets PopupManager.NoMouseZoom to true in every LateUpdate while enabled, so the flag is set
 * again each frame.
 */
using FendaTo.Framework;
using UnityEngine;

public class DropdownEnable : MonoBehaviour
{
    private void LateUpdate()
    {
        PopupManager.NoMouseZoom = true;
    }
}
