/*
 * Popup for changing the image of the currently selected node, passing each choice on to
 * UploadImage. Init titles the popup with the node's title plus a localized "Image". It shows the
 * picture button only when the device allows pictures, and listens for the image URL and
 * take-picture popups closing. Escape or Cancel deactivates the buttons, clears the selection and
 * hides the popup.
 */
using Bubbles_UI;
using DraraVel.L10N;
using RestIntegration;
using UnityEngine;
using TMPro;
using Bubbles.Helpers;

public class PopupEditImage : MyMonoBehaviour
{
    [SerializeField] private PopupEditImage Other;
    [SerializeField] public TextMeshProUGUI TMPTitle;
    [SerializeField] public UploadImage UploadImage = null;
    [SerializeField] public GameObject PictureButton = null;
    protected NodeModel Node = null;

    public override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        Init();
    }

    public void Init() {
        // Nothing is set up while the popup is inactive or no node is selected; only a warning is
        // logged.
        if (!gameObject.activeInHierarchy || RestIntegration.UserData.CurrentNode == null) {
            Debug.LogWarning("UserData.CurrentNode is null: Can't update image");
            return;
        }

        Node = RestIntegration.UserData.CurrentNode;
        TMPTitle.text = Node.Title + " " + TextLocalizer.LocalizeString("Image");
        UploadImage?.Init(Node);

        if (PictureButton != null) {
            PictureButton.SetActive(DeviceHelper.ArePicturesEnabled());
        }

        aja.AddMessageListener(CloseImageUrl, "CloseImageUrl");
        aja.AddMessageListener(CloseImageUrl, "CloseTakePicture");
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cancel();
        }
    }

    public void TakePicture()
    {
        UploadImage.TakePicture();
    }

    public void UploadPhoto()
    {
        UploadImage.UploadPhoto();
    }

    public void ImageUrl()
    {
        UploadImage.ImageUrl();
    }

    public void Cancel()
    {
        // Buttons are deactivated here; CloseImageUrl reactivates them when a sub-popup closes.
        UploadImage.ButtonPressManagerUpdate(false);
        PopupHide();
        aja.SendMessage("CloseEditImage");
    }

    private void CloseImageUrl(string filter, object[] parameters)
    {
        UploadImage.ButtonPressManagerUpdate(true);
    }

    public void PopupHide()
    {
        // Clearing CurrentNode makes a later Init return early until a node is selected again.
        RestIntegration.UserData.CurrentNode = null;
        aja.SendMessage("HidePopup");
    }

}
