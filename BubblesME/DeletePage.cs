/*
 * Fills the delete-confirmation popup for one floor plan with its title and a clean preview image
 * that arrives through a callback.
 */
using UnityEngine;
using RestIntegration;

public class DeletePage : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Image image;
    [SerializeField] private TMPro.TMP_Text title;
    NodeModel node;
    
    public void UpdatePopup(string Uuid)
    {
        node = UserData.GetNode(NodeType.FloorPlan, Uuid);

        title.text = "Delete \"" + node.Title + "\"";
        UpdatePreview();
    }
   

    /// <summary>
    /// A null sprite is ignored, so the previous image stays.
    /// </summary>
    public void SetPreviewImage(Sprite newImage)
    {
        if (newImage != null)
        {
            image.sprite = newImage;
        }
    }

    void UpdatePreview()
    {
        BurnIn.BurnInType type = BurnIn.BurnInType.Clean;
        FloorplanImageHelper.FindSpriteOfType(node, type, true, SetPreviewImage);       
    }
}
