/*
 * Drives a popup that lets the user pick a new parent for one node and then moves it through the
 * service API. Start indexes every known UI node by id, takes the top of the moving node's
 * ancestor chain as the starting location, and registers message listeners. Each navigation click
 * then sets CurrentNode, rebuilds the breadcrumb, requests that node's children and re-checks
 * whether the move is allowed. Pressing move first checks that the target still exists and is
 * accessible, then posts the move, and on success closes related popups and reloads the current
 * workspace view.
 */
using System.Collections;
using System.Collections.Generic;
using FendaTo.Framework;
using RestIntegration;
using RestService;
using UnityEngine;
using UnityEngine.UI;
using aja = AppDeclerations;
using TMPro;
using Newtonsoft.Json;
using nsBuildData = BuildData;
using FendaTo.Services;

namespace MoveNode
{
    public class MoveNode : MyMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Title;
        [SerializeField] private Transform NodePathContent;
        [SerializeField] private GameObject NodePathPrefab;
        [SerializeField] private HorizontalLayoutGroup NodePathLayoutGroup;
        [SerializeField] private TextMeshProUGUI SelectedNode;
        [SerializeField] private GameObject SelectedNodeArrow;
        [SerializeField] private Transform TreeContent;
        [SerializeField] private GameObject TreeNodePrefab;
        [SerializeField] private Transform BreadcrumbContent;    
        [SerializeField] private GameObject BreadcrumbNodePrefab;
        [SerializeField] private GameObject BreadcrumbArrowPrefab;
        [SerializeField] private HorizontalLayoutGroup BreadcrumbLayoutGroup;
        [SerializeField] private Button MoveButton;

        /// <summary>
        /// Lookup of every node seen so far by id; the path, breadcrumb and back-arrow code resolve
        /// parent ids through it, so a parent missing here throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, NodeModel> NodeList;
        /// <summary>
        /// The node being moved; it is skipped when listing children so it cannot be picked as its
        /// own target.
        /// </summary>
        private NodeModel MoveNodeModel;
        private NodeModel CurrentNode;
        void Start()
        {
            // Index 1 of the popup parameters is expected to hold the node to move.
            object[] _Objects = PopupManager.GetPopupParameters("MoveNode", true);
            this.MoveNodeModel = aja.ParseParam<NodeModel>(_Objects, 1);
            this.NodeList = new Dictionary<string, NodeModel>();

            //make an easy access NodeList for all of the existing nodes
            foreach (KeyValuePair<NodeType, Dictionary<string, NodeModel>> parent in UserData.UINodes)
            {
                foreach (KeyValuePair<string, NodeModel> child in parent.Value)
                {
                    // Dictionary.Add throws if the same id appears under two node types.
                    NodeList.Add(child.Value.id, child.Value);
                }
            }

            // Covers the case where the moving node is not among the UI nodes; if it already is,
            // only its parent ids are refreshed.
            AddNode(MoveNodeModel.id, MoveNodeModel);

            this.Title.text = "Move " + MoveNodeModel.name;
            // Both layout groups are switched off while their children are created in this frame
            // and switched back on in LateUpdate.
            this.NodePathLayoutGroup.enabled = false;
            this.BreadcrumbLayoutGroup.enabled = false;
            
            BuildSelectedNodePath(MoveNodeModel); //populate the selected node path and this.CurrentNode
            AddNode(this.CurrentNode.id, this.CurrentNode); //this.CurrentNode was added in Build.. we just need to update the NodeList Dic
            this.SelectedNode.text = CurrentNode.name;
            StartCoroutine(BuildBreadcrumb(this.CurrentNode));

            // The starting node's children are always fetched through GetNavNodeChildren, the same
            // call the click handlers use for workspace nodes.
            GetNavNodeChildren(this.CurrentNode);

            aja.AddMessageListener(MoveNodeTreeNodeClick, "MoveNodeTreeNodeClick");
            aja.AddMessageListener(MoveNodeCurrentNodeClick, "MoveNodeCurrentNodeClick");
            aja.AddMessageListener(MoveNodeSelectedArrowClick, "MoveNodeSelectedArrowClick");
            aja.AddMessageListener(MoveNodeGetChildrenResult, "MoveNodeGetChildrenResult");
            aja.AddMessageListener(MoveNodeGetNavNodeChildrenResult, "MoveNodeGetNavNodeChildrenResult");
            // Registered with the "MoveNode" filter, matching the filter MoveCurrentNode passes
            // with its existence request.
            aja.AddMessageListener(CheckNodeExists, "CheckNodeExists", "MoveNode");
            aja.AddMessageListener(PostMoveNodeResult, "PostMoveNodeResult");
        }

