/*
 * User image popup. TakePicture and UploadPhoto start a camera or gallery request through
 * UploadImage and show the save button through its ButtonConditional. GalleryImageSelected
 * reactivates this popup, and hiding sends HidePopup.
 */
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;
using Bubbles_UI;

public class PopupUserImage : MyMonoBehaviour
{

    public GameObject SaveButton;
    public RawImage Image;
    public UploadImage UploadImage;
    public GameObject[] UploadImageButtons;

    public override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
    }

    public void TakePicture()
    {
        UploadImage.TakePicture();
        // SaveButton must carry a ButtonConditional, or GetComponent returns null here.
        SaveButton.GetComponent<ButtonConditional>().ShowWithCondition(true);
    }

    public void UploadPhoto()
    {
        UploadImage.RequestGallery();
        SaveButton.GetComponent<ButtonConditional>().ShowWithCondition(true);
    }

    public void GetUserImage_TextureManagerResponse(Texture2D t)
    {
    }

    public void SaveProfileImage()
    {
    }

    public void GalleryImageSelected()
    {
        gameObject.SetActive(true);
    }



    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

}
