/*
 * Toggles a toolbar window through its ToolbarPanelController. A closed window is opened; an open
 * one is closed, all panels are reset and ME_SHOW_CATEGORY is broadcast with false.
 */
using UnityEngine;
using Bubbles.UI.ME.Managers;

public class ArrowController : MyMonoBehaviour
{
    public ToolbarPanelController controller;

    public void ToggleState()
    {
        if (!controller.GetIsOpen())
        {
            controller.OpenToolbarWindow();
        }
        else
        {
            controller.CloseToolbarWindow();
            PanelsManager.Instance.ResetPanels();
            aja.SendMessage("ME_SHOW_CATEGORY", "SpriteToggle", "ToolbarButton", name, false);
        }
    }
}
