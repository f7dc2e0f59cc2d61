/*
 * Drives a multi-page popup that sets up the user's profile and personal workspace. Start fills in
 * the product welcome text, the language list, the Personal workspace node and any stored user
 * details. It also subscribes to the ActivateFinishButton and ROISelected messages. Field edits
 * write straight to UserData.User, copy the text into the paired popup reached through the
 * UIPopup, and send PatchUser. Page validators and image messages switch NavButtons on and off.
 * OnClick saves the final values, sends the creation and navigation messages and hides the popup.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Bubbles.Popups.Validation;
using UnityEngine;
using Doozy.Runtime.UIManager.Components;
using RestIntegration;
using RestService;
using Bubbles.Helpers;
using static Bubbles_UI.UploadImage;
using Bubbles.Popups.Navigation;
using Bubbles_UI;
using PhoneNumbers;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(UIPopup))]
public class CreateWorkspace : MyMonoBehaviour
{
    [SerializeField]
    private TMP_Text TMP_Welcome;

    [SerializeField]
    private PopupValidation Validation;
    [SerializeField]
    private TMP_InputField FirstName;
    [SerializeField]
    private TMP_InputField LastName;
    [SerializeField]
    private TMP_InputField WorkspaceName;
    [SerializeField]
    private TMP_InputField PhoneNumber;

    [SerializeField]
    private Color AllSetButtonColor;
    [SerializeField]
    private Color AllSetLabelColor;

    [SerializeField]
    private UploadImage UploadImage;
    [SerializeField]
    private TMP_Dropdown LanguageDropdown;
    [SerializeField]
    private GameObject TakePictureButton;

    [SerializeField]
    private PopupButton FinishButton;

    [SerializeField]
    private PopupButton NextButton;
    [SerializeField]
    private GameObject Page3DropdownPanel;
    /// <summary>
    /// Entries 0 and 1 are toggled together with the dropdown panel, so the array needs at least
    /// two.
    /// </summary>
    [SerializeField]
    private GameObject[] Page3BackgroundButtonOverlays;
    /// <summary>
    /// Used by index: 0 and 1 follow the page 1 and page 2 validators, and 2 and 3 swap on page 3
    /// depending on whether WorkspaceImage has a sprite. The array needs at least four entries.
    /// </summary>
    [SerializeField]
    private PopupButton[] NavButtons;
    [SerializeField]
    private Image WorkspaceImage;
    [SerializeField]
    private GameObject EmptyWorkspaceImageIcon;
    [SerializeField]
    private GameObject ClickToSelectTextObject;

    /// <summary>
    /// Indexed by RoleData.GetProductIndex of the build's product key, and only that entry is
    /// switched on.
    /// </summary>
    [SerializeField]
    private GameObject[] FinishedButtons;
    [SerializeField]
    private TMP_Text TMP_FinishedWelcome;

    /// <summary>
    /// The Personal workspace node found in Start. Its Title is edited in place by
    /// OnWorkspaceChanged.
    /// </summary>
    private NodeModel Node;
    /// <summary>
    /// The UIPopup on this object, used to reach the other CreateWorkspace instance so both copies
    /// show the same text.
    /// </summary>
    private UIPopup Sibling;

    public override void Awake()
    {
        base.Awake();

        if (Sibling == null)
        {
            Sibling = GetComponent<UIPopup>();
        }
    }

    public void Start()
    {
        // The placeholder replacement runs only when a welcome label is assigned. In that case
        // TMP_FinishedWelcome and FinishedButtons must be assigned as well.
        if(TMP_Welcome != null)
        {
            string productKey = BuildData.ProductKeyProduct;

            string productName = RoleData.GetProductName(productKey);
            TMP_Welcome.text = TMP_Welcome.text.Replace("{ProductKey}", productName);
            TMP_FinishedWelcome.text = TMP_FinishedWelcome.text.Replace("{ProductKey}", productName);
            FinishedButtons[RoleData.GetProductIndex(productKey)].SetActive(true);
        }
        if (TakePictureButton != null)
        {
            TakePictureButton.SetActive(DeviceHelper.ArePicturesEnabled());
        }

        // Populate Dropdown Options
        LanguageDropdown.options.Clear();
        string currentLanguage = DraraVel.L10N.TextLocalizer.CurrentLanguage;
        int index = 0;
        // Each option shows the dictionary key, and its value is compared with the current
        // language. index tracks the option position so the matching option is selected. If none
        // matches, the dropdown keeps its previous value.
        foreach (var pair in DraraVel.L10N.TextLocalizer.Languages)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(pair.Key);
            LanguageDropdown.options.Add(optionData);

            if (pair.Value == currentLanguage)
            {
                LanguageDropdown.value = index;
            }
            index++;
        }

        // Start needs at least one node of type Personal. If there are several, the last one
        // enumerated is kept.
        foreach (NodeModel aNode in UserData.UINodes[NodeType.Workspace].Values)
        {
            if (aNode.type == "Personal")
            {
                Node = aNode;
            }
        }

        WorkspaceName.text = Node.Title;
        if(Sibling != null)
        {
            Sibling.GetOtherObject<CreateWorkspace>().WorkspaceName.text = Node.Title;
        }
        UploadImage?.Init(Node);
        if(UserData.User != null)
        {
            FirstName.text = UserData.User?.given_name;
            LastName.text = UserData.User?.family_name;
            PhoneNumber.text = UserData.User?.phone_number;
        }

        aja.AddMessageListener(ActivateFinishButton, "ActivateFinishButton");
        aja.AddMessageListener(ImageAddedToWorkspace, "ROISelected");

        // UserData.CurrentWorkspaceNode must already be set when Start runs.
        UserData.CurrentWorkspaceNode.isPatch = true;
        // Sets the page 3 buttons from whether WorkspaceImage already has a sprite.
        UpdatePage3UI();
    }

    /// <summary>
    /// Creates the user record on the first edit if none exists, then sends the whole user object
    /// in a PatchUser message on every change.
    /// </summary>
    public void OnFirstNameChange(TMP_InputField input)
    {
        if(UserData.User == null)
        {
            UserData.User = new UserEntity();
        }

        UserData.User.given_name = input.text;
        if (Sibling != null)
        {
            Sibling.GetOtherObject<CreateWorkspace>().FirstName.text = input.text;
        }
        aja.SendMessage("PatchUser", "", "", UserData.User, "PatchUserResult");
    }

    public void OnLastNameChange(TMP_InputField input)
    {
        if (UserData.User == null)
        {
            UserData.User = new UserEntity();
        }

        UserData.User.family_name = input.text;
        if (Sibling != null)
        {
            Sibling.GetOtherObject<CreateWorkspace>().LastName.text = input.text;
        }
        aja.SendMessage("PatchUser", "", "", UserData.User, "PatchUserResult");
    }

    public void OnPhoneNumberChange(TMP_InputField input)
    {
        if (UserData.User == null)
        {
            UserData.User = new UserEntity();
        }

        // The value is stored in the form GetPhoneNumber returns, and the paired popup shows that
        // normalized form rather than the raw input.
        UserData.User.phone_number = input.text.GetPhoneNumber(true);
        if (Sibling != null)
        {
            Sibling.GetOtherObject<CreateWorkspace>().PhoneNumber.text = UserData.User.phone_number;
        }
        aja.SendMessage("PatchUser", "", "", UserData.User, "PatchUserResult");
    }

    /// <summary>
    /// Only the node title and the mirrored field change here; no PatchUser message is sent.
    /// </summary>
    public void OnWorkspaceChanged(TMP_InputField input)
    {
        if (Node != null)
        {
            Node.Title = input.text;
        }

        if (Sibling != null)
        {
            Sibling.GetOtherObject<CreateWorkspace>().WorkspaceName.text = input.text;
        }
    }

    /// <summary>
    /// Re-reads all three fields instead of relying on the change handlers, marks the user
    /// initialized and stores the record before patching. UserData.User must already exist here,
    /// because unlike the change handlers this method does not create it.
    /// </summary>
    public void OnClick()
    {
        aja.SendMessage("CardFactoryWorkspaceCreate");

        aja.SendMessage("NavUIInit");

        UserData.User.given_name = FirstName.text;
        UserData.User.family_name = LastName.text;
        UserData.User.phone_number = PhoneNumber.text.GetPhoneNumber(true);
        UserData.User.isInitialized = true;
        UserData.SetUserRecord();

        aja.SendMessage("PatchUser", "", "", UserData.User, "PatchUserResult");

        PopupHide();

        // AccountSetupCompleted is sent only when RoleData.IsProduct reports the default product
        // key.
        if (RoleData.IsProduct(BuildData.ProductKey_DefaultUUID))
        {
            aja.SendMessage("AccountSetupCompleted", "");
        }
    }

    public void TakePicture()
    {
        // The square cropper type is set before the camera flow starts.
        aja.SendMessageImmediate("SetCropperType", CropperType.Square);
        UploadImage.TakePicture();
    }

    public void UploadPhoto()
    {
        aja.SendMessageImmediate("SetCropperType", CropperType.Square);
        UploadImage.RequestGallery();
        // The image step is marked as uploaded right after the gallery request, before any image
        // has been returned.
        Validation.ImageUploaded();
        Validation.Validate();
    }
    public void ImageUrl()
    {
        aja.SendMessageImmediate("SetCropperType", CropperType.Square);
        aja.SendMessage("ShowPopup", "ImageURL");
    }

    private void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

    public void ChangeLanguageToggle(TMP_Dropdown dropdown)
    {
        // The selected option text is the key into Languages. The language changes only when the
        // mapped value differs from the current one.
        string LanguageString = dropdown.options[dropdown.value].text;
        dropdown.captionText.text = LanguageString;

        if (DraraVel.L10N.TextLocalizer.CurrentLanguage != DraraVel.L10N.TextLocalizer.Languages[LanguageString])
        {
            aja.SendMessageImmediate("ChangeLanguage", DraraVel.L10N.TextLocalizer.Languages[LanguageString]);
            Debug.Log("Changed language to " + LanguageString);
        }
    }

    /// <summary>
    /// Expects a bool as the first parameter. With no parameters nothing changes, and a non-bool
    /// first parameter makes the cast throw.
    /// </summary>
    public void ActivateFinishButton(string filter = null, params object[] p)
    {
        if (p != null && p.Length != 0)
        {
            if ((bool)p[0])
            {
                FinishButton.Activate();
            }
            else
            {
                FinishButton.Deactivate();
            }

        }
    }

    /// <summary>
    /// Each call flips the panel and both overlays, so two calls restore the original state.
    /// </summary>
    public void Page3DropdownActivation()
    {
        Page3DropdownPanel.SetActive(!Page3DropdownPanel.activeSelf);
        Page3BackgroundButtonOverlays[0].SetActive(!Page3BackgroundButtonOverlays[0].activeSelf);
        Page3BackgroundButtonOverlays[1].SetActive(!Page3BackgroundButtonOverlays[1].activeSelf);
    }

    private void ImageAddedToWorkspace(string filter = null, params object[] p)
    {
        StartCoroutine(Page3ImageAdded());
    }

    /// <summary>
    /// Checks every frame until the cropped image lands in WorkspaceImage. It then shows the
    /// image-set state of page 3 and makes the image fully opaque.
    /// </summary>
    private IEnumerator Page3ImageAdded()
    {
        yield return new WaitWhile(() => WorkspaceImage.sprite == null);
        NavButtons[3].gameObject.SetActive(true);
        NavButtons[2].gameObject.SetActive(false);
        Page3BackgroundButtonOverlays[0].gameObject.SetActive(false);
        Page3BackgroundButtonOverlays[1].gameObject.SetActive(false);
        EmptyWorkspaceImageIcon.SetActive(false);
        Page3DropdownPanel.SetActive(false);
        ClickToSelectTextObject.SetActive(true);
        WorkspaceImage.color = new Color32(255, 255, 255, 255);
    }

    /// <summary>
    /// Mirror of Page3ImageAdded: it waits until the sprite is cleared, then restores the
    /// empty-image state, but leaves the image color as it is.
    /// </summary>
    private IEnumerator Page3ImageRemoved()
    {
        yield return new WaitWhile(() => WorkspaceImage.sprite != null);
        NavButtons[3].gameObject.SetActive(false);
        NavButtons[2].gameObject.SetActive(true);
        Page3BackgroundButtonOverlays[0].gameObject.SetActive(false);
        Page3BackgroundButtonOverlays[1].gameObject.SetActive(false);
        EmptyWorkspaceImageIcon.SetActive(true);
        Page3DropdownPanel.SetActive(false);
        ClickToSelectTextObject.SetActive(true);
    }

    /// <summary>
    /// Applies the same button split as the image coroutines, but at once and without waiting.
    /// </summary>
    private void UpdatePage3UI()
    {
        if(WorkspaceImage.sprite == null)
        {
            NavButtons[3].gameObject.SetActive(false);
            NavButtons[2].gameObject.SetActive(true);
            EmptyWorkspaceImageIcon.SetActive(true);
        }
        else
        {
            NavButtons[3].gameObject.SetActive(true);
            NavButtons[2].gameObject.SetActive(false);
            EmptyWorkspaceImageIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Page 1 needs both names to be non-empty, and whitespace counts as filled.
    /// </summary>
    public void Page1Validator()
    {
        if(FirstName.text == "" || LastName.text == "")
        {
            NavButtons[0].Deactivate();
        }
        else
        {
            NavButtons[0].Activate();
        }
    }

    /// <summary>
    /// Page 2 needs a non-empty workspace name.
    /// </summary>
    public void Page2Validator()
    {
        if (WorkspaceName.text == "")
        {
            NavButtons[1].Deactivate();
        }
        else
        {
            NavButtons[1].Activate();
        }
    }
}