        /// <summary>
        /// Runs while the component is enabled: it turns both layout groups back on, and the final
        /// assignment then evaluates to false, so it switches itself off after one pass. Code that
        /// rebuilds content disables a group and sets enabled to true to get one more pass.
        /// </summary>
        public void LateUpdate()
        {
            if (!this.NodePathLayoutGroup.enabled)
            {
                this.NodePathLayoutGroup.enabled = true;
            }

            if (!this.BreadcrumbLayoutGroup.enabled)
            {
                this.BreadcrumbLayoutGroup.enabled = true;
            }

            //disable update as it is not needed
            enabled = !this.NodePathLayoutGroup.enabled && !this.BreadcrumbLayoutGroup.enabled;
        }

        public void AddNode(string id, NodeModel node)
        {
            // New ids store the given instance; for a known id the earlier instance stays the one
            // in the lookup.
            if (!this.NodeList.ContainsKey(id))
            {
                NodeList.Add(id, node);
            }
            else{//If a copy of the model is made at a different time, it is missing these data fields. We need to always update them for the accurate move logic
                NodeList[id].parentNodeId = node.parentNodeId;
                NodeList[id].parentNodeTypeId = node.parentNodeTypeId;
            }
        }

        public void BuildSelectedNodePath(NodeModel node)
        {
            // Walks ParentUuId links from the given node to the top. Example: a floor inside a
            // project inside a workspace yields [floor, project, workspace], so CurrentNode
            // becomes the workspace and the path prefab shows the project, the element at index 1.
            List<NodeModel> selectedPath = new List<NodeModel>();
            selectedPath.Add(node);
            while (!string.IsNullOrEmpty(node.ParentUuId))
            {
                node = this.NodeList[node.ParentUuId];
                selectedPath.Add(node);
            }

            this.CurrentNode = selectedPath[selectedPath.Count - 1];

            SelectedPathNode pathNode = UnityEngine.Object.Instantiate(this.NodePathPrefab, this.NodePathContent).GetComponent<SelectedPathNode>(); //NOTE: we want a separate prefab than BreadcrumbNode
            // Index 1 requires the node to have at least one parent; with no parent the list has
            // one element and this throws.
            pathNode.Init(selectedPath[1]);
        }

        public IEnumerator BuildBreadcrumb(NodeModel node)
        {
            DeleteBreadcrumbs();
            List<NodeModel> Breadcrumb = new List<NodeModel>();
            Breadcrumb.Add(node);
            
            // Follows parentNodeId, not ParentUuId as the selected path does, until a Workspace is
            // reached; every node on the way must be in NodeList. CreateTreeNodes gives parentless
            // folders and projects the workspace as parent so this climb can end.
            while (node.Type != NodeType.Workspace)
            {
                node = this.NodeList[node.parentNodeId];
                Breadcrumb.Add(node);
            }
            
            // Despite its name, first is true once an item has been placed, so an arrow goes
            // before every crumb except the first.
            bool first = false;
            for (int i = Breadcrumb.Count - 1; i >= 0; i--)
            {
                if (first)
                {
                    CreateArrowSpacer(this.BreadcrumbArrowPrefab, this.BreadcrumbContent);
                }

                // Every crumb except index 0, the current node, is passed as dim. Example:
                // workspace, project and folder crumbs show workspace and project dimmed and the
                // folder at full strength, with two arrows between them.
                bool nodeOn = i == 0 ? false : true;

                this.CreateNodeButton(BreadcrumbNodePrefab, BreadcrumbContent, Breadcrumb[i], false, true, nodeOn);
                first = true;
            }

            // Disabling the group and enabling the component lets LateUpdate turn the group back
            // on after the new crumbs exist.
            BreadcrumbLayoutGroup.enabled = false;
            this.enabled = true;
            // All the work above runs as soon as StartCoroutine is called; this single yield only
            // keeps the coroutine alive until the end of the frame.
            yield return new WaitForEndOfFrame();
        }

        public void DeleteBreadcrumbs()
        {
            if(this.BreadcrumbContent.childCount > 0)
            {
                for (int i=BreadcrumbContent.childCount-1; i>=0; i--)
                {
                    Destroy(BreadcrumbContent.GetChild(i).gameObject);
                }
            }
        }

