/*
 * Fills the workspace list of a settings popup with one prefab instance for each workspace node in
 * UserData.UINodes that passes the filters, and gives each item a back-reference to this popup.
 * Init builds the list once, then listens for "UpdateWorkspaceItems" messages, which clear and
 * rebuild it. It also activates the single product button picked by the build's product key.
 */
using System.Collections.Generic;
using UnityEngine;
using RestIntegration;
using DraraVel.Eventing;

namespace Bubbles.Popups.Settings
{
    public class PopupWorkspaceSettings : MyMonoBehaviour
    {
        [Header("PAGE - WORKSPACE LIST")]
        [SerializeField] private Transform WorkspaceListContainer;
        [SerializeField] private GameObject WorkspaceItemPrefab;
        [SerializeField] private GameObject[] ProductButtons;

        [Space]
        private List<PopupWorkspaceSettingsItem> WorkspaceItems;

        [SerializeField] private ButtonPressManager ButtonPressManager_List;

        #region Properties
        /// <summary>
        /// Writable from outside, readable only inside this class.
        /// </summary>
        public NodeModel SelectedWorkspaceNode { private get; set; }
        #endregion

        // **********

        #region core

        public override void Awake()
        {
            base.Awake();

            Init();
        }

        private void Init()
        {
            InitWorkspaceItems();
            aja.AddMessageListener(UpdateWorkspaceItems, "UpdateWorkspaceItems");
            // The index from RoleData.GetProductIndex must lie inside ProductButtons; the other
            // buttons keep their authored state.
            ProductButtons[RoleData.GetProductIndex(BuildData.ProductKeyProduct)].SetActive(true);
        }
        private void InitWorkspaceItems()
        {
            ResetWorkspaceList();

            foreach (KeyValuePair<string, NodeModel> item in UserData.UINodes[NodeType.Workspace])
            {
                // Pro workspaces without a subscription id are skipped, as are competition
                // workspaces.
                if (item.Value.type == "Pro" && string.IsNullOrEmpty(item.Value.subscriptionId))
                {
                    continue;
                }

                if (item.Value.IsCompetition)
                {
                    continue;
                }

                PopupWorkspaceSettingsItem workspaceItem = Instantiate(WorkspaceItemPrefab, WorkspaceListContainer).GetComponent<PopupWorkspaceSettingsItem>();
                workspaceItem.Init(item.Value, this);
                WorkspaceItems.Add(workspaceItem);
            }
        }
        /// <summary>
        /// Unity defers Destroy to the end of the frame, so childCount does not shrink during the
        /// loop and indexing by i reaches every old child.
        /// </summary>
        private void ResetWorkspaceList()
        {
            WorkspaceItems = new List<PopupWorkspaceSettingsItem>();
            if (WorkspaceListContainer.childCount > 0)
            {
                for (int i = 0; i < WorkspaceListContainer.childCount; i++)
                {
                    Destroy(WorkspaceListContainer.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// The filter and parameters are ignored; any message triggers a full rebuild.
        /// </summary>
        public void UpdateWorkspaceItems(string filter, object[] p)
        {
            InitWorkspaceItems();
        }
        #endregion
    }
}
