/*
 * Keeps a search box and two node-type dropdowns in step with the rest of the UI. User edits send
 * SearchFilter, SearchShowType and SearchReset messages carrying the text and the selected
 * NodeType, while incoming messages reset or show the controls. Two skip flags let a programmatic
 * reset swallow the one change callback it causes instead of sending a search.
 */
using DraraVel.Eventing;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SearchFiltering : MyMonoBehaviour
{
    [SerializeField] private bool iOSUI;
    [SerializeField] TMP_InputField InputSearch;
    [SerializeField] TMP_Dropdown TypeDropdownWorkspace;
    [SerializeField] TMP_Dropdown TypeDropdownSharedWithMe;
    [SerializeField] GameObject ResetButton;
    [SerializeField] GameObject DropdownWorkspace;
    [SerializeField] GameObject DropdownSharedWithMe;
    NodeType CurrentNodeType;

    /// <summary>
    /// When set, the next OnInputChange or OnDropdownChange call is consumed without sending a
    /// message.
    /// </summary>
    bool SkipMessage;
    bool SkipDropdownMessage;
    public void Awake()
    {
        // Hidden at once on the iOS UI layout.
        this.gameObject.SetActive(!iOSUI);
    }
    public void Start()
    {
        CurrentNodeType = NodeType.None;

        ResetButton.SetActive(false);
        Messenger.AddMessageListener(SearchResetAll, "SearchResetAll");
        Messenger.AddMessageListener(SearchDropdown, "SearchDropdown");
        Messenger.AddMessageListener(SearchGetWorkspaceChildren, "SearchGetWorkspaceChildren");
        Messenger.AddMessageListener(SearchGetNodeChildren, "SearchGetNodeChildren");
        Messenger.AddMessageListener(SearchShow, "SearchShow");
    }

    public void SearchDropdown(string filter, object[] p)
    {
        bool value = Messenger.ParseParam<bool>(p, 0);
        DropdownWorkspace.SetActive(value);
        DropdownSharedWithMe.SetActive(!value);
    }

    public void SearchResetAll(string filter, object[] p)
    {
        var value = Messenger.ParseParam<bool>(p, 0);
        // True lets the reset's change callbacks send messages, and false suppresses them. A flag
        // is set only when its control will actually change, since setting an unchanged value
        // raises no change event in TextMeshPro.
        if (value)
        {
            SkipMessage = false;
            SkipDropdownMessage = false;
        }
        else
        {
            SkipMessage = !string.IsNullOrEmpty(InputSearch.text);

            SkipDropdownMessage = TypeDropdownWorkspace.value != 0;
        }


        InputSearch.text = "";
        TypeDropdownWorkspace.value = 0;
        TypeDropdownSharedWithMe.value = 0;

        ResetButton.SetActive(false);
    }

    public void OnInputChange(TMP_InputField input)
    {
        if (SkipMessage)
        {
            SkipMessage = false;
            return;
        }

        Messenger.SendMessage("SearchFilter", "", "", input.text, CurrentNodeType);
        // The reset button shows only while there is text.
        ResetButton.SetActive(!string.IsNullOrEmpty(input.text));
    }

    public void ResetSearch()
    {
        InputSearch.text = "";
        ResetButton.SetActive(false);
        // Only the text is cleared; the dropdown and CurrentNodeType keep their values and go out
        // with the reset.
        Messenger.SendMessage("SearchReset", "", "", CurrentNodeType);
    }

    public void OnDropdownChange(TMP_Dropdown dropDown)
    {
        NodeType type = NodeType.None;

        // Option 0 and any unlisted index mean no type filter; for example, option 2 selects
        // Project.
        switch (dropDown.value)
        {
            case 1:
                type = NodeType.Folder;
                break;
            case 2:
                type = NodeType.Project;
                break;
            case 3:
                type = NodeType.Floor;
                break;
        }

        CurrentNodeType = type;

        if (!SkipDropdownMessage)
        {
            Messenger.SendMessage("SearchShowType", "", "", InputSearch.text, CurrentNodeType);
        }

        // Cleared after every call, so the flag suppresses at most one message.
        SkipDropdownMessage = false;
    }

    public void SearchGetWorkspaceChildren(string filter, object[] p)
    {
        // Clears both flags so the resets below notify listeners, then shows the dropdown's parent
        // container.
        SkipMessage = false;
        SkipDropdownMessage = false;
        InputSearch.text = "";
        ResetButton.SetActive(false);
        TypeDropdownWorkspace.value = 0;
        TypeDropdownWorkspace.transform.parent.gameObject.SetActive(true);
    }

    public void SearchGetNodeChildren(string filter, object[] p)
    {
        var value = Messenger.ParseParam<bool>(p, 0);

        // Same suppression rule as SearchResetAll with false; the parameter only decides whether
        // the dropdown container stays visible.
        SkipMessage = !string.IsNullOrEmpty(InputSearch.text);

        SkipDropdownMessage = TypeDropdownWorkspace.value != 0;

        InputSearch.text = "";
        TypeDropdownWorkspace.value = 0;
        TypeDropdownSharedWithMe.value = 0;

        ResetButton.SetActive(false);
        TypeDropdownWorkspace.transform.parent.gameObject.SetActive(value);
    }

    public void SearchShow(string filter, object[] p)
    {
        var value = Messenger.ParseParam<bool>(p, 0);

        this.gameObject.SetActive(value);
    }
}
