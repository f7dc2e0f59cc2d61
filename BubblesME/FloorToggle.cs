/*
 * One floor list entry: Init shows the floor node's title, adds the toggle to the shared group and
 * starts it switched off.
 */
using Bubbles_ME;
using Doozy.Runtime.UIManager.Components;
using DraraVel;
using RestIntegration;
using TMPro;
using UnityEngine;


public class FloorToggle : MyMonoBehaviour
{
    public UIToggle Toggle;
    public TextMeshProUGUI TMPFloorName;
    int Index;
    public NodeModel CurrentFloorNode;
    public bool Ready;

    public override void Awake()
    {
        base.Awake();
    }

    public void Init(UIToggleGroup toggleGroup, NodeModel floorNode, int index)
    {
        CurrentFloorNode = floorNode;
        Index = index;
        TMPFloorName.text = CurrentFloorNode.Title;
        toggleGroup.AddToggle(Toggle);
        Toggle.isOn = false;
    }

    public void ToggleFloor(UIToggle toggle)
    {
        // Ready acts as a one-shot skip: when it is false, the call re-arms it and returns, so a
        // toggle switched on by FloorList.SetFloorToggleOn does not get past this guard.
        if (Ready == false)
        {
            Ready = true;
            return;
        }

        if (!toggle.isOn)
        {
            return;
        }
    }

    public void Copy()
    {
       
    }
}
