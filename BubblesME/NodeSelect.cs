/*
 * Drives a popup that walks a workspace, folder/project, floor and ME-node hierarchy through five
 * dropdown slots and lets the user pick one node. Each level is loaded by a background API request
 * whose result comes back as a messenger message; the result handler fills that level's dropdown,
 * selects its first entry and, for workspace, project and floor levels, requests the next level,
 * so one choice cascades downward. Ids keeps one id list per slot, parallel to that slot's
 * options, and Nodes caches every received NodeModel by type and id for OnNodeSelected to send.
 * The spinner stays visible while a further request is pending.
 */
using FendaTo.Framework;
using FendaTo.Services;
using Bubbles;
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NodeSelect : MyMonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown[] Dropdowns;
    [SerializeField]
    private TMP_Text[] SelectedNodeIds;
    [SerializeField]
    private TMP_Dropdown SelectedNodeDropdown;
    [SerializeField]
    private TMP_Text SelectedNodeId;
    [SerializeField]
    private Toggle ProWorkspacesOnly;
    [SerializeField]
    private GameObject Spinner;

    /// <summary>
    /// Cache of every node received, keyed by type and then id; entries are added but never
    /// removed, so repeated loads accumulate.
    /// </summary>
    Dictionary<NodeType, Dictionary<string, NodeModel>> Nodes;
    /// <summary>
    /// One id list per dropdown slot, parallel to that dropdown's options, so
    /// Ids[slot][dropdown.value] is the selected id. An empty level holds a single "0" so the slot
    /// still exists.
    /// </summary>
    List<List<string>> Ids = new List<List<string>>();
    /// <summary>
    /// Preference key for the pro-only toggle; OnToggleChange stores it as the text of a bool.
    /// </summary>
    const string PrefKey = "Boom_NodeSelectProWorkspacesOnly";

    private void Start()
    {
        // The spinner shows until the workspace request's result has been handled.
        SetSpinnerVisibility(true);
        // Listeners are registered before the first request is sent, so its result message has a
        // receiver.
        Messenger.AddMessageListener(NodeSelect_GetWorkspacesResult, "NodeSelect_GetWorkspacesResult");
        Messenger.AddMessageListener(NodeSelect_GetFoldersAndProjectsResult, "NodeSelect_GetFoldersAndProjectsResult");
        Messenger.AddMessageListener(NodeSelect_GetFloorsResult, "NodeSelect_GetFloorsResult");
        Messenger.AddMessageListener(NodeSelect_GetMENodesResult, "NodeSelect_GetMENodesResult");

        NodeSelect_GetWorkspaces(UserData.User.id, "NodeSelect_GetWorkspacesResult");

        var nodes = new List<string>();
        // Fills the summary dropdown with the names of the first five SelectNode values, so its
        // index matches the slot index used by Dropdowns, Ids and SelectedNodeIds.
        for (var i = SelectNode.Workspace; (int)i < 5; i++)
        {
            nodes.Add(i.ToString());
        }

        SelectedNodeDropdown.ClearOptions();
        SelectedNodeDropdown.AddOptions(nodes);
        SelectedNodeDropdown.value = 0;

        var prefValue = Prefs.GetStringPref(PrefKey);
        // The default preference value turns the toggle on; any other stored text goes through
        // bool.Parse, which throws on anything but true or false in any letter case.
        ProWorkspacesOnly.isOn = prefValue == Prefs.Default || bool.Parse(prefValue);

        Nodes = new Dictionary<NodeType, Dictionary<string, NodeModel>>();
    }

    /// <summary>
    /// Clear the state of all the dropdowns, and set Selected.
    /// </summary>
    private void ClearDropdowns(int startIndex)
    {
        // Cleared slots are disabled, show a single "Empty" option and show "None" as their id.
        var noneList = new List<string>() { "Empty" };

        // Clears from startIndex through slot 4, so Dropdowns and SelectedNodeIds need at least
        // five entries; slots before startIndex keep their selection.
        for (int i = startIndex; i < 5; i++)
        {
            var dropdown = Dropdowns[i];
            dropdown.interactable = false;
            dropdown.ClearOptions();
            dropdown.AddOptions(noneList);
            SelectedNodeIds[i].text = "None";
        }
    }

    /// <summary>
    /// Since we can utilize our EndPoints, we're going to have to wait to see what we get back before they're needed
    /// Once we do and we build a list, we fill the dropdown and enable it
    /// </summary>
    private void ActivateWorkspaceDropdown(List<NodeModel> nodes)
    {
        ClearDropdowns(0);
        (var names, var ids) = GetWorkspaceNamesAndIds(nodes, ProWorkspacesOnly.isOn);
        if (names.Count > 0)
        {
            AddToIdList(SelectNode.Workspace, ids);
            Dropdowns[0].interactable = true;
            Dropdowns[0].ClearOptions();
            Dropdowns[0].AddOptions(names);
            // The first workspace becomes the selection and its folders and projects are requested
            // right away, starting the cascade.
            SelectedNodeIds[0].text = ids[0];
            SetSelectedNode(SelectNode.Workspace, names[0], ids[0]);
            NodeSelect_GetFoldersAndProjects(Ids[0][Dropdowns[0].value], "NodeSelect_GetFoldersAndProjectsResult");
        }
        else
        {
            // No workspace passed the filter, so nothing further is requested and the spinner is
            // hidden.
            SetSpinnerVisibility(false);
        }
    }

    /// <summary>
    /// Folder, Project, and Floors are all stored in lists within the Model. We iterate through these and populate our lists
    /// with the name and id of each entry. We then create a list for the dropdown that contains these names and activate it.
    /// </summary>
    private void ActivateDropdowns(SelectNode type, List<NodeModel> nodes)
    {
        (List<string> names, List<string> ids) = GetNamesAndIds(nodes);

        // Single-entry id list stored for an empty level, so the slot in Ids still exists and
        // later slots keep their positions.
        List<string> empty = new List<string> { "0" };

        if (names.Count > 0)
        {
            AddToIdList(type, ids);
            Dropdowns[(int)type].interactable = true;
            Dropdowns[(int)type].ClearOptions();
            Dropdowns[(int)type].AddOptions(names);
            SelectedNodeIds[(int)type].text = ids[0];
            SetSelectedNode(type, names[0], ids[0]);

            // Only project and floor levels fetch a next level; folders stop here. The project
            // request reads the id just written to slot 2, and the floor request pairs the
            // workspace id in slot 0 with the floor id in slot 3.
            switch (type)
            {
                case SelectNode.Folder:
                    break;
                case SelectNode.Project:
                    NodeSelect_GetFloors(SelectedNodeIds[2].text, "NodeSelect_GetFloorsResult");
                    break;
                case SelectNode.Floor:
                    NodeSelect_GetMENodes(SelectedNodeIds[0].text, SelectedNodeIds[3].text, "NodeSelect_GetMENodesResult");
                    break;
            }
        }
        else
        {
            // An empty level leaves its dropdown as ClearDropdowns left it and starts no further
            // request.
            AddToIdList(type, empty);
        }
    }

    private (List<string>, List<string>) GetWorkspaceNamesAndIds(List<NodeModel> nodes, bool proOnly)
    {
        var names = new List<string>();
        var ids = new List<string>();

        // Names and ids are added together, so both lists share indices with the dropdown options
        // built from the names.
        foreach (var node in nodes)
        {
            if (proOnly)
            {
                if (node.type == "Pro")
                {
                    names.Add(node.name);
                    ids.Add(node.id);
                }
            }
            else
            {
                names.Add(node.name);
                ids.Add(node.id);
            }
        }

        return (names, ids);
    }

    private (List<string>, List<string>) GetNamesAndIds(List<NodeModel> nodes)
    {
        var names = new List<string>();
        var ids = new List<string>();

        foreach (var node in nodes)
        {
            names.Add(node.name);
            ids.Add(node.id);
        }

        return (names, ids);
    }

    /// <summary>
    /// Our lists need to be synced up between the Ids and what is stored in our UI selection sections.
    /// This ensures that what we see in the UI is now what is stored in the Ids list.
    /// </summary>
    private void AddToIdList(SelectNode type, List<string> ids)
    {
        // An existing slot is emptied and replaced; otherwise the list is appended, which lands at
        // the right index only when every lower slot already exists. Example: with Ids holding
        // slots 0 and 1, a list for slot 2 is appended at index 2.
        if (Ids.Count > (int)type)
        {
            Ids[(int)type].Clear();
            Ids[(int)type] = ids;
        }
        else
        {
            Ids.Add(ids);
        }
    }

    private void AddToNodeList(NodeType type, List<NodeModel> nodes)
    {
        // A null list is ignored, so a response without this level adds nothing.
        if (nodes != null)
        {
            if (!Nodes.ContainsKey(type))
            {
                Nodes.Add(type, new Dictionary<string, NodeModel>());
            }

            foreach (var node in nodes)
            {
                // The first node seen for an id is kept; later duplicates, including those from
                // reloads, are skipped and do not update it.
                if (!Nodes[type].ContainsKey(node.id))
                {
                    Nodes[type].Add(node.id, node);
                }
            }
        }
    }

    private void SetSpinnerVisibility(bool visible)
    {
        Spinner.SetActive(visible);
    }

    public NodeModel GetNodeByTypeAndId(NodeType type, string id)
    {
        return null;
    }

    public void SetSelectedNode(SelectNode type, string name, string id)
    {
        // Moves the summary dropdown to this level and shows "name (type)" above the id.
        SelectedNodeDropdown.value = (int)type;
        SelectedNodeId.text = $"{name} ({type})\n{id}";
    }

    public void OnDropdownChange(int index)
    {
        var name = "";
        var id = "";

        // Reads the id at the new selection from the slot's parallel id list.
        id = Ids[index][Dropdowns[index].value];
        
        SelectedNodeIds[index].text = id;

        // If the summary already shows this level, its text is refreshed here; otherwise only the
        // summary index is moved.
        if (SelectedNodeDropdown.value == index)
        {
            name = Dropdowns[index].options[Dropdowns[index].value].text;
            SetSelectedNode((SelectNode)index, name, id);
        }
        else
        {
            SelectedNodeDropdown.value = index;
        }

        // Slots 1 and 4 start no request below, so the spinner is only shown for levels that
        // reload a lower one.
        if (index != 1 && index != 4)
        {
            SetSpinnerVisibility(true);
        }

        switch (index)
        {
            case 0:
                // Changing the workspace clears every lower slot before fetching its folders and
                // projects; the project and floor cases likewise clear only the slots below them.
                ClearDropdowns(1);
                NodeSelect_GetFoldersAndProjects(Ids[0][Dropdowns[0].value], "NodeSelect_GetFoldersAndProjectsResult");
                break;
            case 1:
                break;
            case 2:
                ClearDropdowns(3);
                NodeSelect_GetFloors(Ids[2][Dropdowns[2].value], "NodeSelect_GetFloorsResult");
                break;
            case 3:
                ClearDropdowns(4);
                // ME nodes are requested with the workspace id from slot 0 and the chosen floor id
                // from slot 3.
                NodeSelect_GetMENodes(Ids[0][Dropdowns[0].value], Ids[3][Dropdowns[3].value], "NodeSelect_GetMENodesResult");
                break;
            case 4:
                break;
        }
    }

    public void OnSelectedNodeChange()
    {
        // A disabled level has no real selection, so the summary falls back to slot 0.
        if (Dropdowns[SelectedNodeDropdown.value].interactable)
        {
            var index = Dropdowns[SelectedNodeDropdown.value].value;
            var name = Dropdowns[SelectedNodeDropdown.value].options[Dropdowns[SelectedNodeDropdown.value].value].text;
            var id = Ids[SelectedNodeDropdown.value][Dropdowns[SelectedNodeDropdown.value].value];
            SetSelectedNode((SelectNode)SelectedNodeDropdown.value, name, id);
        }
        else
        {
            SelectedNodeDropdown.value = 0;
        }
    }

    public void OnToggleChange(Toggle toggle)
    {
        // While the spinner is visible a load is still in progress, so the toggle change is
        // neither saved nor applied.
        if (!Spinner.activeInHierarchy)
        {
            Prefs.SetStringPref(PrefKey, toggle.isOn.ToString());

            ClearDropdowns(0);
            // The whole cascade restarts from the workspace request using the new filter.
            NodeSelect_GetWorkspaces(UserData.User.id, "NodeSelect_GetWorkspacesResult");
        }
    }

    public void OnNodeSelected()
    {
        SelectNode selectType = (SelectNode)SelectedNodeDropdown.value;
        string name = Dropdowns[SelectedNodeDropdown.value].options[Dropdowns[SelectedNodeDropdown.value].value].text;
        // The id comes from the slot's label, which reads "None" for a cleared slot.
        string id = SelectedNodeIds[SelectedNodeDropdown.value].text;
        // SelectNode is mapped to NodeType by member name, so both enums need a member of the same
        // name; Enum.Parse throws otherwise.
        NodeType type = (NodeType)Enum.Parse(typeof(NodeType), selectType.ToString());
        // Throws if no node of that type and id was cached, for example when the label reads
        // "None".
        NodeModel node = Nodes[type][id];

        Messenger.SendMessage("NodeSelect_Node", "", "", type, node);

        PopupHide();
    }

    public void PopupHide()
    {
        Messenger.SendMessage("HidePopup", "", "", "NodeSelect");
    }

    private void NodeSelect_GetWorkspaces(string userId, string returnMessage)
    {
        // The response arrives later as the returnMessage message, which Start routed to
        // NodeSelect_GetWorkspacesResult.
        APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetUsersWorkspaces"), Method.GET, userId, null, BuildData.GetClientInfo), returnMessage);
    }

    private void NodeSelect_GetWorkspacesResult(string eventFilter, object[] p)
    {
        SimpleWebResult result = Messenger.ParseParam<SimpleWebResult>(p, 0);

        // A failed request only hides the spinner; the dropdowns keep their current state.
        if (result.isSuccess)
        {
            NodeSelect_GetWorkspacesResultProcess(result);
        }
        else
        {
            SetSpinnerVisibility(false);
        }
    }

    public async void NodeSelect_GetWorkspacesResultProcess(SimpleWebResult result)
    {
        BaseModel model = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);

        // The spinner stays on only if workspaces arrived; ActivateWorkspaceDropdown hides it
        // again when the pro-only filter leaves none.
        SetSpinnerVisibility(model.workspaces != null && model.workspaces.Count > 0);

        // A missing list is passed as empty, so the dropdown code never receives null.
        ActivateWorkspaceDropdown(model.workspaces ?? new List<NodeModel>());

        AddToNodeList(NodeType.Workspace, model.workspaces);
    }

    private void NodeSelect_GetFoldersAndProjects(string workspaceId, string returnMessage)
    {
        var endPoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetRootNodes");
        // The workspace id is passed under the "{CAPI_WorkspaceID}" key of the request's event
        // data.
        var eventData = new Dictionary<string, string>() { { "{CAPI_WorkspaceID}", workspaceId } };

        APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(endPoint, Method.GET, UserData.User.id, eventData, BuildData.GetClientInfo), returnMessage);
    }

    private void NodeSelect_GetFoldersAndProjectsResult(string eventFilter, object[] p)
    {
        SimpleWebResult result = Messenger.ParseParam<SimpleWebResult>(p, 0);

        if (result.isSuccess)
        {
            NodeSelect_GetFoldersAndProjectsResultProcess(result);
        }
        else
        {
            SetSpinnerVisibility(false);
        }
    }

    private async void NodeSelect_GetFoldersAndProjectsResultProcess(SimpleWebResult result)
    {
        BaseModel model = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);

        // Only projects lead to a further request (floors), so the spinner stays on only when
        // projects arrived.
        SetSpinnerVisibility(model.projects != null && model.projects.Count > 0);

        // Folders are handled before projects, so on a first load Ids gains slot 1 before slot 2.
        ActivateDropdowns(SelectNode.Folder, model.folders ?? new List<NodeModel>());
        ActivateDropdowns(SelectNode.Project, model.projects ?? new List<NodeModel>());

        AddToNodeList(NodeType.Folder, model.folders);
        AddToNodeList(NodeType.Project, model.projects);
    }

    private void NodeSelect_GetFloors(string projectId, string returnMessage)
    {
        var endPoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetProjectFloors");
        var eventData = new Dictionary<string, string>() { { "{projectId}", projectId } };

        APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(endPoint, Method.GET, UserData.User.id, eventData, BuildData.GetClientInfo), returnMessage);
    }

    private void NodeSelect_GetFloorsResult(string eventFilter, object[] p)
    {
        SimpleWebResult result = Messenger.ParseParam<SimpleWebResult>(p, 0);

        if (result.isSuccess)
        {
            NodeSelect_GetFloorsResultProcess(result);
        }
        else
        {
            SetSpinnerVisibility(false);
        }
    }
    private async void NodeSelect_GetFloorsResultProcess(SimpleWebResult result)
    {
        BaseModel model = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
        // Floors lead to the ME-node request, so the spinner stays on only when floors arrived.
        SetSpinnerVisibility(model.floors != null && model.floors.Count > 0);
        ActivateDropdowns(SelectNode.Floor, model.floors ?? new List<NodeModel>());
        AddToNodeList(NodeType.Floor, model.floors);
    }

    public void NodeSelect_GetMENodes(string workspaceId, string floorId, string returnMessage)
    {
        var endPoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetMENodes");
        var eventData = new Dictionary<string, string>() { { "workspace_uuid", workspaceId },
                                                           { "object_uuid", floorId } };

        APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(endPoint, Method.GET, UserData.User.id, eventData, BuildData.GetClientInfo), returnMessage);
    }

    private void NodeSelect_GetMENodesResult(string eventFilter, object[] p)
    {
        SimpleWebResult result = Messenger.ParseParam<SimpleWebResult>(p, 0);

        if (result.isSuccess)
        {
            NodeSelect_GetMENodesResultProcess(result);
        }
        else
        {
            SetSpinnerVisibility(false);
        }
    }

    private async void NodeSelect_GetMENodesResultProcess(SimpleWebResult result)
    {
        BaseModel model = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
        List<string> smartIconNames = new List<string>();
        List<string> smartIconIds = new List<string>();

        // ME nodes are the last level, so the spinner is hidden whatever the result.
        SetSpinnerVisibility(false);

        if (model.smartIcons != null)
        {
            ActivateDropdowns(SelectNode.SmartIcon, model.smartIcons);
            AddToNodeList(NodeType.SmartIcon, model.smartIcons);
        }
        else
        {
            // Without ME nodes the SmartIcon slot gets a single "0" id, so Ids keeps one entry per
            // slot.
            var empty = new List<string>(){ "0" };
            AddToIdList(SelectNode.SmartIcon, empty);
        }
    }
}
