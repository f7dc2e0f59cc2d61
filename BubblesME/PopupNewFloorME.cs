/*
 * Popup for creating a floor from a name and an image, or by starting AR or LiDAR. The Upload
 * button shows only once both a non-empty name and an image are set. SetFloorName, ImageReady and
 * ImageRemoved update the two flags and re-check that rule. Init shows the build-type text
 * matching a row index, and the LiDAR button is hidden on devices without mesh subsystem support.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Bubbles_UI;

public class PopupNewFloorME : MyMonoBehaviour
{
    public static PopupNewFloorME Instance;
    public Button[] Buttons;
    public GameObject[] BuildTypeText;
    public UploadImage UploadImage;

    public ButtonConditional ButtonConditional;
    [SerializeField] private GameObject lidarButton;

    protected bool nameSet = false;
    protected bool imageSet = false;

    public override void Awake()
    {
        base.Awake();
        // Each Awake overwrites the static Instance, so it points at the most recently woken
        // popup.
        Instance = this;
    }

    private void Start() {
        if (!PlaneController.IsMeshSubsystemSupported()) {
            lidarButton.SetActive(false);
        }
    }

    public void Init()
    {
        // Only the text at index row stays visible, e.g. a row of 2 with four texts shows the
        // third; an out-of-range row hides all of them.
        int row = CallbackObject.Value;
        for (int i = 0; i < BuildTypeText.Length; i++)
        {
            BuildTypeText[i].SetActive(false);
            if (i == row)
            {
                BuildTypeText[i].SetActive(true);
            }
        }

        ButtonConditional.SetLabel("Upload");
    }

    public void SetFloorName(string name)
    {
        bool interactable = true;

        // This overload enables every button in Buttons, whatever the name.
        foreach (Button item in Buttons)
        {
            item.interactable = interactable;
        }
    }

    public void SetFloorName(TMP_InputField input)
    {
        // Any non-empty text, even spaces, counts as a name.
        nameSet = !string.IsNullOrEmpty(input.text);
        if (imageSet && nameSet)
        {
            ButtonConditional.ShowWithCondition(true);
        }
        else
        {
            ButtonConditional.ShowWithCondition(false);
        }
    }

    public void WebGLUploadImage()
    {
    }

    public void TakePicture()
    {
        UploadImage.TakePicture();
    }

    public void UploadPhoto()
    {
        UploadImage.RequestGallery();
    }

    public void ImageUrl()
    {
        aja.SendMessage("ShowPopup", "ImageURL");
    }

    public void ImageReady()
    {
        imageSet = true;
        if (nameSet)
        {
            ButtonConditional.ShowWithCondition(true);
        }
        else
        {
            ButtonConditional.ShowWithCondition(false);
        }

    }

    public void PopupHide()
    {
        // Cancelling sends ME_NEW_FLOOR_CANCEL before hiding the popup.
        aja.SendMessage("ME_NEW_FLOOR_CANCEL");
        aja.SendMessage("HidePopup");
    }

    public void SetFloorImage()
    {
        aja.SendMessage("HidePopup");
    }

    public void LoadLidar() {
        ExperienceHandler.LiDarMode = true;
        aja.SendMessage("LoadScene_AR");
    }

    public void LoadAR()
    {
        ExperienceHandler.LiDarMode = false;
        aja.SendMessage("LoadScene_AR");
    }

    public void ImageRemoved()
    {
        imageSet = false;
        ButtonConditional.ShowWithCondition(false);
    }
}
