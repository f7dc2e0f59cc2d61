/*
 * Runs the path toolbar. It shows how many path segment nodes are multi-selected and whether they
 * are connected, and enables its buttons to match. After system init it recounts on node
 * selection, deselection, segment connection and select-object-up messages. The per-path buttons
 * are enabled only while a path is selected. The button handlers act on the currently selected
 * path: they open the CreatePath, ExtendPath or AddEditRun popups, switch path edit mode on or
 * off, or delete the path. Edit mode is also switched off when the toolbar is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using DraraVel;
using DraraVel.Eventing;

using TMPro;
using System.Collections.Generic;
using System.Linq;

namespace Bubbles_ME.Wiring {
    public class PathToolbar : ODD_Behaviour
    {
        [Header("PathToolbar")]
        [SerializeField] TMP_Text SegmentCountText;

        [SerializeField] Button CreatePathButton;
        [SerializeField] Button ExtendPathButton;
        [SerializeField] Button EditPathButton;
        [SerializeField] Button EditRunsButton;
        [SerializeField] Button SearchButton;
        [SerializeField] Button DeletePathButton;

        [SerializeField] Image PathColor;

        protected override void SystemInitComplete()
        {
            UpdateSegmentCount();
            Messenger.AddMessageListener(OnAssetNodeSelected, "ME_ASSET_NODE_SELECTED");
            Messenger.AddMessageListener(OnAssetNodeSelected, "ME_ASSET_NODE_DESELECTED");
            Messenger.AddMessageListener(OnSegmentPointConnected, "SegmentPointConnected");
            Messenger.AddMessageListener(OnSegmentPointConnected, "SELECT_OBJECT_UP");

            Messenger.AddMessageListener(OnPathSelected, "PathSelected");

            // Button state is read from SelectedPath here because the PathSelected listener only
            // sees messages sent after it is registered.
            ShowPathEditButtons(BasePathSegmentNodeController.SelectedPath != "");
        }

        protected override void OnDestroy()
        {
            // Leaves path edit mode when the toolbar is destroyed, so the mode is not left on
            // after the toolbar's close buttons are gone.
            BasePathSegmentNodeController.SetPathEdit(false);
            base.OnDestroy();
        }

        void OnSegmentPointConnected(string eventFilter, object[] p)
        {
            UpdateSegmentCount();
        }

        void OnPathSelected(string eventFilter, object[] p)
        {
            string filterParam = Messenger.ParseEventType(eventFilter);

            // An empty path name in the filter counts as no selection and disables the per-path
            // buttons.
            if (!string.IsNullOrEmpty(filterParam))
            {
                ShowPathEditButtons(true);
            }
            else
            {
                ShowPathEditButtons(false);
            }
        }

        /// <summary>
        /// CreatePathButton is not touched here; it follows the segment selection in
        /// UpdateSegmentCount instead.
        /// </summary>
        public void ShowPathEditButtons(bool show)
        {
            ExtendPathButton.interactable = show;
            EditPathButton.interactable = show;
            EditRunsButton.interactable = show;
            SearchButton.interactable = show;
            DeletePathButton.interactable = show;
        }

        void OnAssetNodeSelected(string eventFilter, object[] p)
        {
            UpdateSegmentCount();
        }

        void UpdateSegmentCount()
        {
            List<BasePathSegmentNodeController> nodes = BasePathSegmentNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>();
            if (SegmentCountText != null)
            {
                SegmentCountText.richText = true;

                bool isConnected = BasePathSegmentNodeController.CheckIfConnected(nodes);
                // Zero or one node shows no label. For example, three selected nodes that
                // CheckIfConnected accepts show "3 (Connected)", with the label styled in bold
                // italics.
                string connectedString = nodes.Count <= 1 ? "" : isConnected ? "(Connected)" : "(Not Connected)";

                SegmentCountText.text = $"{nodes.Count} <i><b>{connectedString}</i></b>";


            }

            if (CreatePathButton != null)
            {
                // A path can only be created from at least one selected segment node.
                CreatePathButton.interactable = nodes.Count > 0;
            }
        }
        public void OnCreatePath()
        {
            // The node list is passed as the second popup argument, and PopupCreatePath reads it
            // back from index 1 of its popup parameters.
            Messenger.SendMessage("ShowPopup", "", "", new object[] { "CreatePath", BasePathSegmentNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>() });
        }


        public void OnConnectPath()
        {
        }
        public void OnCloseConnectPath()
        {
            BasePathSegmentNodeController.SetPathEdit(false);
        }

        public void OnExtendPath()
        {
            Messenger.SendMessage("ShowPopup", new string[] { "ExtendPath", BasePathSegmentNodeController.SelectedPath });
        }
        public void OnEditPath()
        {
            // Nodes are deselected first so the multi-selection does not carry into edit mode.
            // Editing uses the toolbar's PathColor, or yellow when none is assigned.
            BasePathSegmentNodeController.DeSelectAllNodes();
            BasePathSegmentNodeController.SetPathEdit(true, PathColor != null ? PathColor.color : Color.yellow);
        }
        public void OnCloseEditPath()
        {
            BasePathSegmentNodeController.SetPathEdit(false);
        }

        public void OnSearchPath()
        {

        }
        public void OnDeletePath()
        {
            // Acts on the globally selected path; the button is enabled only while a path is
            // selected.
            BasePathSegmentNodeController.DeletePath(BasePathSegmentNodeController.SelectedPath);
        }

        public void OnEditRuns()
        {
            // Does nothing when no path is selected.
            if (!string.IsNullOrEmpty(BasePathSegmentNodeController.SelectedPath))
                Messenger.SendMessage("ShowPopup", new string[] { "AddEditRun", BasePathSegmentNodeController.SelectedPath });
        }
    }
}
