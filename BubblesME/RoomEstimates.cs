/*
 * Builds a room's estimate panel each time it is enabled. It fetches the current RoomController
 * and the mode's categories from EstimateData, instantiates a dropdown or text-input row per
 * category, and fills a footer with floor area, room area and room volume in both feet and metres.
 * The scrollbar is set to 1 in the first LateUpdate after enabling, and the footer shrinks the
 * scroll view when it is first shown.
 */
using Bubbles;
using Bubbles_ME;
using Bubbles_ME_Data;
using DraraVel.Eventing;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoomEstimates : MyMonoBehaviour
{
    [SerializeField] private string ModeDataId = "";
    [SerializeField] private Scrollbar Scrollbar;
    [SerializeField] private GameObject DropdownPrefab, TextInputPrefab, SummaryCategoryPrefab;
    [SerializeField] private Transform ModeCategoryContent;
    [SerializeField] private RectTransform ScrollViewRectTransform, FooterRectTransform;
    [SerializeField] private TMP_Text FloorAreaTextField, RoomAreaTextField, RoomVolumeTextField;

    /// <summary>
    /// Categories for ModeDataId; each key is passed to the dropdown row's Init.
    /// </summary>
    private Dictionary<string, Estimates.CategoryData> Catagories;
    private RoomController RoomController;
    private bool IsReady = false;

    private void OnEnable()
    {
        // Clearing IsReady makes the next LateUpdate set the scroll position once more.
        IsReady = false;
        InitSelectedRoom();
    }

    // LateUpdate allows us to wait one frame to allow all the content's layout group to initialize its size, so that we can scroll to bottom
    private void LateUpdate()
    {
        if (!IsReady)
        {
            // After the first pass IsReady stays true, so later frames leave the user's scroll
            // position alone.
            Scrollbar.value = 1;
        }

        IsReady = true;
    }

    private void InitSelectedRoom()
    {
        RoomController = Estimates.EstimateData.GetRoomController();
        InitCategories();
        SetupRoomFooter();
    }

    private void InitCategories()
    {
        // Rows from a previous enable are removed first; Destroy takes effect at the end of the
        // frame, so old and new rows briefly share the parent.
        DeleteCategories();

        Catagories = Estimates.EstimateData.GetModeCategoriesById(ModeDataId);
        foreach (var category in Catagories)
        {   
            // Only "Dropdown" and "InputText" categories get a row; other types are skipped.
            if (category.Value.type == "Dropdown")
            {
                Estimates.ConfigDropdown configDropdown = Instantiate(DropdownPrefab, ModeCategoryContent).GetComponent<Estimates.ConfigDropdown>();
                configDropdown.SetRoom(RoomController);
                configDropdown.Init(category.Key, category.Value);
            }
            else if (category.Value.type == "InputText")
            {
                Estimates.ConfigInput configInput = Instantiate(TextInputPrefab, ModeCategoryContent).GetComponent<Estimates.ConfigInput>();

                RoomController roomController = Estimates.EstimateData.GetRoomController();
                // With no current room the input row is initialised with a null node.
                configInput.Init(roomController == null ? null : roomController.RoomNode, category.Value);
            }

            Scrollbar.value = 1;
        }
    }

    private void SetupRoomFooter()
    {
        if (RoomController != null)
        {
            float roomAreaInMeter = RoomController.RoomNode.RoomData.GetRoomAreaInMeters();
            float floorAreaInMeter = MEData.GetFloorAreaInMeter();

            // The factor is feet per metre; squared it is about 10.764, so 10 m² shows as 107.64
            // ft².
            float FT_to_M = 3.28084f;
            float roomAreaInFeet = roomAreaInMeter * Mathf.Pow(FT_to_M, 2);
            float floorAreaInFeet = floorAreaInMeter * Mathf.Pow(FT_to_M, 2);

            // A zero area is shown as "- -" instead of numbers.
            if (floorAreaInMeter == 0f)
            {
                FloorAreaTextField.text = "- -";
            }
            else
            {
                FloorAreaTextField.text = $"{floorAreaInFeet:F2} ft<sup>2</sup> " + $"({floorAreaInMeter:F2} m<sup>2</sup>)";
            }

            if (roomAreaInMeter == 0f)
            {
                RoomAreaTextField.text = "- -";
                RoomVolumeTextField.text = "- -";
            }
            else
            {
                RoomAreaTextField.text = $"{roomAreaInFeet:F2} ft<sup>2</sup> " + $"({roomAreaInMeter:F2} m<sup>2</sup>)";
                // Volume is room area times the default wall height: 10 m² with a 3 m wall gives
                // 30 m³, which the cubed factor (about 35.315) turns into 1059.44 ft³.
                float height_in_m = roomAreaInMeter * MEData.DefaultWallHeightinMeter; 
                float height_in_feet = height_in_m * Mathf.Pow(FT_to_M, 3);
                RoomVolumeTextField.text = $"{height_in_feet:F2} ft<sup>3</sup> " + $"({height_in_m:F2} m<sup>3</sup>)";
            }
            // The footer is only filled and shown when a room exists; otherwise it keeps its
            // previous state.
            EnableFooter(true);
        }
    }

    private void EnableFooter(bool status)
    {
        // Returning when the state is unchanged keeps the offset from being applied twice.
        if (FooterRectTransform.gameObject.activeInHierarchy == status) return;

        FooterRectTransform.gameObject.SetActive(status);

        if (status)
        {
            // Showing the footer raises the scroll view's bottom edge by the footer height and
            // hiding it lowers it again; a footer 80 high moves offsetMin.y from 0 to 80.
            ScrollViewRectTransform.offsetMin = ScrollViewRectTransform.offsetMin + new Vector2(0, FooterRectTransform.sizeDelta.y);
        }
        else
        {
            ScrollViewRectTransform.offsetMin = ScrollViewRectTransform.offsetMin - new Vector2(0, FooterRectTransform.sizeDelta.y);
        }
    }

    private void DeleteCategories()
    {
        if (ModeCategoryContent.childCount > 0)
        {
            // Children are destroyed from the last index down to the first.
            for (int i = ModeCategoryContent.childCount - 1; i >= 0; i--)
            {
                Destroy(ModeCategoryContent.GetChild(i).gameObject);
            }
        }
    }
}