        public void CreateArrowSpacer(GameObject prefab, Transform content)
        {
            UnityEngine.Object.Instantiate(prefab, content);
        }

        /// <summary>
        /// Configures whichever component the prefab carries: a BreadcrumbNode gets the node, the
        /// button flag and optional dimming, otherwise a TreeNode gets the node; a prefab with
        /// neither is left as instantiated.
        /// </summary>
        public void CreateNodeButton(GameObject prefab, Transform content, NodeModel node, bool forceNode = false, bool buttonOn=true, bool dim=false)
        {
            GameObject _Instance = UnityEngine.Object.Instantiate(prefab, content);
            var BreadcrumbNode = _Instance.GetComponent<global::MoveNode.BreadcrumbNode>();
            if(BreadcrumbNode != null)
            {
                BreadcrumbNode.Init(node, buttonOn);
                if (dim)
                {
                    BreadcrumbNode.DimName();
                }
                return;
            }

            var treeNode = _Instance.GetComponent<TreeNode>();
            if(treeNode != null)
            {
                treeNode.Init(node);
                return;
            }
        }

        public void DeleteContentNodes(Transform content)
        {
            for (int i=content.childCount-1; i>=0; i--)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }

        #region Event Functions
        /// <summary>
        /// Handles a tree row click: makes the clicked node the candidate parent, rebuilds the
        /// breadcrumb, loads its children and re-checks the move. Workspace nodes have their
        /// children fetched through the workspace endpoint, all others through the node-children
        /// endpoint, and the back arrow is hidden while a workspace is selected.
        /// </summary>
        public void MoveNodeTreeNodeClick(string filter, object[] p)
        {
            CurrentNode = aja.ParseParam<NodeModel>(p, 0);
            this.BreadcrumbLayoutGroup.enabled = false;
            this.enabled = true;

            this.SelectedNode.text = CurrentNode.name;
            this.SelectedNodeArrow.SetActive(!(CurrentNode.Type == NodeType.Workspace));
            StartCoroutine(BuildBreadcrumb(CurrentNode));

            if(CurrentNode.Type == NodeType.Workspace)
            {
                GetNavNodeChildren(CurrentNode);
            }
            else
            {
                GetNodeChildren(CurrentNode);
            }
            // Runs right away against the new CurrentNode without waiting for the children
            // request; the workspace result handler runs it again after its reply.
            ValidateMove();
        }

        /// <summary>
        /// Same steps as MoveNodeTreeNodeClick, for the "MoveNodeCurrentNodeClick" message.
        /// </summary>
        public void MoveNodeCurrentNodeClick(string filter, object[] p)
        {
            this.CurrentNode = aja.ParseParam<NodeModel>(p, 0);
            this.BreadcrumbLayoutGroup.enabled = false;
            this.enabled = true;

            this.SelectedNode.text = CurrentNode.name;
            this.SelectedNodeArrow.SetActive(!(CurrentNode.Type == NodeType.Workspace));
            StartCoroutine(BuildBreadcrumb(this.CurrentNode));

            if(CurrentNode.Type == NodeType.Workspace)
            {
                GetNavNodeChildren(CurrentNode);
            }
            else
            {
                GetNodeChildren(CurrentNode);
            }
            ValidateMove();

        }

