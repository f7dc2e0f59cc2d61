/*
 * Shows one message-center image in a UI Image. GetImage(int) stores the image ID. The success
 * callback later uses that ID to name a TextureManager entry, writes the downloaded bytes under
 * that name, and reads them back with GetImage as the display callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class MessageImage : MyMonoBehaviour
{

    public int ImageID;
    public byte[] byteImage;
    public Image thisImage;

    public void GetImage(int imageID)
    {
        ImageID = imageID;
        string s = string.Format("MessageCenterImage,GET,{0}", imageID);
    }

    public void GetImage(Sprite sprite)
    {
        thisImage.sprite = sprite;
    }

    // Response delegate for HTTP GET of an image
    public void WebResponse_Get_Image_Success(UnityWebRequest wr)
    {
        //Fail-safe for destroyed objects
        if (this == null) return;

        // The name is built from ImageID, so GetImage(int) must run before this callback. For
        // example, ID 12 gives MessageCenter_12.
        string ImageName = string.Format("MessageCenter_{0}", ImageID);

        // Cache the image data locally
        TextureManager.Write(ImageName,wr.downloadHandler.data);

        //Display
        TextureManager.Read(ImageName, GetImage);

        print("Get Image MESSAGE CENTER SUCCESS");
    }
    public void WebResponse_Get_Image_Fail()
    {
        print("Get Image MESSAGE CENTER FAIL");
    }



}
