/*
 * Drives one bubble marker node in the scene. It turns Messenger events (long touch, edit,
 * visibility toggle, drag, delete and selection) into calls on the BubbleMarker component on the
 * same game object. Init caches that marker and looks up the linked asset controller from the
 * node's assetId. OnInitNewNode can replace the marker with the factory's current one. SelectNode,
 * BubbleTap, BubbleExpand, BubbleCollapse and EditMarker share IsSelected, IsExpanded and
 * IsJustExpanded. A long touch expands the marker and sets IsJustExpanded, so the next selection
 * skips the tap. EditMarker ends by deselecting the node.
 */
using Bubbles_ME;
using Bubbles_ME_Data;
using UnityEngine;
using System;
using System.Linq;
using DraraVel.Eventing;
using Bubbles;
using RestIntegration;

namespace FendaTo.Framework
{
    public class BaseBubbleNodeController : BaseNodeController
    {
        public static string DefaultControllerType = "Bubble";
        /// <summary>
        /// True after BubbleExpand opens the marker. It is cleared by BubbleCollapse, or when a
        /// visibility toggle shows the marker, so a later long touch expands it again.
        /// </summary>
        bool IsExpanded = false;
        /// <summary>
        /// Set by BubbleExpand so that the next SelectNode(true) skips BubbleTap. SelectNode and
        /// BubbleCollapse clear it.
        /// </summary>
        bool IsJustExpanded = false;
        BubbleMarker CurrentBubbleMarker = null;
        /// <summary>
        /// Stays null unless the node has a non-empty assetId. Its Descriptors flag limits marker
        /// visibility, and it is handed to the properties popup.
        /// </summary>
        public BaseNodeController AssetController { get; set; }
        protected TouchManager TM { get { return TouchManager.Instance; } }
        public override bool Snapable { get { return false; } }
        protected override void OnDestroy()
        {
            Messenger.Destroy();
            base.OnDestroy();
        }
        protected override void RegisterEventListeners()
        {
            // The touch and edit listeners are filtered by this node's UniqueId. The toggle
            // listener has no filter, so every bubble receives it.
            Messenger.AddMessageListener(OnLongTouch, "TOUCH_LONG", UniqueId);
            Messenger.AddMessageListener(OnEditMarker, "EDIT_BUBBLE_MARKER", UniqueId);
            Messenger.AddMessageListener(OnToggleBubbleMarkers, "ToggleShowBubbles");

            base.RegisterEventListeners();
        }

        protected override void OnSave(string eventFilter, object[] p)
        {
            // Unity's overloaded equality reports a destroyed component as null, so saving and the
            // card update are skipped once the object is gone.
            if (this != null) {
                base.OnSave(eventFilter, p);
                Messenger.SendMessageImmediate("DESIGNBOARD_UPDATECARD", "", "", new object[] { Node.UuId });
            }
        }

        void OnToggleBubbleMarkers(string eventFilter, object[] p)
        {            
            if (CurrentBubbleMarker != null)
            {
                // Every condition must hold: the message flag, the global ShowBubbles, and the
                // asset's Descriptors when an asset exists. For example, true, true and a false
                // Descriptors give false.
                bool show = Messenger.ParseParam<bool>(p, 0) && BubblesAppManager.ShowBubbles;
                if (AssetController != null) {
                    show &= AssetController.Descriptors;
                }

                if (show) {
                    IsExpanded = false;
                }

                CurrentBubbleMarker.HideMe(show);
            }
        }

        public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
        {
            ControllerType = "Bubble";
            // Taken from this node's own game object before the base initialisation runs.
            CurrentBubbleMarker = base.gameObject.GetComponent<BubbleMarker>();
            base.Init(factory, uniqueID, templateName, newNode);
            if (!string.IsNullOrEmpty(Node?.assetId))
            {
                AssetController = BaseNodeController.GetByID(Node.assetId);
            }
        }
        public override void OnInitNewNode(string messageName, params object[] p)
        {
            GameObject parentGameObject = Messenger.ParseParam<GameObject>(p, 0);
            GameObject selectedNode = Messenger.ParseParam<GameObject>(p, 1);
            // Unity's implicit bool conversion is true only when the selected object exists and
            // has not been destroyed.
            bool isSelected = (bool)selectedNode;
            // When this bubble is the parent of the new node, it collapses and switches to the
            // factory's current marker. That marker is null if the factory is not a BubbleFactory.
            // The bubble is then selected and its sync data pushed.
            if (parentGameObject == gameObject) {
                BubbleCollapse();
                CurrentBubbleMarker = (Factory as BubbleFactory)?.CurrentBubbleMarker;
                int smartIconCount = UserData.MENodes[NodeType.SmartIcon].Count;
                isSelected = true;

                UpdateSyncData(true);
            }
            else if (IsSelected) {
                isSelected = false;
            }
            if (isSelected) {
                SelectNode();
            }
        }

        protected override void ClearUpdatingState()
        {
            base.ClearUpdatingState();
        }

        protected virtual void OnLongTouch(string messageName, params object[] p)
        {
            BubbleExpand();
        }