        /// <summary>
        /// Shows the progress bar and queues a background GET for the node's children; urlParams
        /// maps the endpoint's placeholders to the node's id and type id, and the reply arrives as
        /// the "MoveNodeGetChildrenResult" message.
        /// </summary>
        private void GetNodeChildren(NodeModel node)
        {
            aja.SendMessage("ShowPopup", "", "", new object[] { "ProgressBar" });

            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPINodeСhildren");
            
            Dictionary<string, string> urlParams = new Dictionary<string, string>
            {
                {"{CAPI_NodeID}", node.id },
                {"{CAPI_NodeTypeID}", node.typeId }
            };
            
            var post_url = CAPINA.BuildWebRequest(endpoint, Method.GET, UserData.User.id, urlParams, nsBuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(post_url, "MoveNodeGetChildrenResult");
        }

        private void MoveNodeGetChildrenResult(string eventFilter, object[] p)
        {
            SimpleWebResult webResult = aja.ParseParam<SimpleWebResult>(p, 0);
            GetChildrenResultProcess(webResult);
        }
        /// <summary>
        /// On success the reply is read as a BaseEntity and the tree is redrawn; on failure the
        /// previous rows stay. The progress bar is hidden in both cases.
        /// </summary>
        private async void GetChildrenResultProcess(SimpleWebResult result)
        {
            
            if (result.isSuccess)
            {
                var entities = JsonConvert.DeserializeObject<BaseEntity>(result.Message, JSONHelper.GetDefaultJSONSetting);
                CreateTreeNodes(entities);
            }
            aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
        }
        
        
        /// <summary>
        /// Same request pattern as GetNodeChildren, but only the node id is sent, as the workspace
        /// id, and the reply goes to "MoveNodeGetNavNodeChildrenResult".
        /// </summary>
        private void GetNavNodeChildren(NodeModel node)
        {
            aja.SendMessage("ShowPopup", "", "", new object[] { "ProgressBar" });

            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPINavRootNodesUser");
            
            Dictionary<string, string> urlParams = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", node.id }
            };
            
            var post_url = CAPINA.BuildWebRequest(endpoint, Method.GET, UserData.User.id, urlParams, nsBuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(post_url, "MoveNodeGetNavNodeChildrenResult");
        }

        
        private void MoveNodeGetNavNodeChildrenResult(string eventFilter, object[] p)
        {
            SimpleWebResult webResult = aja.ParseParam<SimpleWebResult>(p, 0);
            GetNavNodeChildrenResultProcess(webResult);
        }
        /// <summary>
        /// Unlike the plain children result, a successful reply here also re-runs ValidateMove
        /// after the tree is rebuilt.
        /// </summary>
        private async void GetNavNodeChildrenResultProcess(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                var entities = JsonConvert.DeserializeObject<BaseEntity>(result.Message, JSONHelper.GetDefaultJSONSetting);
                CreateTreeNodes(entities);
                ValidateMove();
            }
            aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
        }
        
        /// <summary>
        /// Replaces the tree rows with folders, then projects, then floors from the reply, skipping
        /// the node being moved so it cannot become its own parent. Each kept child gets its Type
        /// and a typeId looked up by type name, a row, and an entry in NodeList.
        /// </summary>
        private void CreateTreeNodes(BaseEntity entities)
        {
            if(this.TreeContent.childCount > 0)
            {
                DeleteContentNodes(this.TreeContent);
            }

            if(entities.folders != null)
            {
                foreach (NodeModel child in entities.folders)
                {
                    if(child.id != this.MoveNodeModel.id)
                    {
                        child.Type = NodeType.Folder;
                        // A folder with no parent id is given its workspace as parent, with the
                        // workspace type id, so BuildBreadcrumb can later climb from it to a
                        // Workspace node.
                        if(string.IsNullOrEmpty(child.parentNodeId))
                        {
                            child.parentNodeId = child.workspaceId;
                            child.parentNodeTypeId = RoleData.GetNodeTypeIdByName(NodeType.Workspace.ToString());
                        }
                        child.typeId = RoleData.GetNodeTypeIdByName(child.Type.ToString());
                        CreateNodeButton(this.TreeNodePrefab, this.TreeContent, child, false, true);
                        AddNode(child.id, child);
                    }
                }
            }
            
            if(entities.projects != null)
            {
                //Add Projects
                foreach (NodeModel child in entities.projects)
                {
                    if(child.id != this.MoveNodeModel.id)
                    {
                        child.Type = NodeType.Project;
                        if(string.IsNullOrEmpty(child.parentNodeId))
                        {
                            child.parentNodeId = child.workspaceId;
                            child.parentNodeTypeId = RoleData.GetNodeTypeIdByName(NodeType.Workspace.ToString());
                        }
                        child.typeId = RoleData.GetNodeTypeIdByName(child.Type.ToString());
                        CreateNodeButton(this.TreeNodePrefab, this.TreeContent, child, false, true);
                        AddNode(child.id, child);
                    }
                }
            }

            // Floors keep the parent ids from the reply; no workspace fallback is applied to them.
            if(entities.floors != null)
            {
                foreach (NodeModel child in entities.floors)
                {
                    if(child.id != this.MoveNodeModel.id)
                    {
                        child.Type = NodeType.Floor;
                        child.typeId = RoleData.GetNodeTypeIdByName(child.Type.ToString());
                        CreateNodeButton(this.TreeNodePrefab, this.TreeContent, child, false, true);
                        AddNode(child.id, child);
                    }
                }
            }
        }

        
        /// <summary>
        /// Steps one level up by sending the parent of CurrentNode, looked up through parentNodeId,
        /// which comes back in MoveNodeSelectedArrowClick. The arrow is hidden while a Workspace is
        /// selected.
        /// </summary>
        public void OnSelectedArrowClick()
        {
            aja.SendMessage("MoveNodeSelectedArrowClick", "", "", this.NodeList[CurrentNode.parentNodeId]);
        }
        /// <summary>
        /// Same steps as MoveNodeTreeNodeClick, for the parent node sent by OnSelectedArrowClick.
        /// </summary>
        public void MoveNodeSelectedArrowClick(string filter, object[] p)
        {
            this.CurrentNode = aja.ParseParam<NodeModel>(p, 0);
            this.BreadcrumbLayoutGroup.enabled = false;
            this.enabled = true;

            this.SelectedNode.text = CurrentNode.name;
            this.SelectedNodeArrow.SetActive(!(CurrentNode.Type == NodeType.Workspace));
            StartCoroutine(BuildBreadcrumb(this.CurrentNode));

            if(CurrentNode.Type == NodeType.Workspace)
            {
                GetNavNodeChildren(CurrentNode);
            }
            else
            {
                GetNodeChildren(CurrentNode);
            }
            ValidateMove();
        }

