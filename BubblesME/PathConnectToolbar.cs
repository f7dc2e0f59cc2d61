using DraraVel;
using DraraVel.Eventing;

using System.IO;
using System.Collections.Generic;

using UnityEngine.UI;
using TMPro;
using UnityEngine;

using FendaTo.Framework;

/// <summary>
///
/// Provides functionality to multi select asset, connect the asset together and create a path
/// </summary>

public class PathConnectToolbar : ODD_Behaviour {
    #region Fields
    #region HeaderFields
    [Header("PathConnectToolbar")]
    [SerializeField] TMP_Text SegmentCountText = null;
    [SerializeField] Button ExtendPathButton = null;
    [SerializeField] Button CloseButton = null;
    #endregion
    List<BasePathSegmentNodeController> PaintedSegments = null;
    #endregion


    protected override void SystemInitComplete()
    {
        Messenger.AddMessageListener(OnAssetNodeSelected, "ME_ASSET_NODE_SELECTED");
        // Selection and deselection share one handler, since both only recount.
        Messenger.AddMessageListener(OnAssetNodeSelected, "ME_ASSET_NODE_DESELECTED");

        Messenger.AddMessageListener(OnPathSelected, "PathSelected");

        Messenger.AddMessageListener(OnSegmentPointConnected, "SegmentPointConnected");
        Messenger.AddMessageListener(OnSegmentPointConnected, "SELECT_OBJECT_UP");
    }

    private void OnSegmentPointConnected(string eventFilter, object[] p)
    {
        // Update Segment Count
        UpdateSegmentCount();
    }

    private void OnPathSelected(string eventFilter, object[] p)
    {
        //Close Toolbox if Path is Deselected
        if(string.IsNullOrEmpty(Messenger.ParseEventType(eventFilter)))
        {
            if(CloseButton != null)
                CloseButton.onClick.Invoke();
            return;
        }
        //Update Segment Count
        UpdateSegmentCount();
    }

    /// <summary>
    /// OnEnable, updates segment count and deselects all nodes
    /// </summary>
    void OnEnable()
    {
        UpdateSegmentCount();
        // The toolbar opens with no nodes multi-selected.
        BaseNodeController.DeSelectAllNodes();
    }


    /// <summary>
    /// Updates segment count
    /// </summary>
    private void UpdateSegmentCount()
    {
        var selectedSegments = BaseNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>();

        if(SegmentCountText != null)
        {
            // The count is taken before the path's segments are added. For example, 2 selected
            // segments on a 3-segment path show 2, but all 5 are checked for connection.
            var selectedSegmentsCount = selectedSegments.Count;
            selectedSegments.AddRange(BasePathSegmentNodeController.GetSegmentsOfPath(BasePathSegmentNodeController.SelectedPath));
            SegmentCountText.richText = true;
            bool IsConnected = BasePathSegmentNodeController.CheckIfConnected(selectedSegments);
            // No status text when nothing is selected.
            var StatusText = selectedSegmentsCount < 1 ? "" : IsConnected? "(Connected)" : "(Not Connected)";
            SegmentCountText.text = string.Format("{0} <i><b>{1}</i></b>", selectedSegmentsCount, StatusText);
        }


        if(ExtendPathButton != null)
        { //enable button if at least one node is selected
            ExtendPathButton.interactable = selectedSegments.Count > 0;
        }
    }

    /// <summary>
    /// OnAssetNodeSelected, triggered when an asset is selected
    /// Updates segment count
    /// </summary>
    private void OnAssetNodeSelected(string eventFilter, object[] p)
    {
        //Update Segment Count
        UpdateSegmentCount();
       
    }

    /// <summary>
    /// Extends the path
    /// </summary>
    public void ExtendPath() {
        // An empty SelectedPath means no path is selected, so nothing is extended.
        if (BasePathSegmentNodeController.SelectedPath != "") {
            var selectedSegments = BaseNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>();
            BasePathSegmentNodeController.ExtendPath(BasePathSegmentNodeController.SelectedPath, selectedSegments);
            BaseNodeController.DeSelectAllNodes();
        }
    }

    /// <summary>
    /// Closes the toolbox
    /// </summary>
    public void Close() {
        //Unhighlight all nodes
        BaseNodeController.UnPaintAssets();
        // The name is captured first because SelectPath clears it.
        var closePath = BasePathSegmentNodeController.SelectedPath;
        if (closePath != "") {
            BasePathSegmentNodeController.SelectPath("", null, false);
            // Listeners receive the path that was open before the selection was cleared.
            Messenger.SendMessage("PathExtended", closePath);
        }
    }
}
