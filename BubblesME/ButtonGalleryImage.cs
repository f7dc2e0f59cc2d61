/*
 * Stores a gallery image path and, when clicked, sends that image's bytes as a NodeImageSelected
 * message.
 */
using Bubbles.Popups.Navigation;
using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;

public class ButtonGalleryImage : MyMonoBehaviour
{
    //- Vars
    string ImagePath;

    public void Init(string path)
    {//- Init
        ImagePath = path;
    }

    public void OnClick()
    {//- OnClick
        Debug.Log("Button Gallery - On Click");
        // Init must run first, or ImagePath is still null here.
        byte[] imageData = NativeGallery.GetImageByteArray(ImagePath, 1024);
        SendMessage("NodeImageSelected", imageData);
       
    }
}