        /// <summary>
        /// Disables Move when the candidate is the node's current parent, since that would not move
        /// it, then applies type rules: folders and projects cannot go under a project, and floors
        /// can go only under a project. Other node types are limited only by the parent check.
        /// Example: moving a floor while a folder is selected leaves the button disabled; selecting
        /// a project enables it.
        /// </summary>
        public void ValidateMove()
        {
            MoveButton.interactable = (CurrentNode.id != MoveNodeModel.ParentUuId);
            
            if(MoveButton.interactable)
            {
                switch(MoveNodeModel.Type)
                {
                    case NodeType.Folder:
                        MoveButton.interactable = CurrentNode.Type != NodeType.Project;
                        break;
                    case NodeType.Project:
                        MoveButton.interactable = CurrentNode.Type != NodeType.Project;
                        break;
                    case NodeType.Floor:
                        MoveButton.interactable = CurrentNode.Type == NodeType.Project;
                        break;
                }
            }
        }

        public void OnMoveNodeClick()
        {
            MoveCurrentNode();
        }
        public void OnCloseClick()
        {
            aja.SendMessage("HidePopup", "", "", new object[] { "MoveNode" });
        }
        #endregion Event Functions

        #region Move Node POST
        /// <summary>
        /// The progress bar shown here stays up until CheckNodeExists or PostMoveNodeResult hides
        /// it.
        /// </summary>
        public void MoveCurrentNode()
        {
            aja.SendMessage("ShowPopup", "", "", new object[] { "ProgressBar" });

            //We want to check if user has access to this node
            aja.SendMessage("PostNodeExists", "", "", new object[] {CurrentNode.id, CurrentNode.typeId, "MoveNode", "CheckNodeExists"});
        }
        /// <summary>
        /// Reply to the existence check sent by MoveCurrentNode. Access granted leads to
        /// PostMoveNode; access denied reports the node as removed and closes this popup.
        /// </summary>
        public void CheckNodeExists(string filter, object[] p)
        {
            SimpleWebResult webResult = aja.ParseParam<SimpleWebResult>(p, 0);
            // If the check request fails the move is reported as not successful and the progress
            // bar shown in MoveCurrentNode is hidden.
            if(webResult.isSuccess)
            {
                //Check User Has Access
                PostNodeExistsResponse postNodeExistsResponse = JsonConvert.DeserializeObject<PostNodeExistsResponse>(webResult.Message);
                if(postNodeExistsResponse.userCanAccess)
                {
                    PostMoveNode();
                }
                else
                {
                    aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
                    NodeDoesNotExist();
                    return;
                }
            }
            else
            {
                MoveNotSuccess();
                aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
            }
        }
        /// <summary>
        /// Builds the move request body: a Workspace target sends only the moving node's id and
        /// type id, while any other target also sends CurrentNode as the new parent. No URL
        /// parameters are needed, and the reply arrives as "PostMoveNodeResult".
        /// </summary>
        private void PostMoveNode()
        {
            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIMoveNode");

            string callback = "PostMoveNodeResult";
            Dictionary<string, string> urlParams = new Dictionary<string, string>
            {
                
            };

            string jsonPostData = "";
            if(CurrentNode.Type == NodeType.Workspace)
            {
                MoveToWorkspaceNodeParams moveToWorkspaceNodeParams = new MoveToWorkspaceNodeParams
                {
                    nodeId = MoveNodeModel.id,
                    nodeTypeId = MoveNodeModel.typeId,
                };
                jsonPostData = JsonConvert.SerializeObject(moveToWorkspaceNodeParams, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);
            }
            else
            {
                MoveNodeParams moveNodeParams = new MoveNodeParams
                {
                    nodeId = MoveNodeModel.id,
                    nodeTypeId = MoveNodeModel.typeId,
                    parentNodeId = CurrentNode.id,
                    parentNodeTypeId = CurrentNode.typeId,
                };
                jsonPostData = JsonConvert.SerializeObject(moveNodeParams, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);
            }
            var post_url = CAPINA.BuildWebRequest(endpoint, Method.POST, UserData.User.id, urlParams, nsBuildData.GetClientInfo, 0, null, jsonPostData);

            APIService.BackgroundProcessAPIRequest(post_url, callback);
        }
        private void PostMoveNodeResult(string filter, object[] p)
        {
            SimpleWebResult webResult = aja.ParseParam<SimpleWebResult>(p, 0);
            
            if(webResult.isSuccess)
            {
                MoveSuccess();
            }
            else
            {
                MoveNotSuccess();
            }

            aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
        }

