/*
 * Exports a floor plan as a PNG. UpdatePopup loads the node and a preview, and the annotation
 * toggle switches both preview and export between clean and annotated images. The export button or
 * Enter fetches the chosen image and names it from the title and type. It then goes to a save
 * dialog on desktop or the Windows editor, and to the native share sheet elsewhere.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Bubbles.Helpers;
using SFB;

public class ExportPage : MonoBehaviour
{
    #region Set Up Page

    [SerializeField] private Image image;
    [SerializeField] private TMPro.TMP_Text title;
    [SerializeField] private Toggle annotated;
    [SerializeField] private Toggle furniture;
    [SerializeField] private Toggle other;
    [SerializeField] private Image AnnotationToggleBackground;
    RestIntegration.NodeModel node;

    /// <summary>
    /// Either Enter key starts the export, just as the button does.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            ExportPDFButton();
        }
    }

    public void SetPreviewImage(Sprite newImage)
    {
        if (newImage != null)
        {
            image.sprite = newImage;
        }
    }

    public void ToggleAnnotations()
    {
        // The background colour marks the toggle state, and the preview is reloaded for the new
        // type.
        if (annotated.isOn)
            AnnotationToggleBackground.color = new Color32(0x5A, 0xCF, 0x7D, 255);
        else
            AnnotationToggleBackground.color = new Color32(0xCC, 0xCC, 0xCC, 255);

        UpdatePreview();
    }

    void UpdatePreview()
    {
        BurnIn.BurnInType type = BurnIn.BurnInType.Clean;

        if (annotated.isOn)
            type = BurnIn.BurnInType.Annotated;

        FloorplanImageHelper.FindSpriteOfType(node, type, true, SetPreviewImage);
    }

    public void UpdatePopup(string Uuid)
    {
        node = RestIntegration.UserData.GetNode(RestIntegration.NodeType.FloorPlan, Uuid);

        title.text = "Export \"" + node.Title + "\"";
        UpdatePreview();
    }
    #endregion

    #region Export Flow

    /// <summary>
    /// Removes every character that is invalid in a file name, e.g. "Plan A/B" becomes "Plan AB".
    /// </summary>
    string MakeNameFileSafe(string FilePath)
    {
        string safe = FilePath;
        foreach (char c in System.IO.Path.GetInvalidFileNameChars())
        {
            safe = safe.Replace(c.ToString(), string.Empty);
        }
        return safe;
    }

    public void RequestSaveAndShare(byte[] bytes, string fileName, string path)
    {
        if (DeviceHelper.IsStandalone || Application.platform == RuntimePlatform.WindowsEditor)
        {
            var extensions = new[] {
                new ExtensionFilter("Image Files", "*.png"),
                new ExtensionFilter("All Files", "*" ),
            };
            var localPath = StandaloneFileBrowser.SaveFilePanel("Export Floor Plan", path, fileName, extensions);

            // A cancelled dialog returns an empty path, and nothing is written.
            if (!string.IsNullOrEmpty(localPath))
            {
                // The extension is added only when ".png" appears nowhere in the chosen path.
                if(!localPath.Contains(".png"))
                    localPath += ".png";

                FileHelper.WriteFile(localPath, bytes);
            }
        }
        else
        {
            StartCoroutine(SharePDF_iOS_Android(fileName, bytes));
        }
    }

    private IEnumerator SharePDF_iOS_Android(string file, byte[] bytes)//mobile     //mobile
    {
        // Writing and sharing wait until the end of the current frame.
        yield return new WaitForEndOfFrame();
        string filePath = FileHelper.Write(Path.GetFileNameWithoutExtension(file), ".png", bytes);
        Debug.Log("Share PNG - " + filePath);

        new NativeShare()
          .AddFile(filePath)
          .SetCallback(ShareResultCallback)
          .Share();
    }

    private void ShareResultCallback(NativeShare.ShareResult result, string shareTarget)
    {
        Debug.Log("Share Result [" + result + "]");
        Debug.Log("Share Target [" + shareTarget + "]");
    }


    /// <summary>
    /// The save dialog opens in the user's Pictures folder with the sanitized name.
    /// </summary>
    void SaveImage(Texture2D Image, string DesiredFileName, string NestedFolderName = null)
    {
        byte[] bytes = Image.EncodeToPNG();

        string localPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

        var safeFileName = MakeNameFileSafe(DesiredFileName);

        RequestSaveAndShare(bytes, safeFileName, localPath);
    }
    
    public async void ExportPDFButton()
    {
        BurnIn.BurnInType type = BurnIn.BurnInType.Clean;

        if (annotated.isOn)
            type = BurnIn.BurnInType.Annotated;
        
        Sprite sprite = await FloorplanImageHelper.FindSpriteOfType(node, type, false);

        // The file name is the title, an underscore and the burn-in type's name.
        SaveImage(sprite.texture, node.Title + "_" + BurnIn.TypeNames[type]);
    }

    #endregion
}
