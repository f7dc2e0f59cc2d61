/*
 * Builds and maintains the grid of cards for the current node's children (project, folder and
 * floor cards), plus competition cards when a workspace is shown. Messages registered in Start
 * mostly route to UpdateCards, which filters out floors and non-UI nodes, shows the button frame
 * and background, then calls CreateCardsFromChildren. That method sizes the grid cells, then
 * builds every child card, adds cards only for children that lack one, or re-shows the cached
 * cards. Cached cards live in CardView.Cards, keyed by parent UuId, and node creation and deletion
 * messages update that same dictionary. The static AttributesList holds parsed competition
 * attributes for GetAttributeByType.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;
using RestIntegration;
using Bubbles;
using RestService;
using Newtonsoft.Json;
using System;
using String = System.String;

public class CardFactory : MyMonoBehaviour
{
    /// <summary>
    /// Its Cards dictionary maps a key to a list of card GameObjects. Every method here that
    /// creates, shows, toggles or destroys cards goes through it.
    /// </summary>
    [SerializeField] CardView CardView;
    [SerializeField] private Transform ProjectCardPrefabParent;
    [SerializeField] private GameObject ProjectCardPrefab;
    [SerializeField] private GameObject FolderCardPrefab;
    [SerializeField] private GameObject FloorCardPrefab;       
    [SerializeField] private GlobalButtonFrame GlobalButtonFrame;
    /// <summary>
    /// Destroyed before cards are cleared, before a new card is created and before a floor card is
    /// instantiated.
    /// </summary>
    private GameObject CurrentInfoCard;

    [SerializeField] private GridLayoutGroup CardViewContentGridLayoutGroup;
    /// <summary>
    /// Selects the smaller phone cell and spacing sizes in CreateCardsFromChildren.
    /// </summary>
    [SerializeField] private bool IsPhone = false;
    [SerializeField] private GameObject CompetitionCardPrefab;
    /// <summary>
    /// Static, so it is shared by every CardFactory. Keyed by competition node UuId, it is rebuilt
    /// on each Competitions call and read by GetAttributeByType.
    /// </summary>
    public static Dictionary<string, CompetitionAttributes> AttributesList;

    public override void Awake()
    {
        base.Awake();
    }

    public void Start()
    {
        // The two listeners registered through aja handle node creation and deletion. Every
        // navigation, scene-exit and reset message below is sent to UpdateCards.
        aja.AddMessageListener(CreateNewCard, "NewCardCreated");
        aja.AddMessageListener(DeleteCard, "ConfirmDeleteNode");
        AddMessageListener(UpdateCards, "ExitedAR");
        AddMessageListener(UpdateCards, "ARDone");

        AddMessageListener(UpdateCards, "ExitedME");
        AddMessageListener(UpdateCards, "CardFactoryLoadScene_AR");
        AddMessageListener(UpdateCards, "ResetWorkspace");
        AddMessageListener(UpdateCards, "FloorInitialized");
        AddMessageListener(UpdateCards, "NavigatorUpdated");

        AddMessageListener(UpdateCards, "NodeUpdated");
        AddMessageListener(ShowCardViewBackground, "ShowCardViewBackground");
        AddMessageListener(LogOut, "LOGOUT");
        AddMessageListener(Competitions, "InitCompetitionCardView");
        AddMessageListener(OnOffWorkspaceCards, "OnOffWorkspaceCards");
        AddMessageListener(FloorEdit_InME, "FloorEditME");
        AddMessageListener(CardFactoryWorkspaceCreate , "CardFactoryWorkspaceCreate");
    }

    public void ShowCardViewBackground(string messageName, params object[] p)
    {
        CardView.ShowBackground();
    }

    void LogOut(string messageName, params object[] p)
    {
        DisableCards();
        CardView.FlushCards();
    }

    /// <summary>
    /// Message entry point. It takes the first parameter whose runtime type is exactly NodeModel;
    /// subclasses do not match because the check uses GetType. If parameters are given but none is
    /// a NodeModel, or the node is an ME node or a floor, the handler stops after clearing the
    /// empty flag.
    /// </summary>
    public void UpdateCards(string filter, object[] parameters)
    {
        // Sent first, so the empty-state message is cleared even when the handler returns early.
        aja.SendMessage("CardViewIsEmpty", false);

        NodeModel currentNode = null;

        if (parameters != null)
        {
            foreach (var item in parameters)
            {
                if (item != null && item.GetType() == typeof(NodeModel))
                {
                    currentNode = (NodeModel)item;
                    break;
                }
            }

            if (currentNode == null)
            {
                return;
            }

            if (UserData.IsMENode(currentNode) || currentNode.Type == NodeType.Floor)
            {
                return;
            }
        }

        aja.SendMessage("UpdateBreadcrumbs", currentNode);

        // The last parameter is read as a bool. For example, parameters [node, true] give
        // forceNothingHereOff true, which suppresses the "CardViewIsEmpty" true message when the
        // node has no children.
        bool ForceNothingHereOff = aja.ParseParam<bool>(parameters, parameters.Length - 1);
        UpdateCards(currentNode, ForceNothingHereOff);
        aja.SendMessage("MoveNavUIScrollRect");
    }

    /// <summary>
    /// A null parent hides the button frame and background and destroys all cards;
    /// ViewFolderContent relies on this. Floors and non-UI nodes are ignored. Otherwise the object,
    /// frame and background are made visible before the cards are built, and WorkspaceViewChange is
    /// announced afterwards.
    /// </summary>
    public void UpdateCards(NodeModel parentNode, bool forceNothingHereOff = false)
    {
        if (null == parentNode)
        {
            GlobalButtonFrame.HideAll();
            CardView.HideBackground();
            DisableCards();
            return;
        }

        if (parentNode.Type == NodeType.Floor || !UserData.IsUINode(parentNode))
        {
            return;
        }
        
        if(!this.gameObject.activeSelf)
            this.gameObject.SetActive(true);

        if (false == GlobalButtonFrame.IsActive())
        {
            GlobalButtonFrame.Activate();
        }

        if (false == CardView.IsBackgroundVisible())
        {
            CardView.ShowBackground();
        }

        GlobalButtonFrame.ShowButtons(parentNode.Type);
        CreateCardsFromChildren(parentNode.Type, parentNode.UuId, true, forceNothingHereOff);
        aja.SendMessage("WorkspaceViewChange", parentNode);
    }

    /// <summary>
    /// With the default isDestroyCards true, DisableCards clears CardView.Cards. The ContainsKey
    /// check below is then false, so the full-rebuild branch runs. Only a false argument lets the
    /// cached-card branches be reached.
    /// </summary>
    public void CreateCardsFromChildren(NodeType nodeType, string uuId, bool isDestroyCards = true, bool forceNothingHereOff = false)
    {
        if (isDestroyCards)
        {
            DisableCards();
        }

        NodeModel currentNode = UserData.GetNode(nodeType, uuId);

        if (currentNode != null)
        {
            // Children of a project node get square cells: 280x280 with 50 spacing on phone,
            // otherwise 350x350 with 94 spacing. All other parents use 600x350 cells, with spacing
            // 50 on phone and 57 otherwise. isProjectNodes is then passed to
            // CardViewEmptyTextUpdate.
            bool isProjectNodes;
            if (IsPhone)
            {
                if (currentNode.Type == NodeType.Project)
                {
                    CardViewContentGridLayoutGroup.cellSize = new Vector2(280, 280);
                    CardViewContentGridLayoutGroup.spacing = new Vector2(50f, 50f);
                    isProjectNodes = true;
                }
                else
                {
                    CardViewContentGridLayoutGroup.cellSize = new Vector2(600, 350);
                    CardViewContentGridLayoutGroup.spacing = new Vector2(50f, 50f);
                    isProjectNodes = false;
                }
            }
            else
            {
                if (currentNode.Type == NodeType.Project)
                {
                    CardViewContentGridLayoutGroup.cellSize = new Vector2(350, 350);
                    CardViewContentGridLayoutGroup.spacing = new Vector2(94f, 94f);
                    isProjectNodes = true;
                }
                else
                {
                    CardViewContentGridLayoutGroup.cellSize = new Vector2(600, 350);
                    CardViewContentGridLayoutGroup.spacing = new Vector2(57, 57);
                    isProjectNodes = false;
                }
            }
            
            // With no children, the empty text is chosen and the empty flag is raised unless
            // forced off. A workspace still gets its competition cards.
            if (currentNode.Children.Count <= 0)
            {
                aja.SendMessage("CardViewEmptyTextUpdate", isProjectNodes);

                if(false == forceNothingHereOff)
                    aja.SendMessage("CardViewIsEmpty", true);

                if (nodeType == NodeType.Workspace)
                {
                    Competitions();
                }
            }
            else
            {
                // Nothing is cached under this parent, so every child is turned into a card,
                // iterating from the last child to the first.
                if (CardView.Cards.ContainsKey(uuId) == false)
                {
                    for (int i = currentNode.Children.Count - 1; i >= 0; i--)
                    {
                        // A child with Id "missing" clears the empty flag and, for a workspace,
                        // adds competition cards. It is still passed through GetNode and
                        // ProcessCards, which skips null nodes.
                        if (currentNode.Children[i].Id == "missing")
                        {
                            aja.SendMessage("CardViewIsEmpty", false);

                            if (nodeType == NodeType.Workspace)
                            {
                                Competitions();
                            }
                        }

                        NodeModel node = UserData.GetNode(currentNode.Children[i]);

                        ProcessCards(currentNode.id, node);
                    }
                
                    return;
                }
                
                // The counts differ, so the cached cards are shown and cards are created only for
                // children whose Id matches no cached card's node UuId. For example, 3 cached
                // cards and 4 children produce one new card. Cached cards with no matching child
                // are not removed here.
                if (CardView.Cards[uuId].Count != currentNode.Children.Count)
                {
                    CardView.ShowCards(uuId);
                    var cards = CardView.Cards[uuId]; 
                    var children = currentNode.Children;
                    List<NodeChildModel> missingChildren = new List<NodeChildModel>();
                    foreach (var child in children)
                    {
                        bool isMissingChild = true;
                        foreach (GameObject card in cards)
                        {
                            NodeModel cardNode = null;
                            // Only the component matching the child's type is looked up, so a card
                            // of another type never counts as a match.
                            switch (child.Type)
                            {
                                case NodeType.Project:
                                    ProjectCard projectCard = card.GetComponent<ProjectCard>();
                                    if (projectCard != null)
                                    {
                                        cardNode = projectCard.Node;
                                    }
                                    break;
                                case NodeType.Folder:
                                    Folders.FolderCard folderCard = card.GetComponent<Folders.FolderCard>();
                                    if (folderCard != null)
                                    {
                                        cardNode = folderCard.Node;
                                    }

                                    break;
                                case NodeType.Floor:
                                    cardNode = card.GetComponent<FloorCard>().Node;
                                    break;
                                default:
                                    break;
                            }
                            
                            if (null != cardNode && cardNode.UuId == child.Id)
                            {
                                isMissingChild = false;
                                break;
                            }
                        }

                        if (isMissingChild)
                        {
                            missingChildren.Add(child);
                        }
                    }

                    foreach (NodeChildModel missingChild in missingChildren)
                    {
                        NodeModel node = UserData.GetNode(missingChild);

                        ProcessCards(currentNode.id, node);   
                    }
                    
                    
                }
                else
                {
                    // The counts match, so the cached cards are shown as they are, with no
                    // per-card check, and workspace competition cards are refreshed.
                    CardView.ShowCards(uuId);
                    
                    if (nodeType == NodeType.Workspace)
                    {
                        Competitions();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab for a project, folder or floor node under the shared parent, names
    /// it "Type - name:id", initialises it and registers it under the given key. Any other node
    /// type creates nothing.
    /// </summary>
    private void ProcessCards(string uuId, NodeModel node)
    {
        if (node == null)
        {
            return;
        }

        GameObject newCard = null;

        if (node.Type == NodeType.Project)
        {
            newCard = Instantiate(this.ProjectCardPrefab, ProjectCardPrefabParent);
            newCard.name = "Project - " + node.name + ":" + node.id;
            newCard.GetComponent<ProjectCard>().Init(node);
        }

        if (node.Type == NodeType.Folder)
        {
            newCard = Instantiate(this.FolderCardPrefab, ProjectCardPrefabParent);
            newCard.name = "Folder - " + node.name + ":" + node.id;
            newCard.GetComponent<Folders.FolderCard>().Init(node);
        }

        if (node.Type == NodeType.Floor)
        {
            newCard = Instantiate(this.FloorCardPrefab, ProjectCardPrefabParent);
            newCard.name = "Floor - " + node.name + ":" + node.id;
            newCard.GetComponent<FloorCard>().Init(node);
        }

        if (newCard != null)
        {
            CardView.AddCard(uuId, newCard, ProjectCardPrefabParent, node);
        }

    }

    /// <summary>
    /// Used by CreateNewCard. Each card is placed first among its siblings. Project and folder
    /// cards then move competition cards back in front. A floor card first destroys the info card
    /// and shows the progress popup with a "Framing..." message. Other node types return null.
    /// </summary>
    GameObject InstantiateCard(NodeModel node)
    {
        GameObject prefab = null;
        switch (node.Type)
        {
            case NodeType.Project:
                prefab = Instantiate(this.ProjectCardPrefab, ProjectCardPrefabParent);
                prefab.transform.SetAsFirstSibling();
                prefab.GetComponent<ProjectCard>().Init(node);
                SortCompetitionsAsFirstSibling();
                break;
            case NodeType.Folder:
                prefab = Instantiate(this.FolderCardPrefab, ProjectCardPrefabParent);
                prefab.transform.SetAsFirstSibling();
                prefab.GetComponent<Folders.FolderCard>().Init(node);
                SortCompetitionsAsFirstSibling();
                break;
            case NodeType.Floor:
                if (CurrentInfoCard != null)
                {
                    Destroy(CurrentInfoCard);
                }

                aja.SendMessage("ShowPopup", "ProgressBar");

                DesignWithBubblesService.Instance.ShowLoadingMessage = false;
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Framing...";

                prefab = Instantiate(this.FloorCardPrefab, ProjectCardPrefabParent);
                prefab.transform.SetAsFirstSibling();
                prefab.GetComponent<FloorCard>().Init(node);
                break;
            default:
                break;
        }

        return prefab;
    }

    #region private void OnOffWorkspaceCards(string filter, object[] p)

    /// <summary>
    /// The first parameter is a bool that sets the active state of every cached card under every
    /// key. Entries that are null or already destroyed are skipped.
    /// </summary>
    private void OnOffWorkspaceCards(string filter, object[] p)
    {
        if (CardView.Cards != null)
        {
            bool onOff = aja.ParseParam<bool>(p, 0);

            foreach (var cardsList in CardView.Cards)
            {
                List<GameObject> cards = cardsList.Value;
                if (cards != null)
                {
                    foreach (GameObject card in cards)
                    {
                        if (card != null)
                        {
                            card.SetActive(onOff);
                        }
                    }
                }
            }
        }
    }

    #endregion
    
    /// <summary>
    /// Destroys the cards rather than hiding them, then clears the dictionary so that the next
    /// build starts with no cached keys.
    /// </summary>
    private void DisableCards()
    {
        if (CurrentInfoCard != null)
        {
            Destroy(CurrentInfoCard);
        }

        if (CardView.Cards != null)
        {
            foreach (var cardsList in CardView.Cards)
            {
                List<GameObject> cards = cardsList.Value;
                if (cards != null)
                {
                    foreach (GameObject card in cards)
                    {
                        if (card != null)
                        {
                            Destroy(card);
                        }
                    }
                }
            }
            
            CardView.Cards.Clear();
        }
    }
    
    /// <summary>
    /// Expects the new node as the first parameter; an empty or null parameter array is ignored.
    /// </summary>
    private void CreateNewCard(string filter, object[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
        {
            return;
        }

        var node = (NodeModel) parameters[0];

        CreateNewCard(node);
    }
    
    /// <summary>
    /// The card is registered under the parent's UuId, so it joins that parent's cached list.
    /// </summary>
    public void CreateNewCard(NodeModel node)
    {
        if (node == null)
        {
            return;
        }
        var parentNode = node.GetParent();
        
        if (CurrentInfoCard != null)
        {
            Destroy(CurrentInfoCard);
        }

        GameObject newCard = InstantiateCard(node);

        if (newCard != null)
        {
            CardView.AddCard(parentNode.UuId, newCard, ProjectCardPrefabParent, node);
        }

    }

    /// <summary>
    /// Parameters are the node and a bool keepProjectInfoOpen. The child is removed from the parent
    /// model before the view is rebuilt, because UpdateCards rebuilds from the parent's Children
    /// and would otherwise recreate the deleted card. Nodes that are not UI nodes, or whose parent
    /// cannot be found, are ignored.
    /// </summary>
    public void DeleteCard(string filter, object[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
        {
            return;
        }

        var node = aja.ParseParam<NodeModel>(parameters, 0);
        bool keepProjectInfoOpen = aja.ParseParam<bool>(parameters, 1);

        if (false == UserData.IsUINode(node))
        {
            return;
        }

        var parentNode = UserData.GetNode(node.ParentType, node.ParentUuId);

        if(parentNode == null)
        {
            return;
        }

        parentNode.RemoveChild(node.UuId);
        CardView.DestroyCard(parentNode.UuId, node.UuId);

        if (node.Type != NodeType.Floor)
        {
            // Every deletion except a floor's clears the current project node.
            UserData.CurrentProjectNode = null;
        }

        if (false == keepProjectInfoOpen)
        {
            UpdateCards(parentNode);
        }

        // The node's own sync object is told to delete after the card and the model entry are
        // gone.
        if (node.NodeSync != null)
        {
            node.NodeSync.DeleteMe();
        }

        if (false == keepProjectInfoOpen)
	    {
            aja.SendMessage("HidePopup");
        }
    }
    
    /// <summary>
    /// Clears the current floor, folder and project, then empties the view through the null branch
    /// of UpdateCards.
    /// </summary>
    public void ViewFolderContent()
    {   
        UserData.CurrentFloorNode = null;
        UserData.CurrentFolderNode = null;
        UserData.CurrentProjectNode = null;
        UpdateCards((NodeModel)null);
    }

    #region Live NFT's auto population
    void Competitions(string messageName, params object[] p)
    {
        Competitions();
    }

    /// <summary>
    /// Resets AttributesList, then handles each competition node in UINodes. A node with no card
    /// has its Attributes JSON parsed, stored and turned into a new card. A node that already has a
    /// card gets its attributes replaced and its first card reactivated. Competition cards are
    /// keyed by their own UuId, with the card at index 0.
    /// </summary>
    void Competitions()
    {
        if (AttributesList == null)
        {
            AttributesList = new Dictionary<string, CompetitionAttributes>();
        }
        else
        {
            AttributesList.Clear();
        }
        
        if (UserData.UINodes.ContainsKey(NodeType.Competition))
        {
            var competitionNodes = UserData.UINodes[NodeType.Competition];
            Debug.Log(String.Format("[Compeitions] Competition Count [{0}]", competitionNodes.Count));
            foreach (var competition in competitionNodes)
            {
                if (CardView.Cards.ContainsKey(competition.Value.UuId) == false)
                {
                    var attribute = JsonConvert.DeserializeObject<CompetitionAttributes>(competition.Value.Attributes);
                    AttributesList.Add(competition.Value.UuId, attribute);
                    AddCompetitionCard(competition.Value);
                }
                else
                {
                    AttributesList[competition.Value.UuId] = JsonConvert.DeserializeObject<CompetitionAttributes>(competition.Value.Attributes);
                    CardView.Cards[competition.Value.UuId][0].SetActive(true);
                }
            }
        }
    }

    //this needs to be called everytime a new card type get added
    void SortCompetitionsAsFirstSibling() 
    {
        // Every key that resolves to a competition node has its first card moved to the front.
        // This keeps competition cards ahead of project and folder cards that InstantiateCard
        // places first.
        foreach (var cardList in CardView.Cards)
        {
            var cards = cardList.Value;
            var node = UserData.GetNode(NodeType.Competition, cardList.Key);

            if (null != node)
            {
                cards[0].transform.SetAsFirstSibling();
            }
        }
    }

    /// <summary>
    /// Creates the competition card at the front of the grid and registers it under the
    /// competition's own UuId, not under a parent.
    /// </summary>
    public void AddCompetitionCard(NodeModel node)
    {
        GameObject newCard = Instantiate(this.CompetitionCardPrefab, ProjectCardPrefabParent);
        newCard.transform.SetAsFirstSibling();
        newCard.GetComponent<CompetitionCard>().Init_ForCardFactory(node);
        if (newCard != null)
        {
            CardView.AddCard(node.UuId, newCard, ProjectCardPrefabParent, node);
        }
    }

    /// <summary>
    /// The uuId must already be in AttributesList, so Competitions must have run and included that
    /// competition; otherwise the dictionary lookup throws. The method returns the first
    /// competitionData entry whose type matches, or null with a warning.
    /// </summary>
    public static CompetitionAttribute GetAttributeByType(string uuId, string type)
    {
        CompetitionAttribute attribute = null;
        foreach (var item in AttributesList[uuId].competitionData)
        {
            if (item.type == type)
            {
                attribute = item;
                break;
            }
        }
        
        if (attribute == null)
        {
            Debug.LogWarning("[Competitions] Missing Attribute: " + type);
        }

        return attribute;
    }
    #endregion

    /// <summary>
    /// The ME scene is requested only when a current floor is set. The cards are destroyed in
    /// either case.
    /// </summary>
    public void FloorEdit_InME(string filter, object[] p)
    {
        if (UserData.CurrentFloorNode != null)
        {
            aja.SendMessage("LoadMEScene");
            string imageID = UserData.CurrentFloorNode.ImageUUID;
        }
        
        DisableCards();
    }

    /// <summary>
    /// Raises the empty flag when CardView holds no cards, then makes sure the button frame is
    /// active and shows the workspace buttons.
    /// </summary>
    public void CardFactoryWorkspaceCreate(string filter, object[] p)
    {
        var userRecord = UserData.GetUserRecord();
        this.aja.SendMessage("CardViewIsEmpty", "","", this.CardView.CardCount == 0);

        if (this.GlobalButtonFrame.IsActive() == false)
        {
            GlobalButtonFrame.Activate();
        }
        GlobalButtonFrame.ShowButtons(NodeType.Workspace);
    }
}
