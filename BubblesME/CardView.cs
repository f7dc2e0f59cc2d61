/*
 * Keeps the cards of a card view grouped by a uuid key and keeps their container ordered by name.
 * AddCard files a card under its uuid and remembers the container it was placed in. It then
 * re-sorts that container and announces that the view is no longer empty. ShowCards, DestroyCard
 * and FlushCards act on the recorded cards. Cards is created in Start, so these methods need Start
 * to have run. Awake caches the rect and hides the background image, and Start lowers the top edge
 * on tablets outside standalone mode.
 */
using Bubbles.Helpers;
using Folders;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RestIntegration;


public class CardView : MyMonoBehaviour
{ 
    /// <summary>
    /// Maps a uuid to every card GameObject added under it; one uuid may hold several cards.
    /// </summary>
    public Dictionary<string, List<GameObject>> Cards;
    [SerializeField] private GameObject ProjectCardPrefab;
    [SerializeField] private GameObject FolderCardPrefab;
    [SerializeField] private GameObject FloorCardPrefab;
    [SerializeField] private GameObject NewProjectInfoCardPrefab;
    [SerializeField] private GameObject GlobalButtonFrame;

    private RectTransform ThisRect;
    /// <summary>
    /// Counts uuid keys, not cards: two cards under one uuid and one under another give 2. Returns
    /// 0 before Start has created the dictionary.
    /// </summary>
    public int CardCount
    {
        get
        {
            if (ReferenceEquals(Cards, null) || Cards.Count == 0)
            {
                return 0;
            }
            
            return Cards.Count;
        }
    }

    /// <summary>
    /// Container passed by the latest AddCard call; SortCards reorders only its children.
    /// </summary>
    private Transform CardContainer;

    private Image Background;

    /// <summary>
    /// Looks up the Image once, then makes sure the view starts with its background hidden.
    /// </summary>
    private void Init()
    {
        if (Background == null)
        {
            Background = GetComponent<Image>();
        }

        if (IsBackgroundVisible())
        {
            HideBackground();
        }
    }

    public override void Awake(){
        base.Awake();
        ThisRect = GetComponent<RectTransform>();
        Init();
    }

    public void ShowBackground() { Background.enabled = true ; }
    public void HideBackground() { Background.enabled = false; }
    public bool IsBackgroundVisible() { return Background.enabled; }

    void Start()
    {
        Cards = new Dictionary<string, List<GameObject>>();
        if(DeviceHelper.IsDeviceTablet() && !DeviceHelper.IsStandalone)
        {
            ScaleTop();
        }
    }

    private void ScaleTop()
    {
        if(ThisRect != null)
        {
            // Keeps the right offset and sets the top offset to -180, placing the top edge 180
            // units below the parent's top edge.
            ThisRect.offsetMax = new Vector2(ThisRect.offsetMax.x, -180);
        }
    }

    public async void AddCard(string uuId, GameObject card, Transform cardContainer, NodeModel node)
    {
        CardContainer = cardContainer;
        
        // For an existing uuid the card is appended to its list; for a new uuid a one-card list is
        // stored.
        if (Cards.ContainsKey(uuId))
        {
            List<GameObject> cardsWithUuId = Cards[uuId];
            cardsWithUuId.Add(card);
        }
        else
        {
            List<GameObject> cardsWithUuId = new List<GameObject>();
            cardsWithUuId.Add(card);
            Cards.Add(uuId, cardsWithUuId);

            
        }
        
        // The container is re-sorted after every add, so a new card takes its place by name
        // instead of staying last.
        SortCards();
        // EmptyCardViewController listens for this and hides its empty label when false arrives.
        aja.SendMessage("CardViewIsEmpty", false);
    }

    /// <summary>
    /// Does nothing until AddCard has supplied a container.
    /// </summary>
    private void SortCards()
    {
        if (CardContainer == null)
        {
            return;
        }
        
        // Children are copied out first because SetSiblingIndex changes the hierarchy that the
        // foreach walks.
        List<Transform> transforms = new List<Transform>();
        foreach (Transform child in CardContainer)
        {
            transforms.Add(child);
        }
        
        // Orders by GameObject name with string.CompareTo: children named "B", "A", "C" end up at
        // sibling indices A=0, B=1, C=2.
        transforms.Sort(delegate(Transform x, Transform y)
        { return x.name.CompareTo(y.name); });
        
        for (int i = 0; i < transforms.Count; i++)
        {
            transforms[i].SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException when no card was added under uuId; cards destroyed since then
    /// compare equal to null and are skipped.
    /// </summary>
    public void ShowCards(string uuId)
    {
        foreach (GameObject card in Cards[uuId])
        {
            if (card != null)
            {
                card.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Destroys every recorded card, then empties each list and the dictionary, so CardCount drops
    /// to 0.
    /// </summary>
    public void FlushCards()
    {
        foreach(KeyValuePair<string, List<GameObject>> cards in Cards)
        {
            List<GameObject> List = cards.Value;

            for (int i = List.Count - 1; i >= 0; i--)
            {
                Destroy(List[i]);
            }
            List.Clear();
        }
        Cards.Clear();
    }

    public void DestroyCard(string parentUuId, string childUuID)
    {
        if (!Cards.ContainsKey(parentUuId))
        {
            return;
        }
        
        List<GameObject> cards = Cards[parentUuId];
        // Walks from the end so RemoveAt does not shift cards that are not yet checked.
        for (int cardIndex = cards.Count; cardIndex > 0; cardIndex--)
        {
            GameObject CardListGo = cards[cardIndex - 1];
            if(CardListGo != null) 
            {
                // A card with NodeSync is matched only by that component's node uuid; other cards
                // are checked as project, folder and floor cards.
                if(CardListGo.TryGetComponent<NodeSync>(out var nodeSync)) {
                    if(nodeSync.Node.UuId == childUuID) {
                        cards.RemoveAt(cardIndex - 1);
                        Destroy(CardListGo);
                    }
                } else {
                    if(CardListGo.TryGetComponent<ProjectCard>(out var projectCard)) {
                        if (projectCard.Node.UuId == childUuID) {
                            cards.RemoveAt(cardIndex - 1);
                            Destroy(CardListGo);
                        }
                    }

                    if(CardListGo.TryGetComponent<FolderCard>(out var folderCard)) {
                        if (folderCard.Node.UuId == childUuID) {
                            cards.RemoveAt(cardIndex - 1);
                            Destroy(CardListGo);
                        }
                    }

                    if(CardListGo.TryGetComponent<FloorCard>(out var floorCard)) {
                        // Floor cards are matched on their node's id, not its UuId.
                        if (floorCard.Node.id == childUuID) {
                            cards.RemoveAt(cardIndex - 1);
                            Destroy(CardListGo);
                        }
                    }
                }
            }
        }
    }

}
