/*
 * Builds and drives one row of a hierarchical layer list in a Unity UI, each row bound to a
 * LayerModel and acting either as a layer group or as a single item tied to a node. Init
 * configures the row's buttons, toggles, indentation and message listeners. Expand instantiates
 * child rows from the same prefab as siblings under the same parent transform, placed right after
 * this row by sibling index, and Collapse destroys them recursively. The show, lock and descriptor
 * toggles push their state down to open child rows, or into sub-layer models for collapsed groups,
 * then walk up through ParentLayerItem to recolour mixed states. Two static lists are shared by
 * every instance: the rows registered by Init and the highlighted rows.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DraraVel;
using UnityEngine.UI;
using TMPro;
using DraraVel.Eventing;
using FendaTo.Framework;
using NodeSelectMode = FendaTo.Framework.BaseNodeController.NodeSelectionMode;

namespace Layers
{
	/// <summary>
	/// One row view. ParentLayerItem links rows into a tree that mirrors the LayerModel hierarchy,
	/// while the rows themselves sit flat as siblings of one parent transform.
	/// </summary>
	public class LayerItem : ODD_Behaviour {

		/// <summary>
		/// Prefab instantiated for every child row. When it is null, CreateLayerItem and
		/// CreateSubLayerItem return null and expanding adds no rows.
		/// </summary>
		[SerializeField] private GameObject    LayerItemPrefab; 
		[SerializeField] private TextMeshProUGUI LayerName;
		[SerializeField] private TextMeshProUGUI LayerItemCount;
		/// <summary>
		/// Init sets its width to Indent * 10 and hides it at indent 0. ItemSection is widened only
		/// when this spacer is assigned.
		/// </summary>
		[SerializeField] private RectTransform   IndentSpacer;
		[SerializeField] private RectTransform   ItemSection;
		[SerializeField] private Toggle          ExpandToggle;
		[SerializeField] private Button          AddButton;
		[SerializeField] private Toggle          HideToggle;
		[SerializeField] private Toggle          LockToggle;
		[SerializeField] private Toggle          InfoToggle;
		[SerializeField] private Toggle          EditToggle;
		[SerializeField] private Button          RemoveItemButton;
		[SerializeField] private Button          RemoveLayerButton;
		[SerializeField] private Button          AddSubLayerButton;
		[SerializeField] private Image           LayerHighlight;
		[SerializeField] private Image           LayerEmptyImage;
		[SerializeField] private GameObject      LayerPath;
		[SerializeField] private GameObject      ItemFunctionButtons;
		
		public  LayerItem                ParentLayerItem;
		public  string                   ParentLayerID = "";
		protected int                    Indent;
		public  LayerModel               Model = null;
		/// <summary>
		/// Rows created by this row's last expansion. DeleteLayerItems destroys them and empties
		/// the list, so it holds rows only while the group is open.
		/// </summary>
		protected List<LayerItem>        ChildLayerItems = new List<LayerItem>();
		protected bool                   ItemListShowStateMixed = false;
		protected bool                   ItemListLockStateMixed = false;
		protected bool                   ItemListInfoStateMixed = false;
		/// <summary>
		/// Local mirror of the highlight state. Select compares against it so that repeated calls
		/// with the same value return early.
		/// </summary>
		private bool                     IsSelected             = false;
		/// <summary>
		/// Sibling index of this row under the shared parent transform. Child rows are inserted at
		/// positions counted on from it.
		/// </summary>
		protected int                    _IndexInParent;
		public string InternalLayerName { get; private set; }

		/// <summary>
		/// Every row adds itself here in Init and is removed in OnDestroy. This lets
		/// DeselectAllItems reach every row, not just this row's subtree.
		/// </summary>
		protected static List<LayerItem> LayerItems         = new List<LayerItem>();
		/// <summary>
		/// Rows currently highlighted. SetSelected reads its count to decide whether a click on an
		/// already selected item narrows the selection.
		/// </summary>
		protected static List<LayerItem> SelectedLayerItems = new List<LayerItem>();

		/// <summary>
		/// Scans the parent's children for the given transform (this row by default) and stores its
		/// position. If nothing matches, the previously stored index is kept and returned.
		/// </summary>
		protected int UpdateIndexInParent(Transform itemTransform = null) {

			if (itemTransform == null) {
				itemTransform = transform;
			}

			for (int n = 0; n < transform.parent.childCount; ++n) {
				if (transform.parent.GetChild(n) == itemTransform) {
					_IndexInParent = n;
					break;
				}
			}

			return _IndexInParent;
		}
		
		protected int IndexInParent { get => _IndexInParent; set => _IndexInParent = value; }
		public bool Open { get; protected set; }

		/// <summary>
		/// Toggle callback that reads the toggle's new value to choose between building and
		/// destroying the child rows.
		/// </summary>
		public void ExpandLayer( ) {

			if ( ExpandToggle.isOn == true ) {
				Expand( );
			}
			else {
				Collapse( );
			}
		}
		
		/// <summary>
		/// Records the open state, hides the arrow graphic and, for groups, rebuilds the child
		/// rows. The result comes from ListAllLayerItems and starts from this row's sibling index,
		/// so it is a running position rather than a plain count. An item row returns 0 and leaves
		/// the toggle off.
		/// </summary>
		public int Expand( ) {
			int itemCount = 0;
			Layers.SetLayerItemOpenState( Model.id, true );
			Open = true;
			ExpandToggle.targetGraphic.enabled = false;

			if ( Model.itemType != Layer.ItemType.Item ) {
				itemCount = ListAllLayerItems( );	
			}
			ExpandToggle.SetIsOnWithoutNotify( itemCount > 0 );
			return itemCount;
		}

		/// <summary>
		/// Mirror of Expand: records the row as closed, shows the arrow graphic again and destroys
		/// all descendant rows. SetIsOnWithoutNotify keeps the toggle from calling back into
		/// ExpandLayer.
		/// </summary>
		public void Collapse( ) {
			Layers.SetLayerItemOpenState( Model.id, false );
			Open = false;
			ExpandToggle.targetGraphic.enabled = true;
			DeleteLayerItems( );
			ExpandToggle.SetIsOnWithoutNotify( false );
		}

		/// <summary>
		/// Moves every multi-selected node into this layer. Each node is cleared of its Custom-type
		/// layer membership before it is added. Layer data and the whole list are then refreshed,
		/// even when this row is an item and nothing was added.
		/// </summary>
		public void AddItem( ) {

			foreach ( BaseNodeController node in BaseNodeController.MultiSelectList ) {
				if ( node != null ) {
					if ( Model.itemType == Layer.ItemType.Layer ) {
						node.ClearFromLayers( Layer.LayerType.Custom );
						node.AddToLayer( Model.id, Layer.LayerType.Custom );
					}
					else if ( Model.itemType == Layer.ItemType.CustomLayer ) {
						node.ClearFromLayers( Layer.LayerType.Custom );
						node.AddToLayer( Model.id, Layer.LayerType.Custom );
					}
				}
			}
			Layer.LocalRefreshLayers( );
			if ( Layers.Instance != null ) {
				Layers.Instance.ListAllLayers( );
			}
		}

		/// <summary>
		/// For an item row, removes its node from the parent row's layer, passing Custom when the
		/// parent is a Layer and CustomLayer otherwise; ParentLayerItem must be set here. For a
		/// custom layer row, deletes the layer itself. Plain layer rows change nothing but still
		/// trigger the refresh.
		/// </summary>
		public void OnRemoveItem( ) {

			if ( Model.itemType == Layer.ItemType.Item ) {

				if ( Model.node != null ) {
					Model.node.RemoveFromLayer( ParentLayerItem.Model.id, ParentLayerItem.Model.itemType == Layer.ItemType.Layer ? Layer.LayerType.Custom : Layer.LayerType.CustomLayer );
				}
			}
			else if ( Model.itemType == Layer.ItemType.CustomLayer ) {
				Layer.DeleteLayer( Model );
			}
			Layer.LocalRefreshLayers( );

			if ( Layers.Instance != null ) {
				Layers.Instance.ListAllLayers( );
			}
		}

		/// <summary>
		/// Runs when the RefreshLayers message arrives. It recounts descendants and, if the group
		/// is open, rebuilds its rows. When the group has become empty, it disables the expand
		/// toggle, shows the empty marker and collapses.
		/// </summary>
		protected void UpdateItemList( ) {

			if ( Model.itemType != Layer.ItemType.Item ) {
				int count = UpdateItemCount( );

				if ( Open == true ) {

					if ( count > 0 ) {
						ListAllLayerItems( );
					}
					else {

						if ( ExpandToggle != null ) {
							Layers.SetLayerItemOpenState( Model.id, false );
							ExpandToggle.SetIsOnWithoutNotify( false );
							ExpandToggle.targetGraphic.enabled = false;
							ExpandToggle.interactable = false;
							if ( LayerEmptyImage != null ) {
								LayerEmptyImage.enabled = Model.itemType != Layer.ItemType.Item;
							}
						}
						Collapse( );
					}
				}
			}
		}

		/// <summary>
		/// Colours both the check graphic and the background: red for a mixed state, black
		/// otherwise. The toggle's on/off value is left untouched.
		/// </summary>
		public void SetMixedStatus( Toggle t, bool mixed = false ) {
			if ( mixed == true ) {
				t.graphic.color = t.targetGraphic.color = Color.red;
			}
			else {
				t.graphic.color = t.targetGraphic.color = Color.black;
			}
		}

		/// <summary>
		/// The hide toggle is inverted, because on means hidden, so its value is negated before
		/// SetShow.
		/// </summary>
		public void OnShowItem( ) {

			if ( HideToggle != null ) {
				SetShow( HideToggle.isOn == false, true );
			}
		}

		/// <summary>
		/// Stores the state on the model. For groups it then applies the state to the layer and
		/// cascades. Open groups recurse through their child rows without updateController, so the
		/// upward mixed-state walk runs once, from the clicked row. Collapsed groups write straight
		/// into each sub-layer model and that sub-layer's mapped assets. Hiding a selected group
		/// also deselects it.
		/// </summary>
		protected void SetShow( bool showState, bool updateController = false ) {
			Model.ShowState = showState == true ? Layer.SyncState.on : Layer.SyncState.off;
			HideToggle.targetGraphic.enabled = showState;
			HideToggle.SetIsOnWithoutNotify( !showState );

			if ( Model.itemType != Layer.ItemType.Item ) {

				if ( IsSelected == true && showState == false ) {
					Select( false );
				}
				Layer.ShowLayer( Model.id, showState );

				if ( Open == true ) {

					foreach ( LayerItem item in ChildLayerItems ) {
						item.SetShow( showState );
					}
				}
				else {

					foreach ( LayerModel item in Model.SubLayerItems ) {
						item.ShowState = showState == true ? Layer.SyncState.on : Layer.SyncState.off;

						foreach ( LayerModel child in item.MappedAssets ) {
							child.ShowState = showState == true ? Layer.SyncState.on : Layer.SyncState.off;
						}
					}
				}
			}

			if ( updateController == true ) {
				SyncHierarchyShowState( );
			}
		}

		/// <summary>
		/// Walks from this row up to the root, recolouring each row's hide toggle from its model's
		/// recursive show state. A change below can turn a parent mixed or uniform again.
		/// </summary>
		public void SyncHierarchyShowState( ) {
			SetMixedStatus( HideToggle, Model.GetLayerShowState( true ) == Layer.SyncState.mixed );

			if ( ParentLayerItem != null ) {
				ParentLayerItem.SyncHierarchyShowState( );
			}
		}

		/// <summary>
		/// Unlike the hide and info toggles, the lock toggle is not inverted: on means locked.
		/// </summary>
		public void OnLockItem( ) {

			if ( LockToggle != null ) {
				SetLock( LockToggle.isOn == true, true );
			}
		}

		/// <summary>
		/// The same cascade as SetShow, applied to the lock state, except that locking never
		/// touches selection. The unlock graphic is visible only while the row is unlocked.
		/// </summary>
		protected void SetLock( bool lockState, bool updateController = false ) {
			Model.LockState = lockState == true ? Layer.SyncState.on : Layer.SyncState.off;
			LockToggle.targetGraphic.enabled = !lockState;
			LockToggle.SetIsOnWithoutNotify( lockState );

			if ( Model.itemType != Layer.ItemType.Item ) {
				Layer.LockLayer( Model.id, lockState );

				if ( Open == true ) {

					foreach ( LayerItem item in ChildLayerItems ) {
						item.SetLock( lockState );
					}
				}
				else {

					foreach ( LayerModel item in Model.SubLayerItems ) {
						item.LockState = lockState == true ? Layer.SyncState.on : Layer.SyncState.off;

						foreach ( LayerModel child in item.MappedAssets ) {
							child.LockState = lockState == true ? Layer.SyncState.on : Layer.SyncState.off;
						}
					}
				}
			}

			if ( updateController == true ) {
				SyncHierarchyLockState( );
			}
		}
		
		/// <summary>
		/// Lock counterpart of SyncHierarchyShowState, recolouring the lock toggle on this row and
		/// every ancestor.
		/// </summary>
		public void SyncHierarchyLockState( ) {
			SetMixedStatus( LockToggle, Model.GetLayerLockState( true ) == Layer.SyncState.mixed );

			if ( ParentLayerItem != null ) {
				ParentLayerItem.SyncHierarchyLockState( );
			}
		}

		/// <summary>
		/// The info toggle being on means descriptors are hidden, hence the negation.
		/// </summary>
		public void OnHideItemDescriptors( ) {

			if ( InfoToggle != null ) {
				SetDescriptors( InfoToggle.isOn == false, true );
			}
		}

		/// <summary>
		/// Descriptor counterpart of SetShow, with the same open/collapsed split and no effect on
		/// selection.
		/// </summary>
		protected void SetDescriptors( bool descriptorState, bool updateController = false ) {
			Model.DescriptorState = descriptorState == true ? Layer.SyncState.on : Layer.SyncState.off;
			InfoToggle.targetGraphic.enabled = descriptorState;
			InfoToggle.SetIsOnWithoutNotify( !descriptorState );

			if ( Model.itemType != Layer.ItemType.Item ) {

				Layer.ShowLayerDescriptors( Model.id, descriptorState );

				if ( Open == true ) {

					foreach ( LayerItem item in ChildLayerItems ) {
						item.SetDescriptors( descriptorState );
					}
				}
				else {

					foreach ( LayerModel item in Model.SubLayerItems ) {
						item.DescriptorState = descriptorState == true ? Layer.SyncState.on : Layer.SyncState.off;

						foreach ( LayerModel child in item.MappedAssets ) {
							child.DescriptorState = descriptorState == true ? Layer.SyncState.on : Layer.SyncState.off;
						}
					}
				}
			}

			if ( updateController == true ) {
				SyncHierarchyDescriptorState( );
			}
		}
		
		public void SyncHierarchyDescriptorState( ) {
			SetMixedStatus( InfoToggle, Model.GetLayerDescriptorState( true ) == Layer.SyncState.mixed );

			if ( ParentLayerItem != null ) {
				ParentLayerItem.SyncHierarchyDescriptorState( );
			}
		}

		/// <summary>
		/// Asks for a rename popup for the row's node through the messenger. Rows without a node do
		/// nothing.
		/// </summary>
		public void OnEditItem( ) {

			if ( EditToggle != null && Model.node != null ) {
				Messenger.SendMessage( "ShowPopup", "", "", new object[] { "Rename Popup", Model.node } ); // Params can include any object (BaseNodeModel, etc)    
			}
		}
		
		/// <summary>
		/// Item rows register this listener filtered to their own node's id, so any event they
		/// receive highlights them. Group rows hear every selection event but ignore it.
		/// </summary>
		private void OnNodeSelection( string eventFilter, object[] p ) {

			if ( Model.itemType == Layer.ItemType.Item ) {
				Select( );
			}
		}
		
		/// <summary>
		/// Item rows drop their highlight. Group rows, which hear every deselection, clear all
		/// highlights once the controller reports no single or multi selection left.
		/// </summary>
		private void OnNodeDeSelection( string eventFilter, object[] p ) {

			if ( Model.itemType == Layer.ItemType.Item ) {
				Select( false );
			}
			else {
				if ( BaseNodeController.MultiSelectList.Count == 0 && BaseNodeController.SelectedNode == null ) {
					DeselectAllItems( );
				}
			}
		}

		/// <summary>
		/// Acts on the static list, so it clears every registered row, not just this row's
		/// children.
		/// </summary>
		public void DeselectAllItems( ) {

			foreach ( LayerItem item in LayerItems ) {
				item.Select( false );
			}
		}

		/// <summary>
		/// Returns early when the state is unchanged, which also stops the upward walk at the first
		/// ancestor that is already deselected. Deselecting a row deselects every ancestor, so a
		/// group's highlight clears as soon as one descendant is deselected. The Contains check
		/// keeps the selected list free of duplicates.
		/// </summary>
		public void Select( bool select = true ) {

			if ( IsSelected == select ) {
				return;
			}
			Layers.SetLayerItemSelectedState( Model.id, select );
			IsSelected = select;
			Model.IsSelected = select;

			if ( IsSelected == true ) {

				if ( SelectedLayerItems.Contains( this ) == false ) {
					SelectedLayerItems.Add( this );
				}
			}
			else {
				SelectedLayerItems.Remove( this );
			}

			if ( LayerHighlight != null ) {
				LayerHighlight.enabled = select;
			}

			if ( ParentLayerItem != null && select == false ) {
				ParentLayerItem.Select( false );
			}
		}

		//This selects the node itself, if removed from a layer can only be manually removed
		public void SelectItem( ) {
			// Flips the local state; the actual selection work goes through SetSelected.
			SetSelected( IsSelected == false );
		}
		
		/// <summary>
		/// In single-select mode, a new selection first clears all nodes and rows. Clicking an
		/// already selected item while more than one row is highlighted narrows the selection
		/// instead of deselecting. For example, with A and B highlighted, clicking A clears
		/// everything and then re-selects A alone. Items are then selected through their node, and
		/// groups through SetItemGroupSelected.
		/// </summary>
		private void SetSelected( bool selected = true ) { 
			//Node Elements are selected through BaseNodeController
			//Layer is selected the first time only becomes a layer element

			if ( selected == true ) {

				if ( BaseNodeController.NodeSelectMode == NodeSelectMode.Single ) {
					BaseNodeController.DeSelectAllNodes( );
					DeselectAllItems( );
				}
			}
			else {
				if ( Model.itemType == Layer.ItemType.Item ) {

					if ( SelectedLayerItems.Count > 1 && BaseNodeController.NodeSelectMode == NodeSelectMode.Single ) {
						BaseNodeController.DeSelectAllNodes( );
						DeselectAllItems( );
						selected = true;
					}
				}
				else {
					if ( BaseNodeController.NodeSelectMode == NodeSelectMode.Single ) {
						BaseNodeController.DeSelectAllNodes( );
						DeselectAllItems( );
					}
				}
			}

			if ( Model.itemType == Layer.ItemType.Item ) {

				if ( selected == true ) {
					Model.node.DoSelect( false );
				}
				else {
					Model.node.SelectNode( false, false );
				}
			}
			else {
				SetItemGroupSelected( selected );
			}
		}

		/// <summary>
		/// Highlights this group, selects its layer, then recurses into child group rows when the
		/// group is open. Item rows are skipped here. When collapsed, the selection is pushed into
		/// each sub-layer model's hierarchy instead.
		/// </summary>
		private void SetItemGroupSelected( bool selected ) {
			//Add group and all items to multiselect in controller
			Select( selected );
			Layer.SelectLayer( Model.id, selected );

			if ( Open == true ) {

				foreach ( LayerItem item in ChildLayerItems ) {

					if ( item.Model.itemType != Layer.ItemType.Item ) { //Must be a layer so lets add recursive mode for children
						item.SetItemGroupSelected( selected );
					}
				}
			}
			else {

				foreach ( LayerModel item in Model.SubLayerItems ) {
					item.SelectHierarchy( selected );
				}
			}
		}

		//ITEM LIST
		protected int UpdateItemCount( ) {
			// The count is computed only when a count label is assigned; otherwise the result is
			// 0.
			int count = 0;

			if ( LayerItemCount != null ) {

				if ( Model.itemType != Layer.ItemType.Item ) {
					count = Model.GetHierarchyItemCount( );
					LayerItemCount.text = string.Format( "({0})", count );
				}
				else {
					LayerItemCount.text = "";
				}
			}
			return count;
		}

		/// <summary>
		/// Runs once after instantiation. It binds the model, sizes the indent, wires message
		/// listeners by row kind and sets button visibility. It then syncs toggle states and
		/// selection and finally registers the row in the static list. Group rows listen to every
		/// selection and refresh message, while item rows listen only to events for their own node.
		/// </summary>
		public void Init( LayerItem parentLayerItem, LayerModel layerModel, int index, int indent = 0 ) {
			ParentLayerItem = parentLayerItem;
			Indent          = indent;
			IndexInParent   = index;
			Model           = layerModel;
			// The "No Layer" model gets the internal name "default", the same string used as the
			// default layer's id in the checks below.
			InternalLayerName = Model.name == "No Layer" ? "default" : Model.name;
			SetItemName( Model.name );

			AllowSubLayers( Model.itemType == Layer.ItemType.CustomLayer );

			// Nested group rows shift their function buttons 40 units to the left.
			if ( ParentLayerItem != null && ItemFunctionButtons != null && Model.itemType != Layer.ItemType.Item ) {
				var p = ItemFunctionButtons.transform.localPosition;
				p.x -= 40.0f;
				ItemFunctionButtons.transform.localPosition = p;
			}

			if ( IndentSpacer != null ) {
				IndentSpacer.gameObject.SetActive( Indent > 0 );
				// Example: Indent 2 gives a 20-unit spacer and an item section 1082 + 150 = 1232
				// wide.
				IndentSpacer.sizeDelta = new Vector2( Indent * 10, IndentSpacer.sizeDelta.y );

				if ( ItemSection != null ) {
					Vector2 sDelta = ItemSection.sizeDelta;
					sDelta.x = 1082 + Indent * 75;
					ItemSection.sizeDelta = sDelta;
				}
			}

			if ( Model.node != null ) {
				Messenger.AddMessageListener( OnNodeNameUpdated, "NodeNameUpdated", Model.node.UniqueId );
			}

			if ( Model.itemType != Layer.ItemType.Item ) {
				Messenger.AddMessageListener( OnRefreshLayers, "RefreshLayers", "" );
				Messenger.AddMessageListener( OnNodeSelection,      "ME_ASSET_NODE_SELECTED" );
				Messenger.AddMessageListener( OnNodeDeSelection,    "ME_ASSET_NODE_DESELECTED" );

				if ( RemoveLayerButton != null ) {
					RemoveLayerButton.gameObject.SetActive( Model.itemType != Layer.ItemType.Layer );
				}

				if ( RemoveItemButton != null ) {
					RemoveItemButton.gameObject.SetActive( false );
				}

				if ( LayerPath != null ) {
					LayerPath.SetActive( false );
				}
			}
			else {

				if ( Model.node != null ) {
					Messenger.AddMessageListener( OnNodeSelection,      "ME_ASSET_NODE_SELECTED",   Model.node.UniqueId );
					Messenger.AddMessageListener( OnNodeDeSelection,    "ME_ASSET_NODE_DESELECTED", Model.node.UniqueId );
				}

				if ( RemoveLayerButton != null ) {
					RemoveLayerButton.gameObject.SetActive( false );
				}

				if ( RemoveItemButton != null ) {
					// Removal is offered only under a non-default parent layer that is not the
					// node's automatic layer. This reads ParentLayerItem and Model.node, so both
					// must be set for item rows.
					RemoveItemButton.gameObject.SetActive( ParentLayerItem.Model.id != "default" && Model.node.AutoLayer != ParentLayerItem.Model.id );
				}

				if ( LayerPath != null ) {
					LayerPath.SetActive( true );
					Vector3 vPos  = LayerPath.transform.position;
					vPos.x       += Indent * 10;
					LayerPath.transform.position = vPos;
				}
			}
			UpdateLayerState( );
			int itemCount = UpdateItemCount( );

			if ( EditToggle != null ) {
				bool usable = Model.itemType == Layer.ItemType.Item || Model.itemType == Layer.ItemType.CustomLayer;
				EditToggle.targetGraphic.enabled = usable;
				EditToggle.interactable = usable;
			}

			if ( ExpandToggle != null ) {
				// The stored open state is kept only while the group has something to show,
				// meaning items plus sub-layers are above zero. The toggle always starts off
				// because no child rows exist yet.
				Layers.SetLayerItemOpenState( Model.id, Layers.GetLayerItemOpenState( Model.id ) && itemCount + Model.SubLayerItems.Count > 0 );
				ExpandToggle.SetIsOnWithoutNotify( false );
				bool usable = Model.itemType != Layer.ItemType.Item && itemCount + Model.SubLayerItems.Count > 0;
				ExpandToggle.targetGraphic.enabled = usable;
				ExpandToggle.interactable = usable;

				if ( LayerEmptyImage != null ) {
					LayerEmptyImage.enabled = Model.itemType != Layer.ItemType.Item && itemCount + Model.SubLayerItems.Count == 0;
				}
			}

			if ( AddButton != null ) {
				// Adding nodes is offered only on group rows other than the default layer.
				AddButton.gameObject.SetActive( Model.id != "default" && Model.itemType != Layer.ItemType.Item );
				AddButton.interactable = Model.id != "default" && Model.itemType != Layer.ItemType.Item;
			}

			if ( Model.node != null ) {
				// The initial highlight follows the node's selection for rows that have a node,
				// and the model's stored flag otherwise.
				Select( Model.node.IsSelected );
			}
			else {
				Select( Model.IsSelected );
			}
			LayerItems.Add( this );
		}

		/// <summary>
		/// Writes the name back into the model. Empty names display as "Unnamed". Items show empty
		/// names in italic and other names in normal style, while groups are always bold.
		/// </summary>
		private void SetItemName( string name ) {
			Model.name = name;

			if ( LayerName != null ) {
				LayerName.text      = string.IsNullOrEmpty( Model.name ) == false ? Model.name : "Unnamed";
				LayerName.fontStyle = Model.itemType == Layer.ItemType.Item ? string.IsNullOrEmpty( Model.name ) == false ? FontStyles.Normal : FontStyles.Italic : FontStyles.Bold;
			}
		}

		/// <summary>
		/// Pulls the node's new base name. Custom layers also push the change into the layer data.
		/// </summary>
		private void OnNodeNameUpdated( string eventFilter, object[] p ) {
			SetItemName( Model.node.BaseName );

			if ( Model.itemType == Layer.ItemType.CustomLayer ) {
				Layer.UpdateCustomLayer( Model );
			}
		}

		private void OnRefreshLayers( string eventFilter, object[] p ) {

			if ( Model.itemType != Layer.ItemType.Item ) {
				UpdateItemList( );
			}
		}
		
		/// <summary>
		/// Init gives this button only to custom layers, and ListAllSubLayers turns it off on every
		/// row it creates, so sub-layer rows never offer it.
		/// </summary>
		private void AllowSubLayers( bool allow ) {
			
			if ( AddSubLayerButton != null ) {
				AddSubLayerButton.gameObject.SetActive( allow );
				AddSubLayerButton.interactable = allow;
				AddSubLayerButton.enabled      = allow;
			}
		}

		/// <summary>
		/// Creates one row per sub-layer at consecutive sibling positions after this row, looking
		/// the model up again by id. If a sub-layer was left open, it is expanded and n is replaced
		/// by its result, so later rows continue after its children. Returns the last position
		/// used, which equals IndexInParent when there are no sub-layers.
		/// </summary>
		private int ListAllSubLayers( ) {
			int n = IndexInParent;
			LayerModel layer = Layer.GetLayerModelByID( Model.id );

			if ( layer != null ) {

				foreach ( LayerModel item in layer.SubLayerItems ) {
					LayerItem subLayerItem = CreateSubLayerItem( item, ++n );

					if ( subLayerItem != null ) {
						subLayerItem.AllowSubLayers( false );

						if ( Layers.GetLayerItemOpenState( subLayerItem.Model.id ) == true ) {
							n = subLayerItem.Expand( );
						}
					}
				}
			}
			return n;
		}

		/// <summary>
		/// Refreshes this row's sibling index and destroys the old children. It then inserts
		/// sub-layer rows followed by one row per mapped asset, skipping assets whose node is
		/// itself a layer when inside the default layer. Example: a group at index 3 with one
		/// sub-layer and two assets places them at 4, 5 and 6 and returns 6.
		/// </summary>
		private int ListAllLayerItems( ) {
			int itemCount = 0;
			UpdateIndexInParent( );
			DeleteLayerItems( );

			if ( Model.itemType != Layer.ItemType.Item ) {
				itemCount = ListAllSubLayers( );

				foreach ( LayerModel model in Model.MappedAssets ) {

					if ( model != null ) {
						model.name   = model.node.BaseName; // Layers need to be updated when a name update occurs
						LayerItem childLayerItem = null;

						if ( Model.id == "default" ) {

							if ( model.node.ObjectType != "Layer" ) {
								childLayerItem = CreateLayerItem( model, ++itemCount );
							}
						}
						else {
							childLayerItem = CreateLayerItem( model, ++itemCount );
						}

						if ( childLayerItem != null && Layers.GetLayerItemOpenState( childLayerItem.Model.id ) == true ) {
							// An asset row that was left open is expanded too, and its result is
							// added to the running position.
							itemCount += childLayerItem.Expand( );
						}
					}
				}
			}
			return itemCount;
		}

		/// <summary>
		/// Public entry to DeleteLayerItems; the row itself stays but all its descendants are
		/// destroyed.
		/// </summary>
		public void ClearLayerItems( ) {
			DeleteLayerItems( );
		}

		/// <summary>
		/// Recurses into group children first, because grandchildren sit as siblings rather than
		/// under their parent's transform and would otherwise survive. Unity defers the actual
		/// removal until the end of the frame.
		/// </summary>
		private void DeleteLayerItems( ) {

			foreach ( LayerItem item in ChildLayerItems ) {

				if ( item.Model.itemType != Layer.ItemType.Item ) { // We are a group
					item.DeleteLayerItems( );
				}

				if ( item != null && item.gameObject != null ) {
					Destroy( item.gameObject );
				}
			}
			ChildLayerItems.Clear( );
		}

		private void DeleteLayerItem( LayerItem item ) {
			ChildLayerItems.Remove( item );
			Destroy( item.gameObject );
		}

		/// <summary>
		/// Instantiates a sibling row under the shared parent and initializes it, then moves it to
		/// the requested index. Children of an indent-0 row stay at indent 0, while deeper rows add
		/// one level.
		/// </summary>
		private LayerItem CreateLayerItem( LayerModel model, int index ) {
			LayerItem li       = null;

			if ( LayerItemPrefab != null ) {
				GameObject obj = Instantiate( LayerItemPrefab, transform.parent );
				LayerItem item = obj.GetComponent<LayerItem>( );
				ChildLayerItems.Add( item );
				item.Init( this, model, index, Indent > 0 ? Indent + 1 : 0 );
				obj.transform.SetSiblingIndex( index );
				li = item;
			}
			return li;
		}

		/// <summary>
		/// Like CreateLayerItem, but always indents one level deeper and also registers the row in
		/// Layers.LayerItems.
		/// </summary>
		private LayerItem CreateSubLayerItem( LayerModel model, int index = 0 ) {
			LayerItem li = null;

			if ( LayerItemPrefab != null ) {
				GameObject obj = Instantiate( LayerItemPrefab, transform.parent );
				LayerItem item = obj.GetComponent<LayerItem>( );
				ChildLayerItems.Add( item );
				item.Init( this, model, index, Indent + 1 ); //Increment parent indentation to get added by creator
				obj.transform.SetSiblingIndex( index );
				Layers.LayerItems.Add( item );
				li = item;
			}
			return li;
		}

		protected void RemoveLayerItem( ) {
		}

		/// <summary>
		/// Requests the create-layer popup, passing this row's node as the argument.
		/// </summary>
		public void CreateSubLayer( ) {
			Messenger.SendMessage( "ShowPopup", "", "", new object[] { "Create Layer Popup", Model.node } ); // Params can include any object (BaseNodeModel, etc)    
		}

		/// <summary>
		/// Copies the model's three states onto the toggles without firing callbacks, using the
		/// same inversions as the setters. Each toggle is then coloured red when its recursive
		/// state is mixed.
		/// </summary>
		public void UpdateLayerState( ) {
			bool showState = Model.ShowState == Layer.SyncState.on;
			HideToggle.targetGraphic.enabled = showState;
			HideToggle.SetIsOnWithoutNotify( !showState );

			bool lockState = Model.LockState == Layer.SyncState.on;
			LockToggle.targetGraphic.enabled = !lockState;
			LockToggle.SetIsOnWithoutNotify( lockState );

			bool descriptorState = Model.DescriptorState == Layer.SyncState.on;
			InfoToggle.targetGraphic.enabled = descriptorState;
			InfoToggle.SetIsOnWithoutNotify( !descriptorState );

			SetMixedStatus( HideToggle, Model.GetLayerShowState( true ) == Layer.SyncState.mixed );
			SetMixedStatus( LockToggle, Model.GetLayerLockState( true ) == Layer.SyncState.mixed );
			SetMixedStatus( InfoToggle, Model.GetLayerDescriptorState( true ) == Layer.SyncState.mixed );
		}
		
		/// <summary>
		/// Unregisters from both static lists. It asks the node, or the floor controller for rows
		/// without a node, to update its sync data if dirty. Model must already have been set by
		/// Init.
		/// </summary>
		protected override void OnDestroy( ) {
			SelectedLayerItems.Remove( this );

			if ( Model.node != null ) {
				Model.node.UpdateSyncDataIfDirty( );
			}
			else {
				BaseFloorController.Instance.UpdateSyncDataIfDirty( );
			}
			LayerItems.Remove( this );
			base.OnDestroy( );
		}
	}
}
