/*
 * Second page of the create-project popup, where an image is chosen for the new project. Start
 * takes the node waiting in UserData.CurrentNode, clears that slot, and hands the node to
 * UploadImage. The camera, upload and URL actions set the cropper to the card type before
 * delegating to UploadImage. Image updates and closed sub-popups reactivate the popup button.
 * Escape and Return act as Back and Done only after page 1 has reported done.
 */
using Bubbles.Helpers;
using RestIntegration;
using UnityEngine;
using TMPro;
using Bubbles_UI;
using Bubbles.Popups.Navigation;

public class PopupCreateProject_Image : MyMonoBehaviour
{
    [SerializeField]
    UploadImage UploadImage;
    [SerializeField]
    TextMeshProUGUI projectTitleObject;
    [SerializeField]
    private PopupButton PopupButton;
    private NodeModel NewProjectNode;

    [SerializeField]
    private GameObject TakePictureButton;

    private bool IsPage1Done;

    public override void Awake(){
        base.Awake();
    }

    void Start()
    {
        if (TakePictureButton != null)
        {
            // The take-picture button is shown only where the device allows pictures.
            TakePictureButton.SetActive(DeviceHelper.ArePicturesEnabled());
        }

        NewProjectNode = UserData.CurrentNode;
        // After the slot is cleared, this popup reaches the node only through NewProjectNode.
        UserData.CurrentNode = null;
        Init();
        
        aja.AddMessageListener(UpdateSprite, "NodeImageUpdated");
        aja.AddMessageListener(CloseSubPopup, "CloseImageUrl");
        aja.AddMessageListener(CloseSubPopup, "CloseTakePicture");
        // Sets the flag that enables the keyboard shortcuts in Update.
        aja.AddMessageListener(ProjectPopupChecker, "CreateProjectPage1Done");
    }

    public void Init()
    {
        if (NewProjectNode != null)
        {
            string Purpose = NewProjectNode.ProjectPurpose.ToString();

            UploadImage?.Init(NewProjectNode);
        }
        else
        {
            Debug.LogWarning("UserData.CurrentNode is null: Can't update image");
        }
    }

    private void ProjectPopupChecker(string filter, params object[] parameters)
    {
        IsPage1Done = true;
    }

    private void Update()
    {
        if (IsPage1Done)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Back();
            }

            if (Input.GetKeyDown(KeyCode.Return))
            {
                Done();
            }
        }
    }

    public void TakePicture()
    {
        // Sent immediately so the card cropper type is set before UploadImage starts the picture
        // flow.
        aja.SendMessageImmediate("SetCropperType", UploadImage.CropperType.Card);
        UploadImage.TakePicture();
    }

    public void UploadPhoto()
    {
        aja.SendMessageImmediate("SetCropperType", UploadImage.CropperType.Card);
        UploadImage.UploadPhoto();
    }

    void UpdateSprite(string filter, params object[] parameters)
    {
        PopupButton.Activate();
    }

    public void ImageUrl()
    {
        aja.SendMessageImmediate("SetCropperType", UploadImage.CropperType.Card);
        UploadImage.ImageUrl();
    }

    public void ImageReady(bool status)
    {
    }

    //When image appears in form field
    public void ImageReady()
    {
        Debug.Log("Popup Create Project Image - Image Ready");
    }

    public void Done()
    {
        // Ignored while the popup is inactive, so neither a button nor a shortcut can finish a
        // hidden page.
        if(!gameObject.activeInHierarchy)
        {
            return;
        }

        aja.SendMessage("NewCardCreated", NewProjectNode);
        
        aja.SendMessage("HidePopup");
        aja.SendMessage("HidePopup");
    }

    public void Back()
    {
        if(!gameObject.activeInHierarchy)
        {
            return;
        }
        
        // Turns the keyboard shortcuts off until page 1 reports done again.
        IsPage1Done = false;
        aja.SendMessage("CreateProjectPage2GoingBack");
        aja.SendMessage("HidePopup");
        aja.SendMessage("CloseImagePopup");
    }
    
    public void CloseSubPopup(string filter, params object[] parameters)
    {
        PopupButton.Activate();
    }
}
