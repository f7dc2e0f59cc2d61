/*
 * Drives the task filter popup: an assignee dropdown plus dropdowns for a flag, priority and
 * status, a toggle that enables filtering, and a mode toggle that slides the task list in or out.
 * Start registers message listeners, builds the assignee options from the current floor's members,
 * restores the dropdown values from PlayerPrefs and sends the first filter request. Each dropdown
 * change updates Assignees or one slot of Filters, saves the settings and sends both lists in
 * "OnTaskFilterShowSITasks". CreateTasks receives a task dictionary and replaces the task prefabs
 * under Content.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using BubblesPermissions;
using RestIntegration;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using TaskTracker;
using System;

public class TasksFilterPopup : MyMonoBehaviour
{
    // UI elements of the task filter UI.
    [SerializeField] RectTransform ToolBarFrame;
    [SerializeField] float FrameHeight;
    [SerializeField] float ShowYPosition;
    [SerializeField] float StepTime;
    [SerializeField] float HideYPosition; 
    [SerializeField] RectTransform ModeSelection;
    [SerializeField] TextMeshProUGUI MapView;
    [SerializeField] Image MapImage;
    [SerializeField] TextMeshProUGUI ListView;
    [SerializeField] Image ListImage;
    [SerializeField] float ModeSelectionLeftPosition;
    [SerializeField] float ModeSelectionRightPosition;
    [SerializeField] RectTransform ShowSelection;
    [SerializeField] TextMeshProUGUI ShowAssetsWithTasks;
    [SerializeField] TextMeshProUGUI ShowAll;
    [SerializeField] RectTransform TaskList;
    [SerializeField] float ShowTaskListYPosition;
    [SerializeField] float HideTaskListYPosition;
    [SerializeField] Toggle ToggleMode;
    [SerializeField] Toggle ToggleShowing;
    [SerializeField] TMP_Dropdown[] Dropdowns;
    [SerializeField] GameObject[] DisabledDropdowns;
    [SerializeField] bool DeletePrefs;
    [SerializeField] GameObject TaskPrefab;
    [SerializeField] Transform Content;
    [SerializeField] Sprite AssigneeAllSprite;
    [SerializeField] Image AssigneeUserImage;
    [SerializeField] TextMeshProUGUI AssigneeUserInitials;

    // Node management.
    public Dictionary<string, NodeMember> Members;

    // Filter selections
    List<string> Assignees;
    /// <summary>
    /// Three filter slots: 0 from dropdown 1 ("True" or empty), 1 a priority id from dropdown 2, 2
    /// a status id from dropdown 3; empty means no filter.
    /// </summary>
    List<string> Filters;
    /// <summary>
    /// Combined with the user id into FilterKey, so each user keeps separate settings.
    /// </summary>
    string FilterPrefKey = "FendaTo_TaskFilter";
    string FilterKey = "";
    /// <summary>
    /// False until ReadFilterPrefs has applied the saved values; OnShowWithTasks only saves once it
    /// is true.
    /// </summary>
    bool Ready;

    void Start()
    {
        // Reset basic layout of the frame.
        ToolBarFrame.anchoredPosition = new Vector2(0, -311);

        // Initialise tweening.
        DOTween.Init();

        // Reset here so toggle callbacks fired before the saved settings are read do not save over
        // them.
        Ready = false;

        // Register message listeners.
        aja.AddMessageListener(OnTaskFilterHideUp, "OnTaskFilterHideUp");
        aja.AddMessageListener(CreateTasks, "CreateTasks");
        aja.AddMessageListener(FilterTaskUpdate, "FilterTaskUpdate");
        aja.AddMessageListener(FilterTasksSetToShowAllTasks, "FilterTasksSetToShowAllTasks");
        aja.AddMessageListener(SetShowListOff, "SetShowListOff");

        // UserData.User must be set before this popup starts.
        FilterKey = UserData.User.id + "_" + FilterPrefKey;

        // Inspector option to start from defaults: the key is removed before ReadFilterPrefs,
        // which then writes a fresh string.
        if (DeletePrefs)
        {
            PlayerPrefs.DeleteKey(FilterKey);
        }

        Assignees = new List<string>();

        Filters = new List<string>();
        Filters.Add("");
        Filters.Add("");
        Filters.Add("");

        // Options must exist before ReadFilterPrefs sets dropdown 0's value, since GetMemberIds
        // maps that value onto Members.
        CreateDropdownOptions();
        ReadFilterPrefs();

        FilterTasks();
    }

    /// <summary>
    /// Runs once: turns the avatar image on after the first frame and disables itself.
    /// </summary>
    void Update()
    {
        AssigneeUserImage.enabled = true;
        enabled = false;
    }

    void OnShowDown()
    {
        // Tweens the frame to its shown height over StepTime seconds.
        ToolBarFrame.DOMoveY(ShowYPosition, StepTime);
    }

    void OnTaskFilterHideUp(string filter, object[] p)
    {
        OnClose();
    }

    void OnClose()
    {
        // Asks the popup handler to hide the popup named "TasksFilter".
        aja.SendMessage("HidePopup", "", "", new object[] { "TasksFilter" });
    }

    void CreateDropdownOptions()
    {
        List<string> definedTasksNames = new List<string> { "All" };

        Members = new Dictionary<string, NodeMember>();
        // Duplicate user ids keep the first member; option order is "All" followed by Members in
        // enumeration order, which GetMemberIds relies on.
        for (int i = 0; i < UserData.CurrentFloorNode.Members.Length; i++)
        {
            NodeMember member = UserData.CurrentFloorNode.Members[i];
            if (!Members.ContainsKey(member.UserID))
            {
                Members.Add(member.UserID, member);
            }
        }

        List<TMP_Dropdown.OptionData> assignedTo = CreateAssignedToOptions(Members);

        Dropdowns[0].ClearOptions();
        Dropdowns[0].AddOptions(assignedTo);
    }

    List<TMP_Dropdown.OptionData> CreateAssignedToOptions(Dictionary<string, NodeMember> members)
    {
        List<TMP_Dropdown.OptionData> opts = new List<TMP_Dropdown.OptionData>();
        var optionAll = new TMP_Dropdown.OptionData("All", AssigneeAllSprite, Color.white);

        opts.Add(optionAll);
        foreach (var member in members)
        {
            TMP_Dropdown.OptionData option = CreateAssignedToOption(member.Value);
            opts.Add(option);
        }

        return opts;
    }

    TMP_Dropdown.OptionData CreateAssignedToOption(NodeMember member)
    {
        // The option image is whatever TextureManager returns for the user id; GetMemberIds checks
        // it for null and then draws initials instead.
        var avatarNoInitials = TextureManager.Read(member.UserID);
        return new TMP_Dropdown.OptionData(member.UserNameFirst + " " + member.UserNameLast, avatarNoInitials, Color.white);
    }

    /// <summary>
    /// Index 0 selects every member id; index n selects the member at position n-1, one less
    /// because "All" takes option 0. Example: with members X and Y, index 2 gives only Y's id.
    /// </summary>
    void GetMemberIds(int index)
    {
        Assignees.Clear();
        AssigneeUserInitials.gameObject.SetActive(false);
        AssigneeUserImage.color = Color.white;


        if (index == 0)
        {
            for (int i = 0; i < Members.Count; i++)
            {
                Assignees.Add(Members.ElementAt(i).Key);
            }
        }
        else
        {
            Assignees.Add(Members.ElementAt(index - 1).Key);
        }

        if (index > 0)
        {
            AssigneeUserImage.color = Color.white;
            AssigneeUserInitials.gameObject.SetActive(false);
            // Without an avatar the selected member gets a tinted background from their hex color
            // and their two initials, in a text color chosen from the sum of the background's red,
            // green and blue.
            if (Dropdowns[0].options[index].image == null)
            {
                var selectedMember = Members.ElementAt(index - 1).Value;

                var selectedMemberIntialsColor = ColoredStringHelper.ParseHexToRGB(selectedMember.BackgroundColor);
                Color selectedMemberInitialsBgColor = new Color(selectedMemberIntialsColor.x, selectedMemberIntialsColor.y, selectedMemberIntialsColor.z);

                var selectedMemberIntialsRGBColor = Encode.GetTextColor((selectedMemberInitialsBgColor.r + selectedMemberInitialsBgColor.g + selectedMemberInitialsBgColor.b));

                AssigneeUserImage.color = selectedMemberInitialsBgColor;
                AssigneeUserImage.enabled = true;
                AssigneeUserInitials.gameObject.SetActive(true);
                AssigneeUserInitials.color = selectedMemberIntialsRGBColor;
                AssigneeUserInitials.text = selectedMember.UserNameFirst.FirstLetter() + selectedMember.UserNameLast.FirstLetter(); ;
            }
        }
    }

    void ReadFilterPrefs()
    {
        // Stored format is "toggle,d0,d1,…", e.g. "True,0,2,1,0" for four dropdowns; with nothing
        // stored the current state is written first so parsing always has data.
        string testString = PlayerPrefs.GetString(FilterKey, "");

        if (string.IsNullOrEmpty(testString))
        {
            testString = WriteFilterPrefs();
        }

        int idx = 0;

        string[] settings = testString.Split(",");

        // Skips the toggle field; dropdown i reads field i+1, so the string needs Dropdowns.Length
        // + 1 fields or indexing fails.
        idx++;

        for (int i = 0; i < Dropdowns.Length; i++)
        {
            Dropdowns[i].SetValueWithoutNotify(int.Parse(settings[idx++]));
            // Rebuilds the filter state for each restored value without saving or sending a
            // request; Start sends the single request afterwards.
            OnDropdownChange(i, false);
        }

        Ready = true;
    }

    string WriteFilterPrefs()
    {
        string testString = $"{ToggleShowing.isOn},";

        for (int i = 0; i < Dropdowns.Length; i++)
        {
            // Every value but the last is followed by a comma, so no trailing separator is
            // written.
            testString += $"{(i < Dropdowns.Length - 1 ? $"{Dropdowns[i].value}," : $"{Dropdowns[i].value}")}";
        }

        PlayerPrefs.SetString(FilterKey, testString);

        return testString;
    }

    /// <summary>
    /// UI entry point: always saves and refreshes the task list.
    /// </summary>
    public void OnDropdownChange(int index)
    {
        OnDropdownChange(index, true);
    }

    public void OnDropdownChange(int index, bool sendFilter)
    {
        int EventValue = Dropdowns[index].value;
        // The dropdown index selects which state to change; option 0 on dropdowns 1 to 3 clears
        // that filter.
        switch (index)
        {
            case 0:
                GetMemberIds(EventValue);
                break;
            case 1:
                Filters[0] = EventValue == 0 ? "" : "True";
                break;
            case 2:
                // Priority and status are looked up by the caption text shown, and the first item
                // of the result is stored.
                Filters[1] = EventValue == 0 ? "" : TaskTrackerModel.TaskPriorityLookUpByName(Dropdowns[2].captionText.text).Item1;
                break;
            case 3:
                Filters[2] = EventValue == 0 ? "" : TaskTrackerModel.TaskStatusLookUpByName(Dropdowns[3].captionText.text).Item1;
                break;
        }

        if(sendFilter == true)
        {
            WriteFilterPrefs();
            FilterTasks();
        }        
    }

    /// <summary>
    /// On means map view: the list slides away and map controls, click detection and mouse zoom are
    /// re-enabled. Off shows the list and locks them.
    /// </summary>
    public void OnModeChange(Toggle toggle)
    {
        if (toggle.isOn)
        {
            // Switch to map mode
            TaskList.DOLocalMoveY(HideTaskListYPosition, StepTime); 
            aja.SendMessage("SlidingToggleInteractable", "Showing", "", new object[] { true });

            aja.SendMessage("ToggleClickDetector", "", "", new object[] { true });
            FendaTo.Framework.PopupManager.NoMouseZoom = false;
            aja.SendMessage("CONTROL_LOCKOUT", "", "", new object[] { false });

        }
        else
        {
            // Switch to list mode
            TaskList.DOLocalMoveY(ShowTaskListYPosition, StepTime); 
            aja.SendMessage("SlidingToggleInteractable", "Showing", "", new object[] { false });

            aja.SendMessage("ToggleClickDetector", "", "", new object[] { false });
            FendaTo.Framework.PopupManager.NoMouseZoom = true;
            aja.SendMessage("CONTROL_LOCKOUT", "", "", new object[] { true });
        }
    }

    public void FilterTasksSetToShowAllTasks(string filter, object[] p)
    {
        ToggleShowing.isOn = false;
    }

    /// <summary>
    /// A request is only sent while filtering is on, and the dropdowns are usable only then. The
    /// final message asks for bubbles to be shown when filtering is off.
    /// </summary>
    public void OnShowWithTasks(Toggle toggle)
    {
        if (ToggleShowing.isOn)
        {
            FilterTasks();
        }

        for (int i = 0; i < Dropdowns.Length; i++)
        {
            Dropdowns[i].interactable = ToggleShowing.isOn;
        }

        // Skips saving during Start, before the stored settings have been applied.
        if(Ready)
        {
            WriteFilterPrefs();
        }
        
        aja.SendMessage("ToggleShowBubbles", new object[] { (ToggleShowing.isOn != true) });

        Ready = true;
    }

    private void FilterTaskUpdate(string filter, object p)
    {
        FilterTasks();
    }

    void FilterTasks()
    {
        // Send task request
        aja.SendMessage("OnTaskFilterShowSITasks", "", "", new object[] { Assignees, Filters });
    }

    public void CreateTasks(string filter, object[] p)
    {
        // Clears the previous rows first; parameter 0 must be a dictionary of tasks by key.
        DeleteTasks();
        Dictionary<string, TaskModelGet> Tasks = aja.ParseParam<Dictionary<string, TaskModelGet>>(p, 0);

        foreach (var kvp in Tasks)
        {
            CreateTask(kvp.Value);
        }
    }

    void CreateTask(TaskModelGet task)
    {
        GameObject TaskComponent = Instantiate(TaskPrefab, Content);
        TaskComponent.GetComponent<TaskTrackerTask>().Init(task);
    }

    public void DeleteTasks()
    {
        // Destroy is deferred to the end of the frame, so children stay counted during the loop;
        // walking backwards keeps indices valid either way.
        for (int i = Content.childCount - 1; i >= 0; i--)
        {
            Destroy(Content.GetChild(i).gameObject);
        }
    }

    public void SetShowListOff(string filter, object[] p)
    {
        // OnModeChange is called directly because setting isOn to its current value raises no
        // change event.
        ToggleMode.isOn = true;
        OnModeChange(ToggleMode);
    }
}
