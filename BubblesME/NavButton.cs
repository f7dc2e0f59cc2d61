/*
 * Drives one breadcrumb-style navigation button for a workspace, folder or project node, or a
 * separate entry that offers to add a workspace. Init binds the node, sets the localized label and
 * the image, and subscribes to image-update and return-to-workspace messages. A click broadcasts
 * "NavButtonActivated" immediately. Every listening button handles that broadcast: the sender
 * expands with its label and highlight, and the others collapse under a dim overlay. Expand and
 * Collapse are coroutines that wait across frames between layout rebuilds. Callback handlers read
 * comma-separated PassThruData and change the title or image only when the node UuId matches.
 */
using System.Collections;
using System.Collections.Generic;
using PhoneNumbers;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using TMPro;
using DraraVel.L10N;
using RestSharp.Extensions;
using RestIntegration;

public class NavButton : MyMonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI TMP_Name;
    string ThisButtonFolderId = "";
    /// <summary>
    /// When set, this button is the add-workspace entry. Awake skips the activation listener,
    /// OnButtonActivated ignores broadcasts, and a click opens the "ProWorkspace" popup instead of
    /// navigating.
    /// </summary>
    [SerializeField]
    bool AddNavButton;
    private NavBar Bar;
    /// <summary>
    /// SelectButton writes this value before starting a coroutine, and it is applied to the dim
    /// overlay only at the end of Expand or Collapse, after the frame waits.
    /// </summary>
    private bool HighLightDimState = true;  //When this bool is TRUE the dim state is On

    [SerializeField]
    Image UserImage;
    [SerializeField]
    Image DefaultImage;

    [SerializeField] TextMeshProUGUI DefaultText;

    [SerializeField]
    Image ButtonDimImage;

    [SerializeField]
    Image HilightImage;

    [SerializeField]
    GameObject ButtonRightArrow;

    List<char> ButtonTextCharacters = new List<char>();

    string CachedButtonText = "";

    public NodeModel Node;

    private bool NoClick = false;

    private bool ExitToProjectView = false;

    /// <summary>
    /// Only workspace nodes fetch this component in Init, so it stays null for folders and projects
    /// and UpdateNavButton has to check it before syncing.
    /// </summary>
    NodeSync ThisButtonSync;

    [SerializeField] ChatChannelSubscriber ChannelSubscriber;

    #region Event listeners
    /// <summary>
    /// The add-workspace entry never subscribes to activation broadcasts, so selecting other
    /// buttons does not change its look. The hierarchy arrow starts hidden until Init calls
    /// ShowHierarchyMarker.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        if (!AddNavButton)
        {
            AddMessageListener(OnButtonActivated, "NavButtonActivated");
        }
        if (ButtonRightArrow != null)
            ButtonRightArrow.SetActive(false);
    }

    /// <summary>
    /// Handles the broadcast that ActivateButton sends. For example, with buttons A, B and C and B
    /// clicked, B gets SelectButton(true, false) and expands without dim, while A and C get
    /// SelectButton(false, true) and collapse with the dim overlay on.
    /// </summary>
    void OnButtonActivated(string eventName, params object[] eventParams)
    {
        NavButton tmpButton = eventParams.ParseParam<NavButton>(0); //this is the currently selected sender
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // button destroyed while still subscribed ignores the message.
        if (this != null)
        {
            if (!AddNavButton)
            {
                if (tmpButton != null)
                {
                    bool isSelectedTurnOn = (this == tmpButton); //TRUE when the sender and the current button are the same, set to ON APPEAR
                    SelectButton(isSelectedTurnOn, !isSelectedTurnOn);   //if the sender and the current button are the same (is this button ON?), set to ON which is appear
                }

            }
        }
    }
    #endregion

    /// <summary>
    /// Stores the raw text in CachedButtonText but shows the localized form. A null or empty text
    /// leaves the current label unchanged, and so does a missing label component.
    /// </summary>
    public void SetButtonText(string buttonText)
    {
        if (TMP_Name != null)
        {
            if (!string.IsNullOrEmpty(buttonText))
            {
                char[] charsToAdd = buttonText.ToCharArray();

                ButtonTextCharacters.AddRange(charsToAdd);

                CachedButtonText = buttonText;
                TMP_Name.text = TextLocalizer.LocalizeString(buttonText);
            }
        }
    }

    /// <summary>
    /// The label and highlight start hidden, so a fresh button looks collapsed until an activation
    /// broadcast expands it. Workspace buttons also need a NodeSync component on the same object,
    /// because GetComponent would return null and the Init call on the next line would throw.
    /// </summary>
    public void Init(NodeModel node, NavBar bar, bool showHierarchyMarker)
    {
        if (TMP_Name != null)
        {
            TMP_Name.gameObject.SetActive(false);
        }
        if (HilightImage != null)
        {
            HilightImage.enabled = false;
        }

        this.Bar = bar;
        this.Node = node;
        NoClick = false;
        ExitToProjectView = !(this.Node.Type == NodeType.Workspace);

        SetButtonText(Node.Title);
        if (node.Type == NodeType.Workspace)
        {
            ThisButtonSync = GetComponent<NodeSync>();
            ThisButtonSync.Init(Node);
        }
        UpdateSprite();
        ShowHierarchyMarker(showHierarchyMarker);

        SendMessage("NodeImageUpdated,");

        // UpdateSprite filters on the node's UuId, so images published for other nodes are
        // ignored. TransitionBackToWorkspace acts only on workspace buttons.
        AddMessageListener(UpdateSprite, filter: "NodeImageUpdated");
        AddMessageListener(TransitionBackToWorkspace, filter: "WorkspaceSelectedFromNavMenu");

        if (Node.Type == NodeType.Workspace)
        {
            this.SendMessage("ChatChannelSubscriberInit", eventParams: Node);
        }
    }

    /// <summary>
    /// Lighter than Init: it refreshes only the node, label and image, with no listeners, sync or
    /// highlight reset, so it is safe to repeat on every sync.
    /// </summary>
    public void InitSync(NodeModel node)
    {
        Node = node;
        SetButtonText(Node.Title);
        UpdateSprite();
    }

    public void ShowHierarchyMarker(bool show = true)
    {
        ButtonRightArrow.SetActive(show);
    }

    /// <summary>
    /// Replays a normal click on the workspace button. This runs the same path as a user tap,
    /// including the check for an open floor view.
    /// </summary>
    public void TransitionBackToWorkspace(string filter, params object[] parameters)
    {
        if (Node.Type == NodeType.Workspace)
        {
            OnClick();
        }
    }

    /// <summary>
    /// All navigating node types send "NavButtonClick" with this button and then broadcast
    /// activation, so the selection look updates at once. Node types outside the three handled ones
    /// do nothing.
    /// </summary>
    public void OnClick()
    {
        // Runs before the NoClick check, so the competition view is closed even when the click
        // itself is ignored.
        CloseCompetition();
        if (!NoClick)
        {
            if (AddNavButton == false)
            {
                // While a floor view exists, a click only exits that view and returns before any
                // navigation message or activation is sent.
                if (Bubbles_ME.FloorManager.Instance != null)
                {
                    Bubbles_ME.FloorManager.Instance.ButtonExit();
                    return;
                }
                if (Node.Type == NodeType.Workspace)
                {
                    SendMessage("NavButtonClick", this);
                    ActivateButton(true);
                }
                else if (Node.Type == NodeType.Folder)
                {
                    SendMessage("NavButtonClick", this);
                    ActivateButton(true);
                }
                else if (Node.Type == NodeType.Project)
                {
                    SendMessage("NavButtonClick", this);
                    ActivateButton(true);
                }
            }
            else
            {
                SendMessage("ShowPopup", "ProWorkspace");
                SendMessage("");
            }
        }
    }

    /// <summary>
    /// Uses the immediate send so every button restyles before OnClick returns. The isActivated
    /// flag travels with the message, but OnButtonActivated reads only the first parameter.
    /// </summary>
    public void ActivateButton(bool isActivated = true)
    {
        SendMessageImmediate("NavButtonActivated", this, isActivated);
    }

    #region Button Transitions

    /// <summary>
    /// Coroutines cannot start on an inactive object, so a hidden button keeps its old expanded or
    /// collapsed look until it is activated again.
    /// </summary>
    protected void SelectButton(bool isSelected = true, bool highlightDimState = false)
    {
        if (this.gameObject != null)
        {
            if (this.gameObject.activeInHierarchy)
            {
                if (isSelected)    //When Expand is passed in, show everything and highlight it, if not then hide text and unhighlight it
                {
                    HighLightDimState = highlightDimState;
                    StartCoroutine(Expand());
                }
                else
                {
                    HighLightDimState = highlightDimState;
                    StartCoroutine(Collapse());
                }
            }
        }
    }

    public void SetSelectedInactive()
    {
        this.SelectButton(false);
    }

    /// <summary>
    /// While a floor node is current, workspace and folder buttons stop before any visual change,
    /// so only project buttons expand in that state.
    /// </summary>
    public IEnumerator Expand()
    {
        if (UserData.CurrentFloorNode != null)
        {
            if (Node.Type == NodeType.Workspace || Node.Type == NodeType.Folder)
            {
                yield break;
            }
        }
        // Show Button Text On Right Side
        TMP_Name.gameObject.SetActive(true);
        HilightImage.enabled = true;
        // Each frame wait lets the newly shown label and highlight settle before the parent layout
        // is rebuilt. The rebuild is repeated at the end so the width change from the label is
        // taken into the scroll content.
        yield return new WaitForEndOfFrame();

        RectTransform rectTransform = gameObject.transform.parent.GetComponent<RectTransform>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        yield return new WaitForEndOfFrame();

        // Unity's overloaded bool operator makes this false when HScrollBar is missing or
        // destroyed.
        if (Bar.HScrollBar)
        {
            Bar.HScrollBar.transform.parent.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Clamped;
        }
        yield return new WaitForEndOfFrame();

        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

        SetHighlight(true);

        SetDimOverlay(HighLightDimState);
    }

    /// <summary>
    /// Mirrors Expand but has no floor-node early exit. Collapsing always hides the label, even for
    /// workspace and folder buttons.
    /// </summary>
    public IEnumerator Collapse()
    {
        if (TMP_Name != null)
        {
            TMP_Name.gameObject.SetActive(false);
        }
        HilightImage.enabled = false;
        yield return new WaitForEndOfFrame();

        RectTransform rectTransform = gameObject.transform.parent.GetComponent<RectTransform>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        yield return new WaitForEndOfFrame();

        if (Bar.HScrollBar)
        {
            Bar.HScrollBar.transform.parent.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Clamped;
        }
        yield return new WaitForEndOfFrame();

        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

        SetHighlight(false);

        SetDimOverlay(HighLightDimState);
    }


    /// <summary>
    /// PassThruData is read as "imageUuid,nodeUuid". For example, "img7,n42" on the button for node
    /// n42 sets ImageUUID to "img7", makes that node the current workspace, and reloads the sprite.
    /// </summary>
    public void GetNodeImage()
    {
        if (Node != null)
        {
            string[] data = this.CallbackObject.PassThruData.Split(',');
            if (Node.UuId == data[1])
            {
                Node.ImageUUID = data[0];
                UserData.CurrentWorkspaceNode = Node;
                UpdateSprite();
            }

        }
    }

    public void SetNodeImage()
    {
        string[] data = this.CallbackObject.PassThruData.Split(',');
    }

    public void Dim()
    {
        ButtonDimImage.enabled = true;
    }

    public void SetHighlight(bool isHighlighted)
    {
        HilightImage.enabled = isHighlighted;
    }

    //When DimState is set to be open
    public void SetDimOverlay(bool isDimmed)
    {
        ButtonDimImage.enabled = isDimmed;
    }

    /// <summary>
    /// Updates the label, the one-letter fallback text and Node.Title, then pushes the change
    /// through NodeSync when present. An empty name would make Substring(0, 1) throw. After the
    /// parent layout rebuild, the button is expanded with no dim.
    /// </summary>
    public void UpdateNavButton(string name)
    {
        string oldButtonName = Node.Title;
        SetButtonText(name);
        DefaultText.text = name.Substring(0, 1);
        Node.Title = name;
        if (ThisButtonSync != null)
            ThisButtonSync.UpdateNodeData();
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.transform.parent.GetComponent<RectTransform>());
        SelectButton(true);
    }
    #endregion

    /// <summary>
    /// Message-bus overload. The first parameter is cast to NodeModel, so any other payload type
    /// throws, and only a matching UuId triggers a reload.
    /// </summary>
    public void UpdateSprite(string filter, params object[] parameters)
    {
        //Sometimes parameters can be null, just return. =[
        if ((parameters == null) || (parameters.Length == 0))
            return;

        if (((NodeModel)parameters[0]).UuId != Node.UuId)
            return;

        UpdateSprite();
    }

    /// <summary>
    /// Async void, so callers cannot await the load, and any exception after the await is not
    /// returned to them. A found image is always shown on UserImage, with the aspect helper applied
    /// afterwards.
    /// </summary>
    public async void UpdateSprite()
    {
        Sprite sprite = await Node.GetImage();

        if (sprite == null)
        {
            switch (Node.Type)
            {
                case NodeType.Workspace:
                    UserImage.gameObject.SetActive(false);
                    DefaultImage.gameObject.SetActive(true);
                    // With no image, a workspace shows a tile in its background color, labelled
                    // with the first letter of the user's given name upper-cased. That name must
                    // be non-empty, or Substring throws.
                    Vector3 dataColor = ColoredStringHelper.ParseHexToRGB(Node.BackgroundColor);
                    DefaultImage.color = new Color(dataColor.x, dataColor.y, dataColor.z);

                    // The sum of the three channels ranges from 0 to 3. For example, pure red
                    // gives 1 + 0 + 0 = 1, and that value is what picks the label color.
                    float color = (DefaultImage.color.r) + (DefaultImage.color.g) + (DefaultImage.color.b);
                    DefaultText.text = UserData.User.given_name.Substring(0, 1).ToUpper();
                    DefaultText.color = Encode.GetTextColor(color);
                    return;
                case NodeType.Project:
                case NodeType.Folder:
                    // Project and folder fall back to a default texture by type. Any other type
                    // keeps a null sprite and still takes the UserImage path below.
                    sprite = TextureManager.ReadDefault(Node.Type);
                    break;
            }

        }

        UserImage.gameObject.SetActive(true);
        DefaultImage.gameObject.SetActive(false);
        UserImage.sprite = sprite;
        AspectRatioHelper.SetAspectRatioHelper(this.UserImage.gameObject);
    }

    #region Start/Stop Editing Title

    public void EditSetTitle()
    {
        // PassThruData is expected as "nodeUuid,newTitle"; only the first comma separates the
        // fields, so the title may contain commas.
        string[] data = this.CallbackObject.PassThruData.Split(new[] { ',' }, 2);
        // Only the button whose node matches the UuId renames itself; every other button ignores
        // the callback.
        if (data[0] == Node.UuId)
        {
            UpdateNavButton(data[1]);
        }
    }

    /// <summary>
    /// The callback's popup object is cast to NodeModel. On a UuId match the button adopts that
    /// instance and refreshes its label and image.
    /// </summary>
    public void SyncNode()
    {
        NodeModel n = ((NodeModel)this.CallbackObject.TheUIPopup);
        if (n.UuId == Node.UuId)
        {
            Node = n;
            InitSync(Node);
        }
    }
    #endregion

    /// <summary>
    /// Runs on every click and asks the nav bar and the competition panel to close.
    /// </summary>
    private void CloseCompetition()
    {
        NavBar.Instance.ClosingCompetitions();
        SendMessage("CloseCompetitionViewPanel");
    }
}
