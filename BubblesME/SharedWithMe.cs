/*
 * Opens and closes the shared-with-me list in response to messages and builds one card for each
 * shared node. CreateSharedCards clears Content, looks up each shared id in UserData's folder,
 * project and floor tables, sorts the nodes found with NodeSorting and instantiates a
 * SharedFileCard for each one. sortComparisionTypes persists between rebuilds, so a sort chosen
 * through the SortBy methods holds for later refreshes. UserData.OnSharedWithMe records whether
 * the view is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RestIntegration;
using SimpleJSON;
using DraraVel.Eventing;
using Bubbles.Popups.Navigation;
using UnityEngine.UI;

public class SharedWithMe : MyMonoBehaviour
{
    //Vars
    [SerializeField] GameObject SharedWithMeView;
    [SerializeField] Transform Content;
    [SerializeField] GameObject SharedCardPrefab;
    [SerializeField] GameObject EditFloorCover;
    private List<ComparisionInfo> sortComparisionTypes;
    bool SharedWithMeMode = false;

    void Awake()
    {

        AddMessageListener(TurnThisViewOn, "SharedWithMeButtonClicked");
        AddMessageListener(CreateSharedCards, "CreateSharedCards"); // creates the shared cards and uses the shuffelr
        AddMessageListener(TurnThisViewOff, "CloseShareWithMeView");
        AddMessageListener(TurnThisViewOff_LogOut, "LOGOUT");
        AddMessageListener(ActivateFloorEditCover, "ActivateFloorEditCover");
        AddMessageListener(SharedWithMeDeleteSharedCards, "SharedWithMeDeleteSharedCards");

    }

    /// <summary>
    /// Each enable hides the floor edit cover; only the ActivateFloorEditCover message shows it
    /// again.
    /// </summary>
    private void OnEnable()
    {
        if (EditFloorCover != null)
        {
            EditFloorCover.SetActive(false);
        }
    }

    /// <summary>
    /// Nothing happens if SharedWithMeView is unassigned. Otherwise this shows a progress popup,
    /// requests the shared data with GetSharedWithMeGlobalResult as its parameter, hides the
    /// workspace cards and switches the base cards into shared-with-me state.
    /// </summary>
    void TurnThisViewOn(string filter, object[] parameters)
    {
        if (SharedWithMeView != null)
        {
            SharedWithMeView.SetActive(true);
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
            SendMessage("ShowPopup", "", "", new object[]{"ProgressBar"});
           
            SendMessage("GetSharedWithMeGlobal", "", "", new object[] { "GetSharedWithMeGlobalResult"} );
            UserData.OnSharedWithMe = true;
            SendMessage("OnOffWorkspaceCards", "", "", new object[] { false });
            SendMessage("BaseCardSetSharedWithMeState", "", "", new object[] { true });
        }
    }

    private void CreateSharedCards(string filter, object[] p)
    {
       //First delete any cards that were created prior, then create new ones
        DeleteSharedCards();   
        
        // A table missing from UserData.UINodes stays null and is skipped during lookup.
        Dictionary<string, NodeModel> folders=null;
        Dictionary<string, NodeModel> projects = null;
        Dictionary<string, NodeModel> floors = null;

        // The old cards are already cleared at this point, so an empty list leaves an empty view
        // that is flagged as empty.
        if(UserData.SharedWithMeUINodes == null || UserData.SharedWithMeUINodes.Count <= 0)
        {
            SendMessage("CardViewIsEmpty", new object[] { true });
            return;
        }
        if (UserData.UINodes.ContainsKey(NodeType.Folder))
            folders = UserData.UINodes[NodeType.Folder];
        if (UserData.UINodes.ContainsKey(NodeType.Project))
            projects = UserData.UINodes[NodeType.Project];
        if (UserData.UINodes.ContainsKey(NodeType.Floor))
            floors = UserData.UINodes[NodeType.Floor];
        List<NodeModel> sharedNodes = new List<NodeModel>();

        foreach (string nodeId in UserData.SharedWithMeUINodes)
        {
            NodeModel node = null;

            // The checks run folder, project, floor and each match overwrites the last, so an id
            // found in both projects and floors resolves to the floor node. Ids found in no table
            // are dropped.
            if (folders != null && folders.ContainsKey(nodeId))
            {
                node = folders[nodeId];
            }
            if (projects != null && projects.ContainsKey(nodeId))
            {
                node = projects[nodeId];
            }
            if (floors != null && floors.ContainsKey(nodeId))
            {
                node = floors[nodeId];
            }

            if (node != null)
            {
                sharedNodes.Add(node);
            }
        }

        // The default order sorts by type first, then by name, then by owner.
        if(sortComparisionTypes == null) // if this list isn't defined - use the default values
        {
            sortComparisionTypes = new List<ComparisionInfo>()
            {
                new ComparisionInfo(ComparisionInfo.Types.Type),
                new ComparisionInfo(ComparisionInfo.Types.Name),
                new ComparisionInfo(ComparisionInfo.Types.Owner),
            };
        }

        var compare = new NodeSorting(sortComparisionTypes);

        if (sharedNodes.Count > 0) //- this is for when the shared with me refresh is sent as well as the intial view for sure.
        {
            sharedNodes.Sort(compare);
        }


        // CardViewIsEmpty false is sent once per card. If every id was dropped, no CardViewIsEmpty
        // message is sent at all.
        foreach (var node in sharedNodes)
        {
            var account = GameObject.Instantiate(SharedCardPrefab, Content);
            account.GetComponent<SharedFileCard>().Init(node);
            SendMessage("CardViewIsEmpty", new object[] { false });
        }

    }

    private void SharedWithMeDeleteSharedCards(string filter, object[] p)
    {
        DeleteSharedCards();
    }

    private void DeleteSharedCards()
    {
        // Destroy takes effect at the end of the frame, so the old cards still count as children
        // of Content while new ones are added in the same call.
        for (int i = Content.childCount - 1; i >= 0; i--)
        {
            Destroy(Content.GetChild(i).gameObject);
        }
    }

    void TurnThisViewOff(string filter, object[] parameters)
    {
        if (SharedWithMeView != null)
        {
            SharedWithMeView.SetActive(false);
            // Closing only deactivates the cards and keeps them. The logout handler below destroys
            // them instead.
            for (int i = Content.childCount - 1; i >= 0; i--)
            {
                Content.GetChild(i).gameObject.SetActive(false);
            }
            UserData.OnSharedWithMe = false;

        }
    }

    void TurnThisViewOff_LogOut(string filter, object[] parameters)
    {
        if (SharedWithMeView != null)
        {
            SharedWithMeView.SetActive(false);
            for (int i = Content.childCount - 1; i >= 0; i--)
            {
                Destroy(Content.GetChild(i).gameObject);
            }
            UserData.OnSharedWithMe = false;
        }
    }

    void ActivateFloorEditCover(string filter, object[] p)
    {
        if (EditFloorCover != null)
        {
            EditFloorCover.SetActive(true);
        }
    }


    //NOTE: Sorts on each individual button click. Refreshes sortComparisionTypes for each time its sorted by name/owner/type
    private void Sort(ComparisionInfo.Types primarySort)
    {
        ComparisionInfo comparisionInfo = null;
        // Does nothing until CreateSharedCards has run, since that fills sortComparisionTypes with
        // all three types.
        if (sortComparisionTypes == null)
        {
            // On a click before any rebuild, nothing is toggled, and the rebuild that follows sets
            // the defaults.
            return;
        }
        int index = sortComparisionTypes.FindIndex(a => a.type == primarySort); //- gets us the index so we can replace it.
        comparisionInfo = sortComparisionTypes[index];
        // ComparisionInfo is a reference type, so this flips the stored entry itself.
        comparisionInfo.isAsc = !comparisionInfo.isAsc; //- toggle between ascending and descending sort
      
        // The chosen type moves to the front and the others keep their order. For example, [Type,
        // Name, Owner] becomes [Owner, Type, Name] after SortByOwner, with Owner's direction
        // flipped.
        sortComparisionTypes.RemoveAt(index); 
        sortComparisionTypes.Insert(0, comparisionInfo); //- replace with new sort.

        SendMessage("SortTypeSet", new object[] { comparisionInfo });
    }
    //functions per-sort option
    public void SortByName()
    {
        // Every SortBy method rebuilds all the cards. CreateSharedCards ignores its null
        // arguments.
        Sort(ComparisionInfo.Types.Name);
        CreateSharedCards(null, null);
    }
    public void SortByType()
    {
        Sort(ComparisionInfo.Types.Type);
        CreateSharedCards(null, null);
    }

    public void SortByOwner()
    {
        Sort(ComparisionInfo.Types.Owner);
        CreateSharedCards(null, null);
    }
}
