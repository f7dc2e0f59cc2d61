/*
 * Keeps the navigation bar as a single instance and holds a stack of breadcrumb buttons, with a
 * workspace at the bottom and folders or a project above it. Init picks a current workspace if
 * none is set, clears the stack and pushes the workspace crumb. Drill-down messages push crumbs
 * through CreateNewButton, which first trims the stack for folders. Clicking a crumb clears deeper
 * UserData selections and requests that node's data. ButtonClickedProcess then pops the stack back
 * to the clicked crumb and reselects it. Other listeners show or hide the bar, handle deletions,
 * and reparent the settings dropdown.
 */
using Bubbles;
using Bubbles_ME;
using Newtonsoft.Json;
using DraraVel;
using DraraVel.Eventing;
using DraraVel.L10N;
using RestIntegration;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;



public class NavUI : MyMonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until the component has woken, and a second instance would
    /// replace the first.
    /// </summary>
    public static NavUI Instance { get { return instance; } }

    private static NavUI instance;

    [SerializeField]
    NavUIButton ButtonPrefab;
    [SerializeField]
    RectTransform ButtonParent;
    [SerializeField]
    ScrollRect ScrollRectComponent;

    [SerializeField] Transform DropdownContainer;

    [SerializeField] GameObject DropdownBackgroundOverlay;
    [SerializeField] GameObject DropdownBackgroundOverlay2;

    GameObject Dropdown;

    GameObject SelectedNavButton;

    [SerializeField] GameObject GlobalButtonNavOverlay;

    #region Product Colors
    [Header("Product Colors")]
    [SerializeField] Color ColorBubbles;
    [SerializeField] Color ColorCS3D;
    [SerializeField] Image NavBarColor;
    #endregion
    /// <summary>
    /// Requires both a non-empty given name and the user's initialized flag. Init shows the
    /// account-setup popup when either is missing.
    /// </summary>
    private bool IsInitialized { get { return !string.IsNullOrEmpty(UserData.User.given_name) && UserData.User.isInitialized; } }

    //My Stuff
    NavUIButton SelectedButton;

    public bool IsOnSharedWithMe = false;
    public bool FromSharedWithMe = false;

    /// <summary>
    /// Toggles every direct child, but always hides both overlays, so showing the bar never reopens
    /// a stale dropdown background or global-button overlay.
    /// </summary>
    void SetState(bool active)
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            this.transform.GetChild(i).gameObject.SetActive(active);
        }
        DropdownBackgroundOverlay.SetActive(false);
        GlobalButtonNavOverlay.SetActive(false);
    }

    #region Event Listeners

    /// <summary>
    /// The bar starts hidden until a show or init message arrives. The instance is assigned before
    /// any listener can fire.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        instance = this;

        AddMessageListener(Init, "WorkspaceInit,NavUIInit");
        AddMessageListener(OnViewDrillDown, "UpdateBreadcrumbs");

        AddMessageListener(ButtonClicked, "NavButtonClick");
        AddMessageListener(ButtonClickedProcess, "NavButtonClickProcess");

        AddMessageListener(HideNavBar, filter: "LOGOUT,WebServiceTest,LoadingSceneAsync,LoadScene_AR,FloorEditME");
        AddMessageListener(ShowNavBar, "UI_CLOSE_AR,WORKSPACE_SHOW_ME_BREADCRUM_AFTER_AR_LIDAR,ExitME");

        AddMessageListener(NodeDeleted, "ConfirmDeleteNode");

        AddMessageListener(MoveNavUIScrollRect, "MoveNavUIScrollRect");

        AddMessageListener(DropdownOpener, "NavSettingsArrowClicked");
        AddMessageListener(CallDropdownCloser, "DropdownButtonClicked");

        AddMessageListener(ActivateGlobalButtonNavOverlay, "ActivateGlobalButtonNavOverlay");

        AddMessageListener(SharedWithMeButtonClicked, "SharedWithMeButtonClicked");
        AddMessageListener(ChangeSharedWithMeBool, "CloseShareWithMeView");

        SetState(false);
        SetNavBarColor();
    }

    /// <summary>
    /// Picks the bubbles color only when the build's product key contains the fixed key below, and
    /// uses the other product color in every other case.
    /// </summary>
    void SetNavBarColor()
    {
        if (NavBarColor != null)
        {
            NavBarColor.color = BuildData.ProductKey.Contains("77655ae6-14c4-11ee-be56-0242ac120002") ? ColorBubbles : ColorCS3D;
        }
    }

    /// <summary>
    /// Clears the folder and project selection, and PopUntil(null) trims the trail down to its
    /// bottom crumb, unless a crumb's UuId is itself null.
    /// </summary>
    void SharedWithMeButtonClicked(string eventFilter, params object[] p)
    {
        IsOnSharedWithMe = true;
        FromSharedWithMe = true;
        UserData.CurrentFolderNode = null;
        UserData.CurrentProjectNode = null;
        PopUntil(null);
    }

    void ChangeSharedWithMeBool(string eventFilter, params object[] p)
    {
        IsOnSharedWithMe = false;
        // The first message parameter decides whether the shared-with-me origin is kept after the
        // view closes.
        FromSharedWithMe = p.ParseParam<bool>(0);
    }

    void ActivateGlobalButtonNavOverlay(string eventFilter, params object[] p)
    {
        GlobalButtonNavOverlay.SetActive(!GlobalButtonNavOverlay.activeSelf);
    }

    public void GlobalButtonNavOverlayButton()
    {
        SendMessage("CloseGlobalButtonFrame");
    }

    /// <summary>
    /// Expects the selected nav button object first and the dropdown object second. The dropdown is
    /// moved under DropdownContainer while open, and DropdownCloserButton moves it back, so closing
    /// before any opening would dereference null fields.
    /// </summary>
    void DropdownOpener(string eventFilter, params object[] p)
    {
        SelectedNavButton = (GameObject)p[0];
        Dropdown = (GameObject)p[1];

        DropdownBackgroundOverlay.SetActive(true);
        DropdownBackgroundOverlay2.SetActive(true);
        Dropdown.transform.parent = DropdownContainer;
        Dropdown.SetActive(true);
    }

    void CallDropdownCloser(string eventFilter, params object[] p)
    {
        DropdownCloserButton();
    }

    public void DropdownCloserButton()
    {
        DropdownBackgroundOverlay.SetActive(false);
        DropdownBackgroundOverlay2.SetActive(false);
        Dropdown.transform.parent = SelectedNavButton.transform;
        Dropdown.SetActive(false);
    }

    /// <summary>
    /// Keeps only the dropdown's x aligned with its nav button, leaving y and z untouched. It does
    /// nothing when no dropdown has been opened.
    /// </summary>
    public void DropDownMovementController()
    {
        if (Dropdown != null)
        {
            Dropdown.transform.position = new Vector3(SelectedNavButton.transform.position.x, Dropdown.transform.position.y, Dropdown.transform.position.z);
        }
    }

    /// <summary>
    /// For example, with a trail of W, F1, F2 and F2 deleted, F2's crumb is destroyed and F1
    /// becomes selected. Deleting F1 in that trail changes nothing, because F1 is not on top.
    /// </summary>
    private void NodeDeleted(string eventFilter, params object[] p)
    {
        NodeModel nd = p.ParseParam<NodeModel>(0);
        if (nd != null)
        {
            // Only a deleted node at the top of the stack is removed; deleting the last remaining
            // crumb leaves nothing to select.
            if (BreadCrumbs.Count > 0 && BreadCrumbs.Peek().Node.UuId == nd.UuId)
            {
                Destroy(BreadCrumbs.Pop().gameObject);
                if (BreadCrumbs.Count > 0)
                    SetSelectedNode(BreadCrumbs.Peek().Node);
                this.SendMessage("BreadCrumbCount", BreadCrumbs.Count);
            }
        }
    }

    /// <summary>
    /// Leaving the floor or AR view clears the current floor node. Tablets refresh the title, while
    /// other devices refresh the crumb count.
    /// </summary>
    private void ShowNavBar(string eventFilter, params object[] p)
    {

        UserData.CurrentFloorNode = null;

        SetState(true);
        if (Bubbles.Helpers.DeviceHelper.IsDeviceTablet())
        {
            this.SendMessage("SetTitle", UserData.CurrentWorkspaceNode);
        }
        else
        {
            this.SendMessage("BreadCrumbCount", BreadCrumbs.Count);
        }
    }

    private void HideNavBar(string eventFilter, params object[] p)
    {
        SetState(false);
    }
    #endregion

    public void OnClick_Settings()
    {
        this.SendMessage("ShowPopup", "WorkspacesMenu");
        this.SendMessage("GetUserWorkspaces", null, null, "GetUserWorkspacesResultUpdate");
    }

    /// <summary>
    /// Pops from the top until the crumb with nodeID is on top, but never pops the last crumb. For
    /// example, with W, F1, P and F1's UuId, P is destroyed and F1 is selected. The stack must hold
    /// at least one crumb, or Peek throws.
    /// </summary>
    private void PopUntil(string nodeID)
    {
        NavUIButton currentButton;
        while (BreadCrumbs.Count > 1)
        {
            currentButton = BreadCrumbs.Peek();
            if (currentButton?.Node.UuId == nodeID)
            {
                break;
            }
            else
            {
                BreadCrumbs.Pop();
                Destroy(currentButton.gameObject);
            }
        }
        BreadCrumbs.Peek().SetSelected(true);
        this.SendMessage("BreadCrumbCount", BreadCrumbs.Count);
    }

    /// <summary>
    /// Workspace clicks pop the trail right away and then request projects. Folder and project
    /// clicks only clear deeper selections, show the progress bar and request children or floors,
    /// so popping waits for a "NavButtonClickProcess" message. Any other type pops immediately.
    /// </summary>
    private void ButtonClicked(string eventFilter, params object[] p)
    {
        SelectedButton = (NavUIButton)p[0];
        if (SelectedButton.Node.Type == NodeType.Workspace)
        {
            UserData.CurrentFolderNode = null;
            UserData.CurrentProjectNode = null;
            UserData.CurrentFloorNode = null;
            IsOnSharedWithMe = false;
            this.ButtonClickedProcess("", null);

            // Show Loading Bar
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
            this.SendMessage("ShowPopup", null, null, "ProgressBar");

            this.SendMessage("GetWorkspaceProjectsUser", "", "", SelectedButton.Node.id, "GetWorkspaceProjectsUserResultUpdate");
        }
        else if (SelectedButton.Node.Type == NodeType.Folder)
        {
            UserData.CurrentProjectNode = null;
            UserData.CurrentFloorNode = null;

            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";

            this.SendMessage("ShowPopup", null, null, "ProgressBar");
            this.SendMessage("GetFolderChildren", SelectedButton.Node, "GetFolderChildrenResult");

        }
        else if (SelectedButton.Node.Type == NodeType.Project)
        {
            UserData.CurrentFloorNode = null;

            // Show Loading Bar now moved
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";

            this.SendMessage("ShowPopup", null, null, "ProgressBar");
            this.SendMessage("GetProjectFloors", null, null, SelectedButton.Node.id, "GetProjectFloorsResult");

        }
        else
        {
            this.ButtonClickedProcess("", null);
        }
    }

    /// <summary>
    /// The current folder is set to the clicked folder only when it differs by id, so re-clicking
    /// the same folder keeps the existing node instance. Non-folder clicks clear it.
    /// </summary>
    private void ButtonClickedProcess(string eventFilter, params object[] p)
    {
        NodeModel node = (NodeModel)p.ParseParam<NodeModel>(0);
        UserData.CurrentProjectNode = null;
        

        if (SelectedButton.Node.Type != NodeType.Folder)
        {
            UserData.CurrentFolderNode = null;
        }
        else if (UserData.CurrentFolderNode == null || SelectedButton.Node.id != UserData.CurrentFolderNode.id)
        {
            UserData.CurrentFolderNode = SelectedButton.Node;
        }

        if (UserData.CurrentFolderNode != null)
        {
            Debug.Log("<color=white>Current Folder Node " + UserData.CurrentFolderNode.Title + "</color>");
        }
        else
        {
            Debug.Log("<color=white>Current Folder Node null</color>");
        }

        if (SelectedButton != null)
        {
            PopUntil(SelectedButton.Node.UuId);
            SetSelectedNode(SelectedButton.Node);
            this.SendMessage("NavigatorUpdated", SelectedButton.Node);

        }
    }
    

    void MoveNavUIScrollRect(string eventName, params object[] eventParams)
    {
        // A value of 1 scrolls to the right end of the content.
        ScrollRectComponent.horizontalNormalizedPosition = 1;
    }

    /// <summary>
    /// Every crumb is visited, and each whose UuId matches is selected while the rest are
    /// deselected. Duplicate UuIds would both show as selected.
    /// </summary>
    void SetSelectedNode(NodeModel node)
    {
        foreach (NavUIButton button in BreadCrumbs)
        {
            button.SetSelected(button.Node.UuId == node.UuId);  //State is on active when the button matches with the breadcrumb in the list
        }
    }

    /// <summary>
    /// A crumb is pushed only for a node already cached in UserData and not already on top, so a
    /// repeated drill-down message adds nothing. The stack must already hold a crumb, or Peek
    /// throws.
    /// </summary>
    void OnViewDrillDown(string eventName, params object[] eventParams)
    {
        if (eventParams != null && eventParams.Length > 0)
        {
            NodeModel node = (NodeModel)eventParams[0];
            NodeModel cachedNode = UserData.GetNode(node.Type, node.id);
            if (cachedNode != null && BreadCrumbs.Peek().Node.UuId != node.UuId)
            {
                CreateNewButton(node);
            }
        }
    }

    #region NavUIButton

    /// <summary>
    /// Created lazily by Init or CreateNewButton. The top is the deepest, current level, and the
    /// bottom is the workspace.
    /// </summary>
    Stack<NavUIButton> BreadCrumbs;

    public void DestroyAll()
    {
        // A destroyed button reads as null here; it is popped but not destroyed again.
        while (BreadCrumbs.Count > 0)
        {
            NavUIButton node = BreadCrumbs.Pop();
            if (node != null)
            {
                Destroy(node.gameObject);
            }
        }
    }

    /// <summary>
    /// Pops and destroys non-workspace crumbs until the one with the given id has itself been
    /// popped, or a workspace crumb reaches the top. For example, W, F1, F2 with F1's id leaves
    /// only W, and CreateNewButton then pushes a fresh F1. An empty stack makes Peek throw.
    /// </summary>
    public void DestroyToId(string id)
    {
        bool hitIndex = false;
        do
        {
            NavUIButton node = BreadCrumbs.Peek();
            if (node.Node.Type != NodeType.Workspace)
            {
                BreadCrumbs.Pop();
                Destroy(node.gameObject);
                hitIndex = node.Node.UuId == id;
            }
            else
            {
                hitIndex = true;
            }
        }
        while (!hitIndex);
    }

    public bool NavUIButtonExists(string id)
    {
        bool bFoundButton = false;
        foreach (NavUIButton button in BreadCrumbs)
        {
            if(button.Node.UuId == id)
            {
                bFoundButton = true;
                break;
            }
        }
        return bFoundButton;
    }

    /// <summary>
    /// A workspace node resets the stack before its crumb is pushed. A folder inside a folder trims
    /// back only when its id is already present. Any other folder pops back to the workspace unless
    /// its id is found earlier. Projects are pushed without trimming.
    /// </summary>
    public void CreateNewButton(NodeModel node)
    {
        if (BreadCrumbs == null)
        {
            BreadCrumbs = new Stack<NavUIButton>();
        }

        // A null node only clears the stack.
        if (node == null || node.Type == NodeType.Workspace)
        {
            DestroyAll();
            if (node == null)
            {
                this.SendMessage("BreadCrumbCount", BreadCrumbs.Count);
                return;
            }
        }

        if (node.Type == NodeType.Folder)
        {
            if (node.ParentType == NodeType.Folder)
            {
                //check if id exists in stack
                if (NavUIButtonExists(node.UuId))
                {
                    //pop to the matching id
                    DestroyToId(node.UuId);
                }


            }
            else
            {
                DestroyToId(node.UuId);
            }
        }

        // The new button is instantiated under ButtonParent and pushed before Init, so
        // SetSelectedNode sees it and marks it as the only selected crumb.
        BreadCrumbs.Push(Instantiate(ButtonPrefab, ButtonParent));

        BreadCrumbs.Peek().Init(node);
        SetSelectedNode(node);

        // Marks the layout for the next layout pass rather than rebuilding immediately.
        LayoutRebuilder.MarkLayoutForRebuild(ButtonParent);

        this.SendMessage("BreadCrumbCount", BreadCrumbs.Count);


    }

    #endregion

    /// <summary>
    /// When no workspace is current, whichever workspace the dictionary enumerates first becomes
    /// current. The stack is then emptied, the title is sent, and a single workspace crumb is
    /// pushed.
    /// </summary>
    private void Init(string eventName, params object[] eventParams)
    {
        if (UserData.WorkspaceUuIds == null)
        {
            UserData.WorkspaceUuIds = new List<string>();
        }

        if (UserData.UINodes == null)
        {
            UserData.UINodes = new Dictionary<NodeType, Dictionary<string, NodeModel>>();
        }

        if (UserData.CurrentWorkspaceNode == null && UserData.UINodes.ContainsKey(NodeType.Workspace))
        {
            if (UserData.UINodes[NodeType.Workspace].Count > 0)
            {
                foreach (NodeModel node in UserData.UINodes[NodeType.Workspace].Values)
                {
                    UserData.CurrentWorkspaceNode = node;
                    break;
                }
            }
        }

        if (BreadCrumbs == null)
        {
            BreadCrumbs = new Stack<NavUIButton>();
        }

        // Like DestroyAll, this pops first, so destroyed entries never stall the loop.
        while (BreadCrumbs.Count > 0)
            Destroy(BreadCrumbs.Pop().gameObject);

        this.SendMessage("SetTitle", UserData.CurrentWorkspaceNode);
        this.CreateNewButton(UserData.CurrentWorkspaceNode);

        // Setup is flagged on the workspace node, which is a different flag from the user's
        // isInitialized, so the popup can appear again while the user check still fails.
        if (!IsInitialized)
        {
            this.SendMessage("ShowPopup", "AccountSetup");
            UserData.CurrentWorkspaceNode.IsInitialized = true;
        }

        SetState(true);
    }
}
