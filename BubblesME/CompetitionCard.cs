using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;
using DraraVel.L10N;
using RestIntegration;
using RestService;
using Bubbles.Popups.Navigation;

/// <summary>
/// A competition card showing the join, joined, and submitted states. Opening a joined card loads
/// its first floor into the editor.
/// </summary>
public class CompetitionCard : MyMonoBehaviour
{
    //- Vars
    [SerializeField] TextMeshProUGUI CompetitionTitle;
    [SerializeField] TextMeshProUGUI CompetitionHeadline;
    [SerializeField] Image CompetitionImage;
    [SerializeField] PopupButton OpenCompetitionsButton;
    [SerializeField] PopupButton OpenCompetitionsSubmittedButton;
    [SerializeField] GameObject JoinCompetitionsButton;
    [SerializeField] GameObject JoinedCompetitionsBanner;
    [SerializeField] GameObject SubmittedCompetitionsBanner;
    [SerializeField] GameObject Image;
    [SerializeField] ButtonPressManager ButtonPressManager;

    //Template bool for card template - only to be used by editor. Confusing to get this in view for designer.
    public bool template = false;
    public string templateProjectID;

    NodeModel Node;
    NodeSync ThisCardSync;

    public override void Awake()
    {
        base.Awake();
    }

    private void OnEnable()
    {
        // Every time the card is shown, the open button is activated again.
        OpenCompetitionsButton.Activate();
    }

    public void Init(NodeModel node)
    {
        //- Init
        Node = node;

        //Vars
        string title = Node.Title;
        CompetitionAttribute headline = CompetitionsCardView.GetAttributeByType(node.UuId, "HeadLine");
        string head = headline == null ? "" : headline.text;

        CompetitionTitle.text = TextLocalizer.LocalizeString(title) ?? "";
        CompetitionHeadline.text = TextLocalizer.LocalizeString(head) ?? "";
        JoinedCompetitionsBanner.SetActive(Node.IsJoined);
        JoinCompetitionsButton.SetActive(!Node.IsJoined);
        // The next line overrides this one. The final rule is that the open button shows only when
        // joined and not submitted.
        OpenCompetitionsButton.gameObject.SetActive(Node.IsJoined);
        OpenCompetitionsButton.gameObject.SetActive(Node.IsJoined && !Node.IsSubmitted);
        OpenCompetitionsSubmittedButton.gameObject.SetActive(Node.IsSubmitted); // Open an already submitted competition
        SubmittedCompetitionsBanner.SetActive(Node.IsSubmitted);

        Debug.Log("[Compeitions] Competition Card - Id [" + Node.UuId + "] Title [" + CompetitionTitle.text + "], Headline [" + CompetitionHeadline.text + "]");
        Debug.Log(string.Format("[Compeitions] Competition Card - Id [{0}] Is Joined [{1}], Is Submitted [{2}]", Node.UuId, Node.IsJoined, Node.IsSubmitted));

        ThisCardSync = GetComponent<NodeSync>();
        ThisCardSync.Init(node);

        UpdateSprite();

        // These listeners are filtered by UuId. The card-factory variant registers them
        // unfiltered, and the handlers compare p[0] against the id instead.
        AddMessageListener(Joined, "COMPETITION_JOINED", Node.UuId);
        AddMessageListener(UpdateSprite, "NodeImageUpdated");
        AddMessageListener(Submitted, "Competition_Submitted", Node.UuId);
    }

    public void Init_ForCardFactory(NodeModel node)
    {
        //- Init
        Node = node;

        //Vars
        string title = Node.Title;
        CompetitionAttribute headline = CardFactory.GetAttributeByType(node.UuId, "HeadLine");
        string head = headline == null ? "" : headline.text;

        CompetitionTitle.text = TextLocalizer.LocalizeString(title) ?? "";
        CompetitionHeadline.text = TextLocalizer.LocalizeString(head) ?? "";
        JoinedCompetitionsBanner.SetActive(Node.IsJoined);
        JoinCompetitionsButton.SetActive(!Node.IsJoined);
        OpenCompetitionsButton.gameObject.SetActive(Node.IsJoined);
        OpenCompetitionsButton.gameObject.SetActive(Node.IsJoined && !Node.IsSubmitted);
        OpenCompetitionsSubmittedButton.gameObject.SetActive(Node.IsSubmitted); // Open an already submitted competition
        SubmittedCompetitionsBanner.SetActive(Node.IsSubmitted);

        Debug.Log("[Compeitions] Competition Card - Id [" + Node.UuId + "] Title [" + CompetitionTitle.text + "], Headline [" + CompetitionHeadline.text + "]");
        Debug.Log(string.Format("[Compeitions] Competition Card - Id [{0}] Is Joined [{1}], Is Submitted [{2}]", Node.UuId, Node.IsJoined, Node.IsSubmitted));


        ThisCardSync = GetComponent<NodeSync>();
        ThisCardSync.Init(node);

        UpdateSprite();

        AddMessageListener(Joined, "COMPETITION_JOINED");
        AddMessageListener(UpdateSprite, "NodeImageUpdated");
        AddMessageListener(Submitted, "Competition_Submitted");
    }

    //Method for hydration purposes currently...
    public void SetCardName(string title)
    {
        CompetitionTitle.text = TextLocalizer.LocalizeString(title);
    }

