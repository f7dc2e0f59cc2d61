/*
 * Builds the competitions panel from the competition nodes in UserData.UINodes and handles its
 * show, close and logout messages. On InitCompetitionCardView, each competition not yet seen has
 * its Attributes JSON parsed into the shared AttributesList and gets a card. A competition the
 * user joined but has not submitted triggers a navigator-nodes request for its parent workspace.
 * That request goes out as a CompGetNavigatorNodes message, and GetNavigatorNodes turns it into a
 * background GET. On success, GetNavigatorNodesResult drops the competitions' parent workspaces
 * from the workspace nodes. GetAttributeByType reads one attribute from the parsed data.
 */
using System;
using System.Collections.Generic;
using FendaTo.Services;
using Bubbles.Helpers;
using Newtonsoft.Json;
using RestIntegration;
using RestService;
using UnityEngine;
using Method = RestService.Method;

public class CompetitionsCardView : MyMonoBehaviour
{   
    public List<NodeModel> CardNodeModels;
    /// <summary>
    /// Static, so every instance and GetAttributeByType share one map from competition uuid to its
    /// parsed attributes; Start replaces it with an empty map.
    /// </summary>
    public static Dictionary<string, CompetitionAttributes> AttributesList;
    public GameObject CompetitionCardPrefab;
    public Transform CompetitionsCardPrefabParent;
    [SerializeField] private UnityEngine.UI.Image Background;
    [SerializeField] private GameObject CardView;
    
    public override void Awake(){
        base.Awake();
    }

    public void ShowBackground() { Background.enabled = true ; }
    public void HideBackground() { Background.enabled = false; }
    public bool IsBackgroundVisible() { return Background.enabled; }

    void Start()
    {
        if (DeviceHelper.IsStandalone)
        {
            // In standalone builds the card area's top edge is set 150 units below its parent's
            // top, with the right edge flush.
            CardView.GetComponent<RectTransform>().offsetMax = new Vector2(0,-150);
        }

        CardNodeModels = new List<NodeModel>();
        AttributesList = new Dictionary<string, CompetitionAttributes>();

        AddMessageListener(Init, "InitCompetitionCardView");
        AddMessageListener(ToggleThisPanel, "ShowCompetition");
        AddMessageListener(CloseCompetitionViewPanel, "CloseCompetitionViewPanel");
        AddMessageListener(LogOut, "LOGOUT");

        aja.AddMessageListener(GetNavigatorNodes, "CompGetNavigatorNodes");
        aja.AddMessageListener(GetNavigatorNodesResult, "CompGetNavigatorNodesResults");
    }

    private void Init(string messageName, params object[] p){
        
        Dictionary<string, NodeModel> Competitions = UserData.UINodes[NodeType.Competition];
        Debug.Log($"[Compeitions] Competition Count [{Competitions.Count}]");

        foreach (KeyValuePair<string, NodeModel> CompetitionNode in Competitions)
        {
            // Each competition's Attributes JSON is parsed into AttributesList under its uuid; one
            // already shown keeps its card, as the navigator sends this on every update.
            if (AttributesList.ContainsKey(CompetitionNode.Value.UuId)) continue;
            // The Attributes string must be JSON matching CompetitionAttributes; Json.NET throws
            // on malformed input, which stops the loop before the remaining competitions.
            CompetitionAttributes DeserializedObj = JsonConvert.DeserializeObject<CompetitionAttributes>(CompetitionNode.Value.Attributes);
            AttributesList.Add(CompetitionNode.Value.UuId, DeserializedObj);
            AddCompetitionCard(CompetitionNode.Value);
            // Only joined, unsubmitted competitions ask for their parent workspace's navigator
            // nodes.
            if(CompetitionNode.Value.IsJoined && !CompetitionNode.Value.IsSubmitted){
                APIRequest_GetNavigatorNodes(CompetitionNode.Value.ParentUuId);
            }
        }
	}

