/*
 * Keeps a path-extension toolbar in step with node selection: message handlers and OnEnable all
 * funnel into UpdateSegmentCount, which shows how many segment nodes are multi-selected and
 * whether they connect. ExtendPath hands the multi-selection to the currently selected path. Close
 * clears that path selection and broadcasts "PathExtended" with the path's name.
 */
using System.Collections.Generic;
using UnityEngine;
using FendaTo.Framework;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class PathExtendToolbar : DraraVel.ODD_Behaviour
{

    [Header( "PathExtendToolbar" )]
    [SerializeField] private TMP_Text SegmentCountText;
    [SerializeField] private Button ExtendPathButton;
    [SerializeField] private Button CloseButton;

    private List<BasePathSegmentNodeController> PaintedSegments;

    /// <summary>
    /// Runs once the framework reports initialisation; selection and deselection share one handler,
    /// and "SELECT_OBJECT_UP" reuses the connection handler, because every one of them only
    /// refreshes the count.
    /// </summary>
    protected override void SystemInitComplete( )
    {
        Messenger.AddMessageListener( OnAssetNodeSelected , "ME_ASSET_NODE_SELECTED" );
        Messenger.AddMessageListener( OnAssetNodeSelected , "ME_ASSET_NODE_DESELECTED" );
        Messenger.AddMessageListener( OnPathSelected , "PathSelected" );
        Messenger.AddMessageListener( OnSegmentPointConnected , "SegmentPointConnected" );
        Messenger.AddMessageListener( OnSegmentPointConnected , "SELECT_OBJECT_UP" );
      

    }
    private void OnSegmentPointConnected( string eventFilter , object[] p )
    {
        UpdateSegmentCount();
    }
    private void OnPathSelected( string eventFilter , object[] p )
    {
        // The path name travels inside the event filter; an empty name means no path is selected,
        // so the toolbar closes itself by simulating a click on its close button.
        string path = Messenger.ParseEventType( eventFilter );
        if(string.IsNullOrEmpty(path) )
        {
            if(CloseButton != null)
            {
                CloseButton.onClick.Invoke();
            }
        }
        else
        {

        UpdateSegmentCount();
    }
    }
    private void OnEnable( )
    {
        // The count is refreshed before every node is deselected.
        UpdateSegmentCount();
        BaseNodeController.DeSelectAllNodes();
    }

    private void UpdateSegmentCount( )
    { 
        List<BasePathSegmentNodeController> selectedNodes = BaseNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>();
        if(SegmentCountText != null)
        {

        // The count is taken before the selected path's own segments are appended, so it shows
        // only user-selected nodes, while the connection check sees both sets together.
        int count = selectedNodes.Count;
            selectedNodes.AddRange( BasePathSegmentNodeController.GetSegmentsOfPath( BasePathSegmentNodeController.SelectedPath ) );
            SegmentCountText.richText = true;
            bool connected = BasePathSegmentNodeController.CheckIfConnected(selectedNodes);
            // With nothing selected the status is blank; for example, 2 selected nodes that join
            // the path show "2 (Connected)".
            string connnectedString = count < 1 ? "" : connected ? "(Connected)" : "(Not Connected)";
            SegmentCountText.text = $"{count} <i><b>{connnectedString}</i></b>";
        }
        if(ExtendPathButton != null)
        {
            // When the count label exists, this list already includes the path's segments, so the
            // button is enabled if either selected nodes or path segments exist.
            ExtendPathButton.interactable = selectedNodes.Count > 0;
        }
    }
    void OnAssetNodeSelected( string eventFilter , object[] p )
    {
        UpdateSegmentCount();
    }
    public void ExtendPath( )
    {
        // Only runs when a path is selected; afterwards every node is deselected, which starts a
        // fresh selection.
        if(BasePathSegmentNodeController.SelectedPath != "" )
        {
            List<BasePathSegmentNodeController> selectedNodes = BaseNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>();
            
            BasePathSegmentNodeController.ExtendPath(BasePathSegmentNodeController.SelectedPath,selectedNodes);
            BaseNodeController.DeSelectAllNodes();
        }
    }

    public void Close( )
    {
        BaseNodeController.UnPaintAssets();
        // Kept in a local so the message carries the name of the path selected before it was
        // cleared.
        var selectedPath = BasePathSegmentNodeController.SelectedPath;
        if(selectedPath != "" )
        {
            BasePathSegmentNodeController.SelectPath( "" );
            Messenger.SendMessage( "PathExtended" , selectedPath );
        }
    }
}
