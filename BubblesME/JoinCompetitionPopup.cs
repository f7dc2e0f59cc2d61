/*
 * Shows a competition's join popup and runs the join as a chain of messages. Start fills the
 * description, timeline and how-to-join sections from the node's attributes and loads the image.
 * Agreeing sends "PostJoin", whose handler posts the join request and names "PostJoinResult" as
 * the reply event. On success the entry's project id is stored and navigator nodes are fetched for
 * the parent workspace through a second request/reply pair. Once those are merged,
 * "COMPETITION_JOINED" is sent and the popup hides.
 */
using RestIntegration;
using RestService;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FendaTo.Services;
using DraraVel.L10N;
using Bubbles.Popups.Navigation;

public class JoinCompetitionPopup : MyMonoBehaviour
{

    [SerializeField] private TextMeshProUGUI TMP_DescriptionTitle;
    [SerializeField] private TextMeshProUGUI TMP_TimelineTitle;
    [SerializeField] private TextMeshProUGUI TMP_HowToJoinTitle;
    [SerializeField] private TextMeshProUGUI TMP_DescriptionBody;
    [SerializeField] private TextMeshProUGUI TMP_TimelineBody;
    [SerializeField] private TextMeshProUGUI TMP_HowToJoinBody;
    [SerializeField] private TextMeshProUGUI TMP_Terms;

    [SerializeField] private Image CompetitionImage;
    private NodeModel Node;

    [SerializeField] private PopupButton AgreeButton;

    [SerializeField] private GameObject InstructionContainer;
    [SerializeField] private GameObject TermsAndConditionsContainer;

    async void Start()
    {
        // The node comes from shared user data, not from popup parameters.
        Node = UserData.CurrentCompetitionNode;

        CompetitionAttribute desc;
        CompetitionAttribute timeline;
        CompetitionAttribute howToJoin;

        desc = CardFactory.GetAttributeByType(Node.UuId, "Description");
        if (desc != null)
        {
            // Only the description text is localized; the timeline and how-to-join texts are shown
            // as stored.
            desc.text = TextLocalizer.LocalizeString(desc.text);
        }
        
        
        // A missing attribute leaves both its title and its body empty.
        TMP_DescriptionTitle.text = desc == null ? "" : desc.title ;
        TMP_DescriptionBody.text = desc == null ? "" : desc.text;

        timeline = CardFactory.GetAttributeByType(Node.UuId, "Timeline");
        TMP_TimelineTitle.text = timeline == null ? "" : timeline.title;
        TMP_TimelineBody.text = timeline == null ? "" : timeline.text;

        howToJoin = CardFactory.GetAttributeByType(Node.UuId, "HowToJoin");
        TMP_HowToJoinTitle.text = howToJoin == null ? "" : howToJoin.title;
        TMP_HowToJoinBody.text = howToJoin == null ? "" : howToJoin.text;

        if (TMP_Terms != null)
        {
            TMP_Terms.text = Node.Terms;
        }

        // The message listeners below are registered only after this image load has completed.
        CompetitionImage.sprite = await Node.GetJoinCompetitionImage();

        Debug.Log("[Compeitions] Join Competition Popup - Id [" + Node.UuId + "], " +
            "Description [" + TMP_DescriptionBody.text + "], " +
            "Timeline [" + TMP_TimelineBody.text + "], " +
            "How To Join [" + TMP_HowToJoinBody.text + "]");

        aja.AddMessageListener(PostJoin, "PostJoin");
        aja.AddMessageListener(PostJoinResult, "PostJoinResult");
        aja.AddMessageListener(GetNavigatorNodes, "Competitions_GetNavigatorNodes");
        aja.AddMessageListener(GetNavigatorNodesResult, "Competitions_GetNavigatorNodesResult");
    }

