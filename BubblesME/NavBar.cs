/*
 * Runs a breadcrumb navigation bar and a set of right-side ribbon panels, reacting to named events
 * that Awake registers. Breadcrumb buttons come from a reusable pool and are pushed onto
 * NavButtonStack as the user drills down. They are popped back into the pool when the user
 * navigates up, and NavButtonIDs mirrors the stack so a node never gets two buttons. On
 * "WorkspaceInit" it builds workspace entities from UserData.UINodes, groups them by type, creates
 * a button per node and selects the one matching CurrentNavUuId. Clicks and drill-downs then
 * update UserData's current workspace, folder, project or floor node and the State string, so
 * OnInit has to build the root before any navigation call.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DraraVel;
using DraraVel.Context;
using RestIntegration;

public class NavBar : MyMonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened NavBar; Instance returns it.
    /// </summary>
    private static NavBar instance;
    /// <summary>
    /// Holds "ProjectView", "FloorView" or "ME"; only SetState writes it, and FView and MyState
    /// read it.
    /// </summary>
    private string State = "ProjectView";

    [SerializeField]
    private NavButton NavButtonPrefab;
    [SerializeField]
    private GameObject NavDeviderPrefab;
    [SerializeField]
    private GameObject NavButtonAdd;

    /// <summary>
    /// Pool of breadcrumb buttons; the NavButtonPrefab object itself is entry 0, so it is the first
    /// button handed out.
    /// </summary>
    private List<NavButton> CachedNavButtons = new List<NavButton>();
    /// <summary>
    /// UuIds of nodes that currently have a breadcrumb button; CreateButton checks it and
    /// RemoveButton takes entries out again.
    /// </summary>
    private List<string> NavButtonIDs = new List<string>();
    private Button CompetitionButton;


    public GameObject NavView;
    [SerializeField]
    public Transform NavViewParent;
    [SerializeField]
    private GameObject NavGroupPrefab;
    [SerializeField]
    private GameObject BackgroundImage;
    [SerializeField]
    private GameObject RightArrowPrefab;
    public Scrollbar HScrollBar;    // Horizontal scrollbar to dynamically show more content on the x-axis.
    private ScrollRect HScrollRect; // Using scroll rect to determine whether the breadcrumb can scroll to another position, otherwise it gets a NaN exception.
    NodeModel CurrentContainerNode;
    private NavButton CurrentNavRoot;

    /// <summary>
    /// Breadcrumb path with the workspace root at the bottom and the deepest selection on top;
    /// navigating pops everything above the chosen button.
    /// </summary>
    Stack<NavButton> NavButtonStack = new Stack<NavButton>();

    [Header("RIGHT MENU BAR")]
    [SerializeField]
    private GameObject[] RightMenuBars;

    private WorkspacesOldEntity Workspaces;
    private Dictionary<eWorkspaceTypes, WorkspaceGroupModel> WorkspaceGroup;
    /// <summary>
    /// UuId of the node the breadcrumb should select; CreateNavButtons compares button names
    /// against it, since buttons are named by UuId.
    /// </summary>
    private string CurrentNavUuId;

    public static NavBar Instance
    {
        get { return instance; }
    }

    public bool FView
    {
        get { return State == "FloorView"; }
    }

    public string MyState
    {
        get { return State; }
    }


    public override void Awake()
    {
        // ManagedEventDelegate is a Deligate for C# so this means assign a function pointer.
       
        base.Awake();
        instance = this;
       
        // All ribbon panels start hidden; OnInit later shows the one stored in preferences.
        HideAllRightMenus();
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnInit), "WorkspaceInit", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnShow), "UI_CLOSE_AR", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnShowAfterAR_LidarToME), "WORKSPACE_SHOW_ME_BREADCRUM_AFTER_AR_LIDAR", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.LogOut), "LOGOUT", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnViewDrillDown), "WorkspaceViewChange", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnNavButtonClick), "NavButtonClick", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnExitME), "ExitME", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnHome), "AppManagerHome", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnHide), "WebServiceTest,LoadingSceneAsync,LoadScene_AR,FloorEditME", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnResetNav), "ResetWorkspace", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.OnNavToRoot), "OpeningCompetitionView", "", "");
        AddMessageListener(new DraraVel.Eventing.ODD_EventManager.ManagedEventDelegate(this.ActivateRibbonPanelByIndex), "ActivateRibbonPanelByIndex", "", "");

        // The pool starts with the prefab and is then filled to 10 entries, so 9 copies are
        // instantiated.
        if (NavButtonPrefab != null)
        {
            CachedNavButtons.Add(NavButtonPrefab);
            CreateButtonCache(10);
        }

        if(HScrollBar != null)
        {
            // The ScrollRect is read from the scrollbar's parent, so the scrollbar must sit
            // directly under it; if it is missing, scroll repositioning is skipped everywhere.
            HScrollRect = HScrollBar.transform.parent.GetComponent<ScrollRect>();
        }
    }
    //** Listener Functions **//
    private void OnNavToRoot(string eventFilter, params object[] eventParams)
    {
        bool DeactivateSelectedItem = ParseParam<bool>(eventParams, 0);
        // Collapses the stack to its bottom button and selects it.
        NavigateToRoot();
        // CurrentNavRoot is assigned when a Workspace button is added, so this expects OnInit to
        // have built the breadcrumb first.
        CurrentNavRoot.SetSelectedInactive();
    }

    //** Functions **//
   
    // Caching the buttons so, because instantiating new objects every frame can be expensive and use up lost of frame budget.
    // Every instantiation count is bascould on the maximum possible ammount of button that got used in the Breadcrumb Path( amount time > for)
    private void CreateButtonCache(int buttonCount = 10)
    {
        // Copies are parented next to the prefab, and ReturnNavButtonToCache moves used buttons
        // back under this same parent.
        ButtonCacheParent = NavButtonPrefab.transform.parent;

        if (NavButtonPrefab != null)
        {
            // Grows the pool until it has buttonCount entries in total, counting existing ones; a
            // count at or below the current size adds nothing.
            while(CachedNavButtons.Count < buttonCount)
            {
                CachedNavButtons.Add(Instantiate(NavButtonPrefab, ButtonCacheParent));
            }
        }
    }

    // Get next Cached button from the Cache Pointer and increases the pointer by 1
    // This cached button should behave like out child
    // In case we use up all buttons in the cache, we need to add some more.
    private NavButton GetNavButtonFromCache()
    {
        // ButtonCachePointer is the index of the next entry to hand out. Once it reaches the end,
        // the pool grows by one so the index stays valid. Example: with 10 entries, taking index 9
        // moves the pointer to 10, and CreateButtonCache(11) adds the entry at index 10.
        NavButton button = CachedNavButtons[ButtonCachePointer];

        if(button != null)
        {
            ++ButtonCachePointer;

            if(ButtonCachePointer >= CachedNavButtons.Count)
            {
                CreateButtonCache(ButtonCachePointer + 1);
            }
        }

        return button;
    }

    private int ButtonCachePointer = 0;
    private Transform ButtonCacheParent;
    private void ReturnNavButtonToCache(NavButton button)
    {
        button.transform.SetParent(ButtonCacheParent);
        // Moves the pointer back one slot, so the next GetNavButtonFromCache call hands out the
        // entry at that index.
        --ButtonCachePointer;
        // Buttons in use are named by node UuId; pooled ones get this placeholder name instead.
        button.name = "CachedButton";
    }
    //** Listener Functions **//
    public void OnInit(string eventName, params object[] eventParams)
    {
        // Fresh container that CreateWorkspaces fills with one entity per non-competition
        // workspace.
        Workspaces = new WorkspacesOldEntity()
        {
            UuId = UserData.User.id,
            Workspaces = new List<WorkspaceOldEntity>()
        };

        if (UserData.User == null)
        {
            Debug.LogError("Current User is null");
        }

        // Uses the user's stored workspace UuId and falls back to the current workspace node's
        // UuId when that is empty.
        CurrentNavUuId = UserData.User.CurrentWorkspaceUuId;

        if (string.IsNullOrEmpty(CurrentNavUuId))
        {
            if (UserData.CurrentWorkspaceNode != null)
            {
                CurrentNavUuId = UserData.CurrentWorkspaceNode.UuId;
            }
        }


        NavView.SetActive(true);
        BackgroundImage.SetActive(true);
       
        // The stored index is used directly into RightMenuBars, so it must be within that array's
        // bounds.
        int RibbonIndex = Bubbles.Prefs.GetIntPref("NORMETO_DefaultMenuIndex");

        ShowRightMenuByIndex(RibbonIndex, true);

        // CreateWorkspaces builds and groups the workspace buttons before the root button is
        // activated and scrolled into view.
        CreateWorkspaces();
        UpdateBreadcrumb(CurrentNavRoot);
        SendMessageImmediate("POSTLOGS", "", "", "Logs");
    }

    private void OnHome(string eventName, params object[] eventParams)
    {
        UpdateNav(UserData.CurrentWorkspaceNode);
    }

    private void OnHide(string eventName, params object[] eventParams)
    {
        Show(false);
    }

    private void OnShow(string eventName, params object[] eventParams)
    {
        Show(true);
    }

    private void OnResetNav(string eventName, params object[] eventParams)
    {
        // Expects a NodeModel at index 0 and a bool at index 1; with fewer than two parameters the
        // event is ignored.
        if (eventParams != null && eventParams.Length > 1)
        {
            ResetNavBar((NodeModel)eventParams[0], (bool)eventParams[1]);
        }
    }

    private void OnExitME(string eventName, params object[] eventParams)
    {
        gameObject.SetActive(true);
        // Leaving ME reactivates the bar and clears the floor selection.
        UserData.CurrentFloorNode = null;
    }

    private void OnNavButtonClick(string eventName, params object[] eventParams)
    {
        if (eventParams != null && eventParams.Length > 0)
        {
            NavButton button = (NavButton)eventParams[0];
            ProcessButtonClick(button);
        }
    }

    private void OnViewDrillDown(string eventName, params object[] eventParams)
    {
        // Drill-downs are ignored until a current nav UuId is known, which OnInit,
        // ProcessButtonClick or ResetNavBar set.
        if (eventParams != null && eventParams.Length > 0 && !string.IsNullOrEmpty(CurrentNavUuId))
        {
            NodeModel node = (NodeModel)eventParams[0];
            DrillDownView(node);
        }
    }

    public void OnShowAfterAR_LidarToME(string eventName, params object[] eventParams)
    {
        Show(true);
    }

    // Navigation is used to display the next NavButton in the Breadcrumb Path.
    public void ProcessButtonClick(NavButton button)
    {
        // Casting to object forces reference equality, so clicking the button of the node already
        // shown does nothing.
        if ((object)CurrentContainerNode != (object)button.Node)
        {
            // Navigate pops every breadcrumb above the clicked button before the user data is
            // pointed at its node.
            Navigate(button);
            CurrentContainerNode = button.Node;
            UserData.CurrentWorkspaceNode = button.Node;
            CurrentNavUuId = button.Node.UuId;
            UpdateNav(button.Node);
        }
    }

    public void DrillDownView(NodeModel node)
    {
        // Acts only when the node differs from the current workspace node, and returns early while
        // that current node is a competition.
        if (UserData.CurrentWorkspaceNode.UuId != node.UuId)
        {
            if (UserData.CurrentWorkspaceNode.IsCompetition)
            {
                return;
            }

            ShowNavAddButton(node.Type == NodeType.Workspace);

            SetState(node.Type);
            // Floor nodes change state and selection but get no breadcrumb button. CreateButton
            // returns null for a node that already has one, and in that case the breadcrumb is
            // left as it is.
            if (node.Type != NodeType.Floor)
            {
                NavButton button = CreateButton(node);
                if (button != null)
                {
                    UpdateBreadcrumb(button);
                }
            }

            ShowSelectedContainerItems(node);
            // For a Workspace node, ShowSelectedContainerItems has already set this same value.
            UserData.CurrentWorkspaceNode = node;
            CurrentContainerNode = node;
        }
    }

    public NavButton NavigateToRoot()
    {
        // Stack.Peek throws on an empty stack, so at least the root button must be present.
        NavButton root = NavButtonStack.Peek();

        // Example: a stack of [workspace, folder, project] pops the project and then the folder,
        // and Navigate(workspace) activates the root.
        while (NavButtonStack.Count > 1)
        {
            RemoveButton(NavButtonStack.Pop());
            root = NavButtonStack.Peek();
        }

        return Navigate(root);
    }

    public NavButton NavigateBack(int moveCount)
    {
        // Callers must keep moveCount below the stack count so the root stays and the final Peek
        // has an element to return.
        for (int i = 0; i < moveCount; i++)
        {
            RemoveButton(NavButtonStack.Pop());
        }

        return NavButtonStack.Peek();
    }

    public NavButton Navigate(NavButton currentNavigationSelection)
    {
        // Pops from the top, comparing by UuId, and returns each non-matching button to the pool
        // until the selected one is on top. Example: with [workspace, folder A, project B],
        // selecting folder A pops project B and activates folder A.
        NavButton currentNode = NavButtonStack.Peek();

        while (NavButtonStack.Count > 0)
        {
            if (currentNode.Node.UuId == currentNavigationSelection.Node.UuId)
            {
                break;
            }

            RemoveButton(NavButtonStack.Pop());
            currentNode = NavButtonStack.Peek();
        }

        ShowNavAddButton(currentNode.Node.Type == NodeType.Workspace);
        currentNode.ActivateButton(true);

        // A coroutine cannot be started on an inactive GameObject, hence the activeInHierarchy
        // check; position 1 scrolls to the right end so the newest crumb is visible.
        if(HScrollRect != null && gameObject.activeInHierarchy)
        {
            StartCoroutine(MoveScrollPosition(1));
        }
        
        return currentNode;
    }

    private void RemoveButton(NavButton button)
    {
        // Removing the UuId with the button keeps NavButtonIDs in step with the stack, so that
        // node can get a button again later.
        if (NavButtonIDs.Contains(button.Node.UuId))
        {
            NavButtonIDs.Remove(button.Node.UuId);
        }

        ReturnNavButtonToCache(button);
    }

    public void OnCreateWorkspace(string eventName, params object[] eventParams)
    {
        Debug.Log("[WorkspaceBar : CreateWorkspace] Create Workspace");

        // Parameter 1 is a comma-separated string, and field 5 is parsed as an eWorkspaceTypes
        // name or number; with fewer than six fields nothing happens, and an unknown name makes
        // Enum.Parse throw.
        var input = ParseParam<string>(eventParams, 1).Split(',');
       
        if (input.Length > 5)
        {
            // Changes the current workspace node in place rather than creating a new node.
            NodeModel WorkspaceNode = UserData.CurrentWorkspaceNode;
            WorkspaceNode.IsInitialized = true;
            WorkspaceNode.WorkspaceType = (eWorkspaceTypes)System.Enum.Parse(typeof(eWorkspaceTypes), input[5]);

            Debug.Log("[WorkspaceBar : CreateWorkspace] Create Workspace Node: " + WorkspaceNode.Title);

            // Each new workspace gets a random opaque colour, stored as hex and converted back to
            // RGB in CreateWorkspace.
            Color RandomColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), 1f);
            string ParsedHexColor = ColoredStringHelper.ParseRGBToHex(RandomColor.r, RandomColor.g, RandomColor.b);
            WorkspaceNode.BackgroundColor = ParsedHexColor;

            Debug.Log("[WorkspaceBar : CreateWorkspace] Create Workspace Color " + WorkspaceNode.BackgroundColor);

            CreateWorkspace(WorkspaceNode);
            SortWorkspaceEntitiesIntoGroups();
        }
    }

    void ShowNavAddButton(bool show = true)
    {
        if(NavButtonAdd != null)
        {
            NavButtonAdd.SetActive(false);
        }
    }

    public void OnClick_Dashboard()
    {
    }

    public void OnClick_MessageCenter()
    {
    }

    public void OnClick_Profile()
    {
        SendMessage("ShowPopup", "WorkspacesMenu");
    }

    public void OnScrollbarChange(Scrollbar scrollbar)
    {
    }

    public void ResetNavBar(NodeModel node, bool NavChange = false)
    {
        CurrentNavUuId = node.UuId;
        if (NavChange)
        {
            // NavChange rebuilds the groups and their buttons, which needs WorkspaceGroup to
            // already exist; otherwise the breadcrumb collapses to its root and the root node is
            // reselected.
            WorkspaceGroup.Clear();
            SortWorkspaceEntitiesIntoGroups();
        }
        else
        {
            NavButton root = NavigateToRoot();
            UpdateNav(root.Node);
        }
    }

    public void SortWorkspaceEntitiesIntoGroups()
    {
        // Rebuilt on every call; with no current workspace node, CreateWorkspaceGroup falls into
        // its single-group path.
        WorkspaceGroup = new Dictionary<eWorkspaceTypes, WorkspaceGroupModel>();

        if(UserData.CurrentWorkspaceNode == null)
        {
            CreateWorkspaceGroup();
            return;
        }

        // The first pass collects Bubble workspaces only, so that group is added to the dictionary
        // before any other.
        foreach (NodeModel workspace in UserData.UINodes[NodeType.Workspace].Values)
        {
            if (workspace.WorkspaceType == eWorkspaceTypes.Bubble)
            {
                if (WorkspaceGroup.ContainsKey(workspace.WorkspaceType))
                {
                    WorkspaceGroup[workspace.WorkspaceType].Nodes.Add(workspace);
                }
                else
                {
                    WorkspaceGroupModel newGroup = new WorkspaceGroupModel()
                    {
                        Type = workspace.WorkspaceType,
                        Nodes = new List<NodeModel>()
                    };
                    newGroup.Nodes.Add(workspace);

                    WorkspaceGroup.Add(workspace.WorkspaceType, newGroup);
                }
            }
        }
        // The second pass puts Pro workspaces under the Pro key. Any other type whose own key is
        // absent is added under the Personal key, while the group's Type keeps the node's type.
        // Example: a first Personal workspace creates the Personal group, and a second is found by
        // ContainsKey and appended.
        foreach (NodeModel workspace in UserData.UINodes[NodeType.Workspace].Values)
        {
            if (workspace.WorkspaceType == eWorkspaceTypes.Bubble)
            {
                continue;
            }
            if (WorkspaceGroup.ContainsKey(workspace.WorkspaceType))
            {
                WorkspaceGroup[workspace.WorkspaceType].Nodes.Add(workspace);
            }
            else
            {
                if (workspace.WorkspaceType == eWorkspaceTypes.Pro)
                {
                    WorkspaceGroupModel newGroup = new WorkspaceGroupModel()
                    {
                        Type = workspace.WorkspaceType,
                        Nodes = new List<NodeModel>()
                    };
                    newGroup.Nodes.Add(workspace);

                    WorkspaceGroup.Add(eWorkspaceTypes.Pro, newGroup);
                }
                else
                {
                    WorkspaceGroupModel newGroup = new WorkspaceGroupModel()
                    {
                        Type = workspace.WorkspaceType,
                        Nodes = new List<NodeModel>()
                    };
                    newGroup.Nodes.Add(workspace);

                    WorkspaceGroup.Add(eWorkspaceTypes.Personal, newGroup);
                }
            }
        }


        CreateWorkspaceGroup();
    }

    private void CreateNavButtons(WorkspaceGroupModel group, bool showAddButton)
    {
        NavButton lastButton = null;
        // Both branches create buttons for non-competition nodes in list order, and lastButton
        // ends up as the result of the last CreateButton call. That result is null if the node
        // already had a button.
        if (group.Type == eWorkspaceTypes.Personal)
        {
            for (int j = 0; j < group.Nodes.Count; j++)
            {
                NodeModel node = group.Nodes[j];
                if(node.IsCompetition == false)
                {
                    lastButton = CreateButton(node);
                }
            }
        }
        else
        {
            foreach (NodeModel node in group.Nodes)
            {
                if (node.IsCompetition == false)
                {
                    lastButton = CreateButton(node);

                }
            }
        }
        
        // The add button is reparented after this group's buttons, so it ends up after them in the
        // bar.
        if (showAddButton)
        {
            NavButtonAdd.transform.SetParent(NavViewParent);
            NavButtonAdd.SetActive(true);
        }

        if (lastButton != null)
        {
            // Buttons are named by node UuId, so this selects the last created workspace when it
            // is the one to show.
            if( lastButton.name == CurrentNavUuId)
            {
                UpdateBreadcrumb(lastButton);
                ProcessButtonClick(lastButton);
            }
        }
    }

    public NavButton CreateButton(NodeModel button)
    {
        NavButton nav = null;

        if (!NavButtonIDs.Contains(button.UuId))
        {
            // Only Workspace nodes become the breadcrumb root; Init receives the negated flag.
            bool buttonIsNavRoot = button.Type == NodeType.Workspace;
            nav = AddNavButtonToNavBar(button.UuId, buttonIsNavRoot);
            nav.Init(button, this, !buttonIsNavRoot);
        }

        return nav;
    }

    private NavButton AddNavButtonToNavBar( string buttonID, bool buttonIsNavRoot = false)
    {
        NavButton navButton = GetNavButtonFromCache();
       
        if(navButton != null)
        {
            if (buttonIsNavRoot)
            {
                // A root button becomes CurrentNavRoot, which OnInit and OnNavToRoot use.
                navButton.transform.SetAsFirstSibling();
                CurrentNavRoot = navButton;
            }

            navButton.transform.SetParent(NavViewParent);
            navButton.name = buttonID;
            // The push and the ID add go together, and RemoveButton undoes both, so the stack and
            // NavButtonIDs stay matched.
            NavButtonStack.Push(navButton);
            NavButtonIDs.Add(buttonID);
        }

        return navButton;
    }

    private void CreateWorkspaceGroup()
    {
        // With no groups, a single Personal group holds the current nav workspace if UserData
        // finds it, and that group shows the add button.
        if (WorkspaceGroup.Count <= 0)
        {
            WorkspaceGroupModel group = new WorkspaceGroupModel()
            {
                Type = eWorkspaceTypes.Personal,
                Nodes = new List<NodeModel>()
            };
            WorkspaceGroup.Add(group.Type, group);

            NodeModel workspace = UserData.GetNode(NodeType.Workspace, CurrentNavUuId);
            if(workspace != null)
            {
                group.Nodes.Add(workspace);
            }
           
            CreateNavButtons(group, true);
        }
        else
        {
            // Steps the enum's integer value from Bubble up to End, so groups are drawn in enum
            // order whatever the dictionary order. The counter reaches WorkspaceGroup.Count only
            // on the last group drawn, and only that group gets the add button. Example: with
            // Bubble and Pro groups, Bubble gets false and Pro gets true.
            int counter = 1;
            for (eWorkspaceTypes i = eWorkspaceTypes.Bubble; i < eWorkspaceTypes.End; ++i)
            {
                foreach (KeyValuePair<eWorkspaceTypes, WorkspaceGroupModel> type in WorkspaceGroup)
                {

                    if (type.Key == i)
                    {
                        CreateNavButtons(type.Value, counter == WorkspaceGroup.Count);
                        ++counter;
                    }

                }
            }
        }

        // Restores the container node after CreateNavButtons, whose ProcessButtonClick call can
        // change UserData.CurrentWorkspaceNode.
        if(CurrentContainerNode != null)
        {
            UserData.CurrentWorkspaceNode = CurrentContainerNode;
        }
    }

    private void SetState(NodeType type)
    {
        // Node types not listed leave State unchanged.
        switch (type)
        {
            case NodeType.Project:
                State = "FloorView";
                break;
            case NodeType.Folder:
            case NodeType.Workspace:
                State = "ProjectView";
                break;
            case NodeType.Floor:
                State = "ME";
                break;
        }
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void ShowME()
    {
        Show(false);
    }

    void UpdateBreadcrumb(NavButton selectedButton)
    {
        // When the bar is inactive nothing happens, because the scroll coroutine could not be
        // started.
        if (selectedButton != null && gameObject.activeInHierarchy)
        {
            selectedButton.ActivateButton(true);

            if(HScrollRect != null)
            {
                StartCoroutine(MoveScrollPosition(1));
            }
        }
    }

    IEnumerator MoveScrollPosition(float position)
    {
        // Waits until the end of the frame so the position is set after this frame's UI changes,
        // such as newly parented buttons.
        yield return new WaitForEndOfFrame();
        HScrollRect.horizontalNormalizedPosition = position;
    }

    public void ShowSelectedContainerItems(NodeModel node)
    {
        // Selecting a workspace clears the folder and project, selecting a folder clears the
        // project, and project or floor nodes set only their own field.
        if (node.Type == NodeType.Workspace)
        {
            UserData.CurrentWorkspaceNode = node;
            // Selecting a workspace through the breadcrumb clears its competition flag.
            UserData.CurrentWorkspaceNode.IsCompetition = false;
            UserData.CurrentFolderNode = null;
            UserData.CurrentProjectNode = null;
        }
        else
        {
            if (node.Type == NodeType.Folder)
            {

                UserData.CurrentFolderNode = node;
                UserData.CurrentProjectNode = null;
            }
            else if (node.Type == NodeType.Project)
            {
                UserData.CurrentProjectNode = node;
            }
            else if (node.Type == NodeType.Floor)
            {
                UserData.CurrentFloorNode = node;
            }
        }
    }

    public void LogOut(string messageName, params object[] p)
    {

        // Logout hides the bar and ribbons and returns every breadcrumb button to the pool,
        // emptying the stack.
        NavView.SetActive(false);
        BackgroundImage.SetActive(false);

        HideAllRightMenus();

        while (NavButtonStack.Count > 0)
        {
            RemoveButton(NavButtonStack.Pop());
        }
        // The add button is parked back under the pool parent with the unused buttons.
        NavButtonAdd.transform.parent = ButtonCacheParent;

        NavButtonStack.Clear();
        NavButtonIDs.Clear();

        // Re-enables the button that OpenCompetitionViewPanelButton disabled.
        if(CompetitionButton != null)
        {
            CompetitionButton.interactable = true;
        }
    }

    public void OpenCompetitionViewPanelButton(Button button)
    {
        // Remembered so that LogOut or ClosingCompetitions can make it interactable again.
        CompetitionButton = button;
        BasicContext.EventManager.BroadcastEventImmediate("ShowCompetition");
        button.interactable = false;
    }

    public void ClosingCompetitions()
    {
        if (CompetitionButton != null)
        {
            CompetitionButton.interactable = true;
        }
    }


    private void CreateWorkspaces()
    {

        Workspaces.Workspaces = new List<WorkspaceOldEntity>();

        bool initialised = false;
        // Missing collections are created empty so the lookups below have something to read.
        if(UserData.WorkspaceUuIds == null)
        {
            UserData.WorkspaceUuIds = new List<string>();
        }

        if(UserData.UINodes == null)
        {
            UserData.UINodes = new Dictionary<NodeType, Dictionary<string, NodeModel>>();
        }

        if (UserData.UINodes.ContainsKey(NodeType.Workspace) && UserData.UINodes[NodeType.Workspace].Count > 0)
        {
            // The first workspace becomes current if none is set. initialised is recomputed on
            // each pass, so the value after the loop comes from the last workspace; with no
            // workspaces it stays false.
            foreach (NodeModel workspace in UserData.UINodes[NodeType.Workspace].Values)
            {
                if (UserData.CurrentWorkspaceNode == null)
                {
                    UserData.CurrentWorkspaceNode = workspace;
                }
                initialised = !string.IsNullOrEmpty(UserData.User.given_name) && UserData.CurrentWorkspaceNode.IsInitialized;
                if (initialised)
                {
                    CreateWorkspace(workspace);
                }
            }
        }
        
        // Without an initialised workspace, the AccountSetup popup is requested and no buttons are
        // built.
        if(!initialised)
        {
            SendMessage("ShowPopup", "AccountSetup");
            return;
        }

        SortWorkspaceEntitiesIntoGroups();
    }

    public void CreateWorkspace(NodeModel workspace)
    {
        // Competition workspaces get no entity.
        if (workspace.IsCompetition)
            return;

        // The first entity added to the list gets enum value 1, and every later one gets 2.
        eWorkspaceTypes workspaceType = (eWorkspaceTypes)(Workspaces.Workspaces.Count <= 0 ? 1 : 2);
        WorkspaceOldEntity basic = new WorkspaceOldEntity()
        {
            Id = workspace.UuId,
            Type = workspaceType,
            FirstName = "",
            LastName = "",
            Name = workspace.Title,
            ImageId = workspace.ImageUUID,
            Folders = new Dictionary<string, FolderEntity>(),
        };

        // The hex background colour becomes RGB components in x, y and z.
        Vector3 ParsedColor = ColoredStringHelper.ParseHexToRGB(workspace.BackgroundColor);
        basic.BackgroundColorR = ParsedColor.x;
        basic.BackgroundColorG = ParsedColor.y;
        basic.BackgroundColorB = ParsedColor.z;

        Workspaces.Workspaces.Add(basic);

    }

    public void UpdateNav(NodeModel node)
    {
        // Folder and project are cleared before ShowSelectedContainerItems, which sets one of them
        // again when the node is a folder or project.
        UserData.CurrentProjectNode = null;
        UserData.CurrentFolderNode = null;

        // Listeners are told about the new node before this bar updates its own selection and
        // state.
        SendMessage("NavigatorUpdated", node);
        SendMessage("InitCompetitionCardView");

        ShowSelectedContainerItems(node);
        SetState(node.Type);
    }

    // RIBBON PANEL
    void HideAllRightMenus()
    {
        // Every entry in RightMenuBars must be assigned, or this loop fails on it.
        foreach (GameObject ribbon in RightMenuBars)
        {
            ribbon.SetActive(false);
        }
    }

    void ShowRightMenuByIndex(int index, bool show)
    {
        // The index is not range-checked here; callers pass values from preferences or event
        // parameters.
        RightMenuBars[index].SetActive(show);
    }

    private void ActivateRibbonPanelByIndex(string eventFilter, params object[] eventParams)
    {
        if (eventParams != null && eventParams.Length > 0)
        {
            HideAllRightMenus();

            // Parameter 0 must be a boxed int, or the cast throws after every panel has already
            // been hidden.
            int currentRibbonIndex = (int)eventParams[0];
            ShowRightMenuByIndex(currentRibbonIndex, true);
        }
    }
}