        private void NodeDoesNotExist()
        {
            string message = $"The {CurrentNode.Type} {CurrentNode.name} has been removed";
            aja.SendMessage("ShowPopup", "", "", new object[] {"CommonMessage", message});
            this.OnCloseClick();
            return;
        }

        /// <summary>
        /// Besides the message, closes the settings popup that belongs to the moved node's type,
        /// closes this popup, then resets the main view to the current workspace.
        /// </summary>
        private void MoveSuccess()
        {
            string message = "Move " + MoveNodeModel.name + " to " + CurrentNode.name + " was successful\n\nMoving back to Home";
            aja.SendMessage("ShowPopup", "", "", new object[] { "CommonMessage", message});

            switch(this.MoveNodeModel.Type)
            {
                case NodeType.Folder:
                    aja.SendMessage("HidePopup", "", "", new object[] { "FolderSettings" });
                    break;
                case NodeType.Project:
                    aja.SendMessage("HidePopup", "", "", new object[] { "EditProject" });
                    break;
                case NodeType.Floor:
                    aja.SendMessage("HidePopup", "", "", new object[] { "EditFloor" });
                    break;
            }
            this.OnCloseClick();
            this.ShowCurrentWorkspace();
        }
        private void MoveNotSuccess()
        {
            string message = "Move " + MoveNodeModel.name + " to " + CurrentNode.name + " was NOT successful";
            aja.SendMessage("ShowPopup", "", "", new object[] { "CommonMessage", message});
        }

        /// <summary>
        /// Clears the current folder, project and floor selections and the cached folder and
        /// project UI nodes, then asks the rest of the UI to rebuild the title, breadcrumbs and
        /// workspace project list, and hides the progress bar.
        /// </summary>
        private void ShowCurrentWorkspace()
        {
            UserData.CurrentFolderNode = null;
            UserData.CurrentProjectNode = null;
            UserData.CurrentFloorNode = null;

            this.ClearUINodes();

            aja.SendMessage("SetTitle", "", "", new object[] {UserData.CurrentWorkspaceNode, true});
            aja.SendMessage("RevertBreadcrumbs");
            aja.SendMessage("InitUI");

            aja.SendMessage("GetWorkspaceProjectsUser", "", "", new object[] {UserData.CurrentWorkspaceNode.id, "GetWorkspaceProjectsUserResultWorkspaceCard"});
            aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
        }
        #endregion Move Node POST

        /// <summary>
        /// Only the folder and project lists are emptied; floor entries and the dictionary keys
        /// remain. The key checks avoid a KeyNotFoundException when a list was never created.
        /// </summary>
        public void ClearUINodes()
        {
            if(UserData.UINodes.ContainsKey(NodeType.Folder))
            {
                UserData.UINodes[NodeType.Folder].Clear();
            }

            if(UserData.UINodes.ContainsKey(NodeType.Project))
            {
                UserData.UINodes[NodeType.Project].Clear();
            }
        }
    }
}
