/*
 * Describes one entry in a layer tree, extending DynamicAssetModel with a parent layer id, an item
 * type and two child lists. Show, lock and descriptor state each resolve the same way. A
 * CustomLayer bound to a node reads an object property on that node, a ManuLayer reads a property
 * on the floor controller keyed by its id, and any other item bound to a node reads the node's own
 * flag. The GetLayer…State methods recurse through SubLayerItems and MappedAssets and report mixed
 * when any descendant differs. Selection and item counts walk SubLayerItems only.
 */
using FendaTo.Framework;
using RestService;
using System.Collections.Generic;
using UnityEngine;

namespace Layers
{
    public class LayerModel : DynamicAssetModel
    {
        //DWS

        // Custom Layer Parent Layer ID
        public string parentLayerId;


        // Manufacturer or CAI Layer parent node
        public Layer.ItemType itemType;

        #region Show State
        /// <summary>
        /// Private backing field that only decides, in the getter, whether the resolved flag or
        /// mixed is returned; no code in this class assigns it.
        /// </summary>
        private Layer.SyncState _ShowState;
        /// <summary>
        /// Compares this layer's own state with each child's full recursive state and returns mixed
        /// at the first difference, checking sub layers before mapped assets. A child whose own
        /// subtree is mixed also makes this layer mixed, since mixed never equals on or off.
        /// Example: this layer on, two sub layers on and one mapped asset off gives mixed. With
        /// includeMixed false, or with both lists empty, the own state is returned as is.
        /// </summary>
        public Layer.SyncState GetLayerShowState(bool includeMixed = true)
        {
            Layer.SyncState layerState = ShowState;
            if (includeMixed) {
                foreach (LayerModel child in SubLayerItems) {
                    if (child.GetLayerShowState(true) != layerState) {
                        return Layer.SyncState.mixed;
                    }
                }
                foreach (LayerModel child in MappedAssets) {
                    if (child.GetLayerShowState(true) != layerState) {
                        return Layer.SyncState.mixed;
                    }
                }
            }
            return layerState;
        }
        public Layer.SyncState ShowState
        {
            get
            {
                // Defaults to shown when no branch applies, for example a CustomLayer whose node
                // is null, which falls through every branch because the later checks need
                // ManuLayer or a bound node.
                bool showState = true;

                if (this.itemType == Layer.ItemType.CustomLayer && this.node != null)
                {
                    showState = this.node.GetObjectProperty("ShowState", true, false);
                }
                else if(itemType == Layer.ItemType.ManuLayer)
                {
                    // The floor controller stores the flag under the layer id followed by
                    // "-ShowState", so each ManuLayer keeps its own entry.
                    showState = BaseFloorController.Instance.GetObjectProperty(this.id.ToString() + "-ShowState", true, false);
                }
                //Sub layers of manu layers won't be handled using custom layer object properties but if the item does eventually get bound
                //to a node, it will be used for show state instead
                else if (node != null)
                {
                        showState = !this.node.Hidden;
                }

                //If we are in an individual state return as a binary state
                //Otherwise return default to whichever is set in the variable
                if (_ShowState != Layer.SyncState.mixed)
                {
                    return showState ? Layer.SyncState.on : Layer.SyncState.off;
                }
                else
                {
                    return _ShowState;
                }
            }
            set
            {
                // Mixed is not a storable value, so setting it does nothing; on and off go through
                // the branch that matches the getter's branch, with on passed as true.
                if (value != Layer.SyncState.mixed)
                {
                    if (this.itemType == Layer.ItemType.CustomLayer && this.node != null)
                    {
                        this.node.SetObjectProperty("ShowState", value == Layer.SyncState.on, true);
                    }
                    else if (itemType == Layer.ItemType.ManuLayer)
                    {
                        BaseFloorController.Instance.SetObjectProperty(this.id.ToString() + "-ShowState", value == Layer.SyncState.on, true);
                    }
                    //Sub layers of manu layers won't be handled using custom layer object properties but if the item does eventually get bound
                    //to a node, it will be used for show state instead
                    else if (node != null)
                    {
                        this.node.Show(value == Layer.SyncState.on, true);
                    }
                }
            }
        }
        #endregion

