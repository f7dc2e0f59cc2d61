/*
 * Popup that shows one of several "coming soon" images. On Start it sends UI_COMMING_SOON_READY.
 * Init then reads the popup name from CallbackObject.PassThruData and shows the matching image,
 * hiding the others.
 */
using UnityEngine;
using TMPro;
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.Visuals;

public class PopupCommingSoon : MyMonoBehaviour
{
    public GameObject[] CommingSoonImages;

    public override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        aja.SendMessage("UI_COMMING_SOON_READY");
    }

    public void Init()
    {
        string PopupName = CallbackObject.PassThruData;
        ShowImageByName(PopupName);
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

    private void ShowImageByIndex(int index)
    {
        foreach(GameObject i in CommingSoonImages)
        {
            i.SetActive(false);
        }

        // The index must be within CommingSoonImages, or the array access throws.
        CommingSoonImages[index].SetActive(true);
    }

    private void ShowImageByName(string name)
    {
        foreach (GameObject i in CommingSoonImages)
        {
            i.SetActive(false);
            // This is a substring match, so several images can stay active, and an empty name
            // matches every image.
            if (i.name.Contains(name))
            {
                i.SetActive(true);
            }
        }
    }

}