    //- Update Sprite
    public void UpdateSprite(string filter, object[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
        {
            return;
        }
        // This message carries a NodeModel, whereas the Joined and Submitted messages carry the
        // UuId as a string.
        if(((NodeModel)parameters[0]).UuId != Node.UuId) { return; }

        UpdateSprite();
    }
    public async void UpdateSprite()
    {
        Sprite sprite = await Node.GetImage();
        if (sprite == null) { return; }
        if (CompetitionImage != null)
        {
            CompetitionImage.sprite = sprite;
            Debug.Log("[Compeitions] Competition Card - Id [" + Node.UuId + "] Found Image");
            if(Image != null)
            {
                Image.SetActive(true);
                AspectRatioHelper.SetAspectRatioHelper(Image);
            }
        }
    }
    public void OnClick()
    {// -OnClick
        
        if (!Node.IsJoined) // If not joined, show the join popup
        {
            JoinButton();
            return;
        }

        // A submitted card ignores clicks.
        if(!Node.IsSubmitted) // If joined and not submitted yet, open the ME for NEW submission
        {
            OpenButton();
        }

        // Else - If it is already submitted, don't do anything on clicking the card.
    }

    public void JoinButton()
    {// -Join
        UserData.CurrentCompetitionNode = Node;
        SendMessage("ShowPopup", "JoinCompetitionPopup");
        Debug.Log("[Compeitions] Show Join Competition - Id [" + Node.UuId + "]");
    }

    public void Joined(string messageName, params object[] p)
    {// - Joined
        if (p != null && p.Length > 0) // We know this is invoking a message that has a parameter, so this is how we check it should be processing.
        {
            if (Node.UuId == (string)p[0]) // If we are going to process this message
            {
                if (gameObject != null)
                {
                    JoinedCompetitionsBanner.SetActive(true);
                    JoinCompetitionsButton.SetActive(false);
                    OpenCompetitionsButton.gameObject.SetActive(true);
                    OpenCompetitionsButton.Activate();
                    Node.IsJoined = true;
                }
                else
                {
                    Debug.Log("Invalid GameObject");
                }
            }
        }
    }

    public void Submitted(string messageName, params object[] p)
    {
        if (p != null && p.Length > 0) // We know this is invoking a message that has a parameter, so this is how we check it should be processing.
        {
            if (Node.UuId == (string)p[0]) // If we are going to process this message
            {
                if (gameObject != null)
                {
                    JoinedCompetitionsBanner.SetActive(false);
                    SubmittedCompetitionsBanner.SetActive(true);
                    OpenCompetitionsButton.gameObject.SetActive(false);
                    OpenCompetitionsSubmittedButton.gameObject.SetActive(true);
                    Node.IsSubmitted = true;
                }
            }

        }
    }


    public void OpenButton()
    {// -OpenButton
        // Inputs are disabled before loading, and turned back on if nothing can be opened.
        ButtonPressManagerUpdate(false);

        UserData.CurrentCompetitionNode = Node;
        UserData.CurrentWorkspaceNode = UserData.GetNode(NodeType.Workspace, Node.ParentUuId);
        if (UserData.CurrentWorkspaceNode != null)
        {
            UserData.CurrentWorkspaceNode.IsCompetition = true;
            UserData.CurrentProjectNode = UserData.GetNode(NodeType.Project, Node.CompetitonProjectId);
        }
        if (UserData.CurrentWorkspaceNode != null && UserData.CurrentProjectNode != null)
        {
            SendMessage("ShowPopup", new object[] { "ProgressBar" });
            // This is called by method name, so renaming LoadCompetitions silently stops the load.
            Invoke("LoadCompetitions", .1f);
        }
        else
        {
            ButtonPressManagerUpdate(true);
        }
        
    }

    void LoadCompetitions()
    {
        // Only the first child floor is opened. With no children nothing loads, and the progress
        // popup shown earlier is hidden again.
        if (UserData.CurrentProjectNode.Children.Count >= 1)
        {
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading Competition";
            UserData.CurrentFloorNode = UserData.GetNode(NodeType.Floor, UserData.CurrentProjectNode.Children[0].Id);

            UserData.CurrentNode = UserData.CurrentFloorNode;

            GetNodesAndOpenME();
        }
        else
        {
            ButtonPressManagerUpdate(true);
            SendMessage("HidePopup");
        }
    }

    public async void GetNodesAndOpenME()
    {
        // If this node is queued for sync, it can just update nodedata instead of grabbing pool data
        if (ThisCardSync.Node.IsLocal)
        {
            ThisCardSync.UpdateNodeData();
            return;
        }


        if (!await REST.GetMEEntities(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, UserData.CurrentFloorNode.UuId))
        {
            ButtonPressManagerUpdate(true);
            SendMessage("HidePopup");
            return;
        }
        SendMessage("FloorEditME");
        REST.RunAllBatchRoutes();

        // Runs only after the editor has been asked to open and the batch routes have started.
        TextureManager.FlushExclusive(Node.ImageUUID);
    }

    public void OpenMEScene()
    {//- OpenMEScene
        SendMessage("FloorEditME");
        REST.RunAllBatchRoutes();
    }
   

    // This is set as an event on the "Continue" button in JoinNewCompetitionPopup, which is assigned in editor.
    public void AgreedAndJoined()
    {
        JoinCompetitionsButton.SetActive(false);
        OpenCompetitionsButton.gameObject.SetActive(true);
        JoinedCompetitionsBanner.SetActive(true);
        SendMessage("HidePopup");
    }

    private void ButtonPressManagerUpdate(bool activate)
    {// -ButtonPressManagerUpdate
        if (ButtonPressManager != null)
        {
            ButtonPressManager.ActivateButtons(activate);
        }
    }


}