    public void Update()
    {
        // While the instruction page is shown, Return moves to the terms page and Escape closes
        // the popup.
        if (InstructionContainer.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // "Next" button.
                TermsAndConditionsContainer.gameObject.SetActive(true);
                InstructionContainer.SetActive(false);
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelButton();
            }
        }
        else
        {
            // On the terms page, Return joins only once the rules toggle has activated
            // AgreeButton, and Escape goes back to the instructions.
            if (AgreeButton.IsActivated && Input.GetKeyDown(KeyCode.Return))
            {
                AgreeAndJoinButton();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                InstructionContainer.SetActive(true);
                TermsAndConditionsContainer.gameObject.SetActive(false);
            }
        }
    }


    public async void AgreeAndJoinButton()
    {
        Debug.Log("[Compeitions] Join Competition Popup - Id [" + Node.UuId + "], Join Competition");

        // The node's UuId is sent together with the name of the event that should receive the
        // reply.
        aja.SendMessage("PostJoin", "", "", Node.UuId, "PostJoinResult");
    }
    public void PostJoin(string filter, object[] p)
    {
        var competition_uuid = aja.ParseParam<string>(p, 0);
        var eventResult = aja.ParseParam<string>(p, 1);
        // The competition uuid goes into the request builder, and the response is delivered under
        // the event name from the second parameter.
        APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(
          NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIJoinCompetitions"),
          Method.POST, competition_uuid, null, BuildData.GetClientInfo), eventResult);
    }
    public void PostJoinResult(string filter, object[] p)
    {
        // The whole response is read from the first parameter. The success path hands its message
        // body to JoinSuccess, and the failure path only logs the code.
        var result = aja.ParseParam<SimpleWebResult>(p, 0);
        if (result.isSuccess)
        {           
            JoinSuccess(result.Message);
        }
        else
        {
            JoinFail(result.Code, result.Message);
        }
    }

    public void JoinSuccess(string result)
    {
        // If the body does not deserialize to an object, the project id is left as it was, but the
        // navigator refresh still runs.
        var obj = JsonConvert.DeserializeObject<CompetitionData>(result);
        if (obj != null)
        {
            Node.CompetitonProjectId = obj.entry.projectId;
        }

        Debug.Log("[Compeitions] Join Competition Popup - Id [" + Node.UuId + "], Join Success");

        // Competitions - When joining a competition, we need to refresh Navigator Nodes.
        // If we don't, Navigator Nodes will be missing the 'Project' Nodes for the Competition.
        APIRequest_GetNavigatorNodes(Node.ParentUuId);
    }

    public void JoinFail(int code, string result)
    {
        Debug.Log("[Compeitions] Join Competition Popup - Id [" + Node.UuId + "], Join Failure Code [" + code + "] Result [" + result + "]");
    }

    public async void APIRequest_GetNavigatorNodes(string workspaceId)
    {
        aja.SendMessage("Competitions_GetNavigatorNodes", "", "", workspaceId, "Competitions_GetNavigatorNodesResult");
    }
    public void GetNavigatorNodes(string filter, object[] p)
    {
        var workspace_uuid = aja.ParseParam<string>(p, 0);
        // As with the join, the reply event name travels in the message so that
        // GetNavigatorNodesResult receives the response.
        var eventResult = aja.ParseParam<string>(p, 1);

        var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetNavigatorNodes");
        var param = new Dictionary<string, string>
        {
          { "workspace_uuid" , workspace_uuid}
        };
        // The request is built with the current user's id and the workspace uuid as a query
        // parameter.
        APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(endpoint, Method.GET, UserData.User.id, param, BuildData.GetClientInfo), eventResult);
    }
    public async void GetNavigatorNodesResult(string filter, object[] p)
    {
        SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

        if (result.isSuccess)
        {
            // The refreshed nodes (the entry's project and floors) are merged before the card hears of the join.
            await REST.ProcessResult(result, RequestType.GetEntity);
            aja.SendMessage("COMPETITION_JOINED", "", "", Node.UuId);
        }
        else
        {
            Debug.Log("[Compeitions] Join Competition Popup - Id [" + Node.UuId + "], Get Navigation Nodes Failed");
        }

        // The popup hides whether the refresh succeeded or failed.
        aja.SendMessage("HidePopup");
    }


    public void CancelButton()
    {
        aja.SendMessage("HidePopup");
    }

    /// <summary>
    /// These handlers each open one fixed page with Application.OpenURL.
    /// </summary>
    public void OpenURL_BRATETORDesignContestRules_Button()
    {
        Application.OpenURL("https://product-site.example/competition/contest-2022/policy");
    }

    public void OpenURL_SELNERIOTermsOfService_Button()
    {
        Application.OpenURL("https://league-site.example/legal/terms-of-service");
    }

    public void OpenURL_SELNERIOPrivacyPolicy_Button()
    {
        Application.OpenURL("https://league-site.example/legal/privacy-policy");
    }

    public void OpenURL_BubblesTermsofUse_Button()
    {
        Application.OpenURL("https://product-site.example/policy/terms-of-use");
    }

    public void OpenURL_BubblesPrivacyPolicy_Button()
    {
        Application.OpenURL("https://product-site.example/policy/privacy");
    }

    /// <summary>
    /// AgreeButton follows the toggle's state, which gates both the agree button and the Return key
    /// on the terms page.
    /// </summary>
    public void ContestRulesToggle(Toggle toggle)
    {
        if (toggle.isOn)
        {
            AgreeButton.Activate();
        }
        else
        {
            AgreeButton.Deactivate();
        }
    }
}