        public override void OnMoved(string messageName, params object[] p)
        {
            if (IsSelected)
            {
                // Static bubbles cannot be dragged unless they are golden.
                if (CurrentBubbleMarker.IsStaticBubble && !CurrentBubbleMarker.GoldenBubble)
                {
                    return;
                }
                if (CurrentBubbleMarker.Active && CurrentBubbleMarker.Moving)
                {
                    if (p != null && p.Length > 0)
                    {
                        // The ray goes through the current touch minus the offset recorded at grab
                        // time, so the marker keeps its place relative to the finger. A miss on
                        // the hit mask gives no position, and the marker stays where it is.
                        Vector3? position = SpacialFunctions.GetWorldPositionVector(TM.ViewingCamera.ScreenPointToRay(TM.MovingTapInfo.TouchPosition - TM.SingleTapInfo.TouchObjOffset), MEData.All3DHitMask);
                        Quaternion rotation = TM.FindRotationToPlane(MEData.All3DHitMask);
                        if (position.HasValue)
                        {
                            CurrentBubbleMarker.SetMyPosition(position.Value, rotation);
                            // OnSelectedUp later sees IsMoving and pushes sync data for the new
                            // position.
                            IsMoving = true;
                        }
                    }
                }
            }
        }

        protected virtual void OnEditMarker(string messageName, params object[] p)
        {
            if (IsSelected)
            {
                EditMarker();
            }
        }
        protected override void OnDeleteNode(string messageName, params object[] p)
        {
            // Any delete message whose name contains "MenuBar" is ignored entirely.
            if (messageName.Contains("MenuBar"))
            {
                return;
            }
            if (Messenger.ParseEventType(messageName) == UniqueId)
            {
                if (CurrentBubbleMarker != null)
                {
                    MEData.RemoveBubbleMarker(Node.UuId);
                    Messenger.SendMessageImmediate("UI_POPUP_DESIGN_BOARD_UPDATE_AFTER_DELETE", "", "", new object[] { this.UniqueId });
                    // Static bubbles keep their parent; all others are detached from the
                    // hierarchy.
                    if (!CurrentBubbleMarker.IsStaticBubble)
                    {
                        CurrentBubbleMarker.transform.SetParent(null);
                    }
                    Messenger.SendMessage("UpdateJustTheBubbleCount");
                }
                if (NodeSyncComponent != null)
                {
                    NodeSyncComponent?.DeleteMe();
                    Messenger.SendMessageImmediate("DESIGNBOARD_DELETE_CARD", "", "", new object[] { this.UniqueId });
                }
            }
        }

        protected override void OnSelectedUp(string eventFilter, params object[] p)
        {
            string filter = Messenger.ParseEventType(eventFilter);

            if (filter == UniqueId)
            {
                if (IsSelected && IsMoving) {
                    UpdateSyncData(true);
                }
                // A true third parameter suppresses reselection on release.
                if (!Messenger.ParseParam<bool>(p, 2))
                {
                    SelectNode(GetIsSelected());
                }
            }
            else
            {
                // A release on another node's id goes to SelectChange instead.
                SelectChange(filter);
            }
        }
        public override void SelectNode(bool isSelected = true, bool forceMultiSelect = false)
        { 
            if (isSelected)
            {
                // Set before the tap so an editor opened by the tap can deselect the node.
                IsSelected = true;
                // A selection that follows a long-touch expand does not tap, so the marker is not
                // immediately collapsed or edited.
                if (!IsJustExpanded)
                {
                    BubbleTap();
                }
                IsJustExpanded = false;
            }
            else
            {
                if (gameObject != null)
                {
                    UpdateSyncData(false);
                }
                BubbleCollapse();
                NotifyDeselected();
                // IsSelected is updated only after the deselect work has run.
                IsSelected = false;
            }
        }
        public void BubbleCollapse()
        {
            if (CurrentBubbleMarker.Active)
            {
                CurrentBubbleMarker.Collapse();
                NotifyDeselected();
                IsExpanded = false;
                IsJustExpanded = false;
            }
        }
        public void BubbleExpand()
        {
            if (!IsExpanded)
            {
                IsSelected = true;
                // An already active marker, or a static non-golden one, opens the editor instead
                // of expanding. In that case IsExpanded stays false.
                if (CurrentBubbleMarker.Active || (CurrentBubbleMarker.IsStaticBubble && !CurrentBubbleMarker.GoldenBubble))
                {
                    EditMarker();
                    return;
                }
                CurrentBubbleMarker.Expand();

                Messenger.SendMessage("ME_ASSET_NODE_SELECTED", UniqueId, new object[] { this, false, true, 0 });
                IsExpanded = true;
                IsJustExpanded = true;
            }
        }
        private void BubbleTap()
        {
            // Only game objects tagged "BubbleMarker" react to a tap.
            if (gameObject.tag != "BubbleMarker")
                return;


            if (CurrentBubbleMarker.Active)
            {
                BubbleCollapse();
            }

            // The first tap only marks the marker as initialized; from the second tap on, the
            // editor opens.
            if (CurrentBubbleMarker.IsInitialized)
            {
                EditMarker();
            }
            CurrentBubbleMarker.IsInitialized = true;
        }
        public void EditMarker()
        {
            // Golden bubbles open the catalog and collapse instead of editing. They return before
            // the final deselect.
            if (CurrentBubbleMarker.GoldenBubble)
            {
                Messenger.SendMessage("ShowPopup", "Catalog");
                BubbleCollapse();
                return;
            }

            UserData.CurrentNode = this.Node;
            
            // With UseProperties set, the properties popup is opened for the asset, or the asset
            // is announced as selected if properties are already enabled.
            if (CurrentBubbleMarker.UseProperties)
            {
                if (!PopupManager.PropertiesEnabled) { 
                        Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "Properties", "AllowInput", AssetController);
                }
                else {
                    Messenger.SendMessage("ME_ASSET_NODE_SELECTED", AssetController);
                }
            }
            else
            {
                Node.EditSmartIcon = true;
                Messenger.SendMessage("ShowPopup", "", "", "Bubble", CurrentBubbleMarker, this);
            }
            // Deselecting pushes sync data, collapses the marker and notifies listeners after the
            // popup has been requested.
            SelectNode(false);
        }
    }
}