        #region Lock State
        public Layer.SyncState GetLayerLockState(bool includeMixed = true)
        {
            // Same recursive comparison as GetLayerShowState, applied to lock state.
            Layer.SyncState layerState = LockState;
            if(includeMixed) {
                foreach(LayerModel child in SubLayerItems) {
                    if(child.GetLayerLockState(true) != layerState) {
                        return Layer.SyncState.mixed;
                    }
                }
                foreach(LayerModel child in MappedAssets) {
                    if(child.GetLayerLockState(true) != layerState) {
                        return Layer.SyncState.mixed;
                    }
                }
            }
            return layerState;
        }
        public Layer.SyncState LockState
        {
            get
            {
                // Unlike show and descriptor state, lock state defaults to off when no store
                // applies, and the floor controller key uses the "-LockState" suffix.
                bool lockState = false;

                if (this.itemType == Layer.ItemType.CustomLayer && this.node != null)
                {
                    lockState = this.node.GetObjectProperty("LockState", false, false);
                }
                else if (itemType == Layer.ItemType.ManuLayer)
                {
                    lockState = BaseFloorController.Instance.GetObjectProperty(this.id.ToString() + "-LockState", false, false);
                }
                else if (node != null)
                {
                    lockState = this.node.Locked;
                }

                // The backing field starts as off, so unless it is set to mixed the getter returns
                // the resolved flag as on or off.
                if (this._LockState != Layer.SyncState.mixed)
                {
                    return lockState ? Layer.SyncState.on : Layer.SyncState.off;
                }
                else
                {
                    return this._LockState;
                }
            }
            set
            {
                if (value != Layer.SyncState.mixed)
                {
                    if (this.itemType == Layer.ItemType.CustomLayer && this.node != null)
                    {
                        this.node.SetObjectProperty("LockState", value == Layer.SyncState.on, true);
                    }
                    else if (itemType == Layer.ItemType.ManuLayer)
                    {
                        BaseFloorController.Instance.SetObjectProperty(this.id.ToString() + "-LockState", value == Layer.SyncState.on, true);
                    }
                    else if (node != null)
                    {
                        this.node.LockNode(value == Layer.SyncState.on);
                    }
                }
            }
        }
        private Layer.SyncState _LockState = Layer.SyncState.off;
        #endregion

        #region Descriptor State
        public Layer.SyncState GetLayerDescriptorState(bool includeMixed = true)
        {
            // Same recursive comparison as the show and lock methods, for descriptor state.
            Layer.SyncState layerState = DescriptorState;
            if (includeMixed) {
                foreach (LayerModel child in SubLayerItems) {
                    if (child.GetLayerDescriptorState(true) != layerState) {
                        return Layer.SyncState.mixed;
                    }
                }
                foreach (LayerModel child in MappedAssets) {
                    if (child.GetLayerDescriptorState(true) != layerState) {
                        return Layer.SyncState.mixed;
                    }
                }
            }
            return layerState;
        }
        public Layer.SyncState DescriptorState
        {
            get
            {
                // Defaults to on; items without a CustomLayer or ManuLayer store use the node's
                // Descriptors flag, and the setter calls ShowDescriptors for them.
                bool descriptorState = true;

                if (this.itemType == Layer.ItemType.CustomLayer && this.node != null)
                {
                    descriptorState = this.node.GetObjectProperty("DescriptorState", true, false);
                }
                else if (itemType == Layer.ItemType.ManuLayer)
                {
                    descriptorState = BaseFloorController.Instance.GetObjectProperty(this.id.ToString() + "-DescriptorState", true, false);
                }
                else if (node != null)
                {
                    descriptorState = this.node.Descriptors;
                }

                if (this._DescriptorState != Layer.SyncState.mixed)
                {
                    return descriptorState ? Layer.SyncState.on : Layer.SyncState.off;
                }
                else
                {
                    return this._DescriptorState;
                }
            }
            set
            {
                if(value != Layer.SyncState.mixed)
                {
                    if(this.itemType == Layer.ItemType.CustomLayer && this.node != null)
                    {
                        this.node.SetObjectProperty("DescriptorState", value == Layer.SyncState.on, true);
                    }
                    else if(itemType == Layer.ItemType.ManuLayer)
                    {
                        BaseFloorController.Instance.SetObjectProperty(this.id.ToString() + "-DescriptorState", value == Layer.SyncState.on, true);
                    }
                    else if(node != null)
                    {
                        this.node.ShowDescriptors(value == Layer.SyncState.on);
                    }
                }
            }

        }
        private Layer.SyncState _DescriptorState;
        #endregion

        #region Functions
        /// <summary>
        /// SubLayerItems are nested layers and the only list the selection and count walks recurse
        /// into; MappedAssets are compared by the state methods and counted directly.
        /// </summary>
        public List<LayerModel> SubLayerItems = new List<LayerModel>();
        public List<LayerModel> MappedAssets = new List<LayerModel>();
        #endregion

        #region Functions
        public bool IsSelected { get; set; }
        /// <summary>
        /// Marks this layer and every nested sub layer, depth first, and reports each one to
        /// Layer.SelectLayer by id; mapped assets are not touched.
        /// </summary>
        public void SelectHierarchy(bool selected = true) {
            IsSelected = selected;
            Layer.SelectLayer(id, selected);
            foreach (LayerModel child in SubLayerItems)
                child.SelectHierarchy(selected);
        }
        /// <summary>
        /// Sums mapped asset counts over this layer and all nested sub layers. Example: 2 mapped
        /// assets here, plus a sub layer with 3 that has its own sub layer with 1, gives 6.
        /// </summary>
        public int GetHierarchyItemCount() {
            int count = GetItemCount();
            foreach (LayerModel child in SubLayerItems)
                count += child.GetHierarchyItemCount();
            return count;
        }
        /// <summary>
        /// Counts only direct mapped assets, not those under sub layers.
        /// </summary>
        public int GetItemCount() {
            return MappedAssets.Count;
        }
        #endregion
    }
}
