/*
 * Opens and closes one of several target panels, chosen by PanelIndex, plus a ribbon library. Each
 * change is reported with a ROOM_SETTINGS_ACTIVE TOGGLE message carrying this object's name and
 * the panel's name. Any visible panels are reset before a panel is toggled. A panel click also
 * broadcasts CloseRibbon, which every instance handles by hiding its own ribbon.
 */
using Bubbles;
using Bubbles.UI.ME.Managers;
using RestIntegration;
using UnityEngine;

public class OpenPanelButton : MyMonoBehaviour
{
    //Serialized fields
    [SerializeField] private bool BaseOnWorkspaceType;
    [SerializeField] GameObject[] TargetPanel;
    [SerializeField] private GameObject RibbonLibrary;
    
    //Private fields
    private int PanelIndex;

    public override void Awake()
    {
        base.Awake();

        // The index stays 0 unless the workspace-type switch is on and the current floor's
        // workspace is Pro.
        PanelIndex = 0;

        //GP Variant vs Pro Variant panel selection
        if (BaseOnWorkspaceType)
        {
            if (UserData.CurrentFloorNode.workspaceType == "Pro")
            {
                PanelIndex = BuildData.ProductKeyProduct == "77655ae6-14c4-11ee-be56-0242ac120002" ? 1 : 1;
            }

            aja.AddMessageListener(SetRibbonLibrary, "SetRibbonLibrary");
        }

        aja.AddMessageListener(CloseRibbon, "CloseRibbon");
    }

    private void Start()
    {
        // All target panels start hidden.
        foreach (var panel in TargetPanel)
        {
            panel.SetActive(false);
        } 
    }

    public void SetRibbonLibrary(string filter, object[] p)
    {
        if (UserData.CurrentFloorNode.workspaceType == "Pro")
        {
            // Becomes 1 when the product key matches and 2 otherwise, so TargetPanel needs at
            // least three entries in that case.
            PanelIndex = BuildData.ProductKeyProduct == "77655ae6-14c4-11ee-be56-0242ac120002" ? 1 : 2;
        }
    }

    public void CloseRoomSettingsButton()
    {
        TargetPanel[PanelIndex].SetActive(false);
        aja.SendMessage("ROOM_SETTINGS_ACTIVE", "TOGGLE", gameObject.name, false, TargetPanel[PanelIndex].name);
    }
    
    //Click OpenToolbar ribbon
    public void ClickOpenRibbon()
    {
        RibbonLibrary.SetActive(!RibbonLibrary.activeInHierarchy);
        if(PanelsManager.Instance.IsAnyPanelVisible())
        {
            PanelsManager.Instance.ResetPanels(); 
        }
            
        
        aja.SendMessage("ROOM_SETTINGS_ACTIVE", "TOGGLE", gameObject.name, RibbonLibrary.active, "[panel] Ribbon Library");
    }

    //Click OpenToolbar Panel
    public void ClickOpenPanelButton()
    {
        // The toggle target is read before ResetPanels runs.
        var active = !TargetPanel[PanelIndex].activeSelf;
        if(PanelsManager.Instance.IsAnyPanelVisible())
        {
            PanelsManager.Instance.ResetPanels();
        }

        TargetPanel[PanelIndex].SetActive(active);
        aja.SendMessage("ROOM_SETTINGS_ACTIVE", "TOGGLE", gameObject.name, active, TargetPanel[PanelIndex].name);

        // With two or more panels, the version number is hidden while a panel is open and shown
        // again when it closes.
        if (TargetPanel.Length >= 2)
        {
            aja.SendMessage("ShowVersionNumber", "", "", !active);
        }

        aja.SendMessage("CloseRibbon");
    }

    public void SetPanelClosed()
    {
        aja.SendMessage("ROOM_SETTINGS_ACTIVE", "TOGGLE", gameObject.name, false, TargetPanel[PanelIndex].name);
    }

    public void CloseRibbon(string filter, object[] p)
    {
        if (RibbonLibrary != null)
        {
            RibbonLibrary.SetActive(false);
            aja.SendMessage("ROOM_SETTINGS_ACTIVE", "TOGGLE", gameObject.name, RibbonLibrary.active, "[panel] Ribbon Library");

        }
    }
}