    public void LogOut(string messageName, params object[] p)
    {
        // Removes every competition card under the parent, then frees the image textures of the
        // nodes those cards showed.
        for (int i = CompetitionsCardPrefabParent.childCount - 1; i >= 0; i--)
        {
            Destroy(CompetitionsCardPrefabParent.GetChild(i).gameObject);
        }
        
        foreach (NodeModel nodeModel in CardNodeModels)
        {
            if (string.IsNullOrEmpty(nodeModel.ImageUUID) == false)
            {
                TextureManager.DestroyTextureByName(nodeModel.ImageUUID, true);
            }
        }
        
        CardNodeModels.Clear();
        // Emptying AttributesList lets the next InitCompetitionCardView rebuild every card instead
        // of skipping them as already shown.
        AttributesList.Clear();
        CardView.SetActive(false);
    }

    public async void APIRequest_GetNavigatorNodes(string workspaceId){
        // Carries the workspace id and the name of the results message. GetNavigatorNodes reads
        // them back and sends the name as pass-through data with the request, which is the message
        // GetNavigatorNodesResult listens on.
        aja.SendMessage("CompGetNavigatorNodes", "", "", workspaceId, "CompGetNavigatorNodesResults");
    }

    public void GetNavigatorNodes(string filter, params object[] p){
        string workspaceId = aja.ParseParam<string>(p, 0);
        string passThru = aja.ParseParam<string>(p, 1);
        JSONEndPoint EndPoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetNavigatorNodes", "");
        Dictionary<string, string> param = new Dictionary<string, string>{{"workspace_uuid", workspaceId}};
        // Sends a GET whose only parameter is workspace_uuid, processed in the background with
        // passThru attached.
        APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(EndPoint, Method.GET, UserData.User.id, param, BuildData.GetClientInfo, 0, null, null, ""), passThru);
    }

    public void GetNavigatorNodesResult(string filter, params object[] p){
        SimpleWebResult RESULTS = aja.ParseParam<SimpleWebResult>(p, 0);

        // Only the success flag is read. On success, every workspace that is the parent of a
        // competition is removed from the workspace nodes, whatever the response body holds.
        if (RESULTS.isSuccess == true){
            foreach (KeyValuePair<string, NodeModel> CompetitionNode in UserData.UINodes[NodeType.Competition])
            {
                // Checked first, so competitions sharing a parent, or a parent already removed,
                // are skipped.
                if(UserData.UINodes[NodeType.Workspace].ContainsKey(CompetitionNode.Value.ParentUuId))
                {
                    UserData.UINodes[NodeType.Workspace].Remove(CompetitionNode.Value.ParentUuId);
                }
            }
        }
    }

    private void ToggleThisPanel(string messageName, params object[] p)
    {
        CardView.SetActive(true);
        aja.SendMessage("OpeningCompetitionView", "",  "",  false);
    }

    private void CloseCompetitionViewPanel(string messageName, params object[] p)
    {
        CardView.SetActive(false);
    }

    public void AddCompetitionCard(NodeModel node)
    {
        GameObject CompetitionCardGo = Instantiate(CompetitionCardPrefab, CompetitionsCardPrefabParent);
        CompetitionCard CompetitionCard = CompetitionCardGo.GetComponent<CompetitionCard>();
        CompetitionCard.Init(node);
        CardNodeModels.Add(node);
    }

    /// <summary>
    /// Returns the first entry in the competition's competitionData whose type equals type, or null
    /// with a warning when none does. Throws KeyNotFoundException when uuId was never parsed by
    /// Init, for example after LogOut cleared the map.
    /// </summary>
    public static CompetitionAttribute GetAttributeByType(string uuId, string type)
    {
        CompetitionAttribute attribute = null;
        foreach (CompetitionAttribute attribute_i in AttributesList[uuId].competitionData)
        {
            if (attribute_i.type == type)
            {
                attribute = attribute_i;
                break;
            }
        }

        if (attribute == null)
        {
            Debug.LogWarning($"[Competitions] Missing Attribute: {type}");
        }
        
        return attribute;
    }
}
