/*
 * Gallery popup that lists image files from a folder as buttons. Start loads each .jpeg, .png or
 * .jpg file through NativeGallery into a texture and spawns one prefab per texture, giving it a
 * sprite and the file path as its name. Start also listens for NodeImageSelected. Hiding, directly
 * or on that message, destroys the spawned buttons and the loaded textures, then sends
 * CloseSubMenu and HidePopup. Instance points at the most recently awakened gallery.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;

public class PopupGallery : MyMonoBehaviour
{
    public static PopupGallery Instance;
    public string GalleryPath;

    public Transform GalleryImageParent;
    public GameObject GalleryImagePrefab;

    private List<Texture2D> Textures;
    
    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    void Start()
    {
        DisplayGallery(GalleryPath);

        //Listen for selected gallery image to pop prefabs
        aja.AddMessageListener(this.PopupHide, "NodeImageSelected");
    }

    //Display Textures from Path
    private void DisplayGallery(string galleryPath)
    {
        string path = galleryPath;

        // Standalone builds ignore GalleryPath and read the user's desktop folder instead.
        if (Bubbles.Helpers.DeviceHelper.IsStandalone)
        {
            path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
        }

        if (Directory.Exists(path))
        {
            string[] allowedExtensions = { ".jpeg", ".png", ".jpg" };
            // The path is lowercased before matching, so PLAN.JPG passes; only the folder itself
            // is searched, not its subfolders.
            List<string> fileList = Directory.GetFiles(path).Where(file => allowedExtensions.Any(file.ToLower().EndsWith)).ToList();

            if (fileList.Count > 0)
            {
                // A fresh list is made on each load; only PopupHide destroys the textures it
                // holds.
                Textures = new List<Texture2D>();
                foreach (string file in fileList) 
                {
                    // 1024 caps the loaded texture size, so larger images are scaled down.
                    Texture2D t = NativeGallery.LoadImageAtPath(file, 1024, true, true, false);
                    // The full path becomes the texture name, then the button's name and its Init
                    // argument.
                    t.name = file;
                    Textures.Add(t);
                }
                ShowGalleryImages(Textures);
            }
            else
            {
                // An empty folder only logs a warning; Textures stays null, which PopupHide checks
                // for.
                Debug.LogWarning("No Floor Plans - Add Floor Plans (.jpg, .png) to " + path);
            }

        }
        else
        {
            Debug.LogError("No Folder: " + path);
            Debug.LogError("Creating Folder: " + path);
            // A missing folder is created so later opens find it; nothing is shown this time.
            Directory.CreateDirectory(path);
        }
    }

    public void ShowGalleryImages(List<Texture2D> textures)
    {
        for (int i = 0; i < textures.Count; i++)
        {
            Texture2D texture = textures[i];

            GameObject imagePrefab = Instantiate(GalleryImagePrefab, GalleryImageParent);
            imagePrefab.name = texture.name;

            imagePrefab.GetComponent<ButtonGalleryImage>().Init(imagePrefab.name);

            Image image = imagePrefab.GetComponent<Image>();
            Sprite s = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width/1, texture.height/2));
            image.sprite = s;
        }
    }

    //Hide popup from MessageListener
    public void PopupHide(string filter, object[] parameters)
    {
        PopupHide();
    }

    public void PopupHide()
    {
        // Returns early if inactive, so NodeImageSelected messages arriving while hidden do
        // nothing.
        if (!gameObject.activeInHierarchy) return;
        Debug.Log(gameObject.name + " Popup Gallery - Popup Hide");

        //Deletes all created objects
        for (int i = 0; i < GalleryImageParent.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays fixed and the
            // forward index reaches every child.
            Destroy(GalleryImageParent.GetChild(i).gameObject);
        }

        //Destroy imported textures
        if(Textures != null)
        {
            foreach (Texture2D texture in Textures)
            {
                // Loaded textures are runtime objects, so they must be destroyed explicitly to
                // release their memory.
                Destroy(texture);
            }
        }

        aja.SendMessage("CloseSubMenu");
        aja.SendMessage("HidePopup");
    }
}
