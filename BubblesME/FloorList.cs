/*
 * Manages the floor selection panel. SetFloorToggleOn turns on the FloorToggle child whose node
 * matches UserData.CurrentFloorNode, and DestroyFloors removes every child under
 * FloorPrefabParent. Show drives the animator's Open flag from a boolean in PassThruData, and
 * NewFloor requests the NewFloorME popup.
 */
using UnityEngine;
using UnityEngine.UI;
using DraraVel;
using Bubbles_ME_UI;
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.Components;
using TMPro;
using RestIntegration;

public class FloorList : MyMonoBehaviour
{
    public Animator Animator;
    public Transform FloorPrefabParent;
    public GameObject FloorPrefab;
    public ToggleGroup ToggleGroup;
    bool FromUpdate;

    public override void Awake()
    {
        base.Awake();
        FromUpdate = false;
    }
    public void Init()
    {
    }
    

    public void InitUpdate()
    {
        FromUpdate = true;
    }


    public void CreateFloors()
    {
 
    }
    public void SetFloorToggleOn()
    {
        for (int i = 0; i < FloorPrefabParent.childCount; i++)
        {
            FloorToggle toggle = FloorPrefabParent.GetChild(i).gameObject.GetComponent<FloorToggle>();
            if (toggle.CurrentFloorNode.UuId == UserData.CurrentFloorNode.UuId)
            {
                // Clearing Ready first makes the next FloorToggle.ToggleFloor call only re-arm
                // Ready and return.
                toggle.Ready = false;
                toggle.Toggle.isOn = true;
                break;
            }
        }
    }

    public void DestroyFloors()
    {
        // Walks backwards so the remaining indices stay valid; Unity's Destroy is deferred to the
        // end of the frame, so childCount does not change inside the loop.
        for (int i = FloorPrefabParent.childCount - 1; i >= 0; i--)
        {
            Destroy(FloorPrefabParent.GetChild(i).gameObject);
        }
    }

    public void Show()
    {
        bool on = bool.Parse(CallbackObject.PassThruData);
        Animator.SetBool("Open", on);
    }

    public void NewFloor()
    {
        aja.SendMessage("ShowPopup", "NewFloorME");
    }
}
