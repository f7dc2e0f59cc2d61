/*
 * Drives one sub-toolbar button. A click flips Active and sends an activate or deactivate message
 * with "category,mode" from the parent ToolbarSub. When HasSubMenu is set, it sends a second
 * message with SubCategory, plus the button's position on activation. The other callbacks read
 * CallbackObject.PassThruData: a matching mode switches the button on, a "count,max" pair fills
 * the label, and a matching sub-category switched off replays OnClick. Start must run first, since
 * it resolves the images, label and RectTransform.
 */
using System;
using Bubbles_ME_UI;
using DraraVel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ButtonSub : MyMonoBehaviour
{
    public eME_Modes Mode;
    public Button Button;
    public ToolbarSub ToolbarSub;
    public bool HasSubMenu;
    
    public eME_UICategory SubCategory;
    
    RectTransform RectTransform;
    GameObject ImageOn, ImageOnFrame;
    TextMeshProUGUI TMPCount;
    bool Active;

    public override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        Image[] images = GetComponentsInChildren<Image>();
        // Children are picked by their position in GetComponentsInChildren order, so the hierarchy
        // needs at least four Image components, with the frame third and the on-image fourth.
        ImageOnFrame = images[2].gameObject;
        ImageOn = images[3].gameObject;

        ImageOnFrame.SetActive(false);
        ImageOn.SetActive(true);
        TMPCount = GetComponentInChildren<TextMeshProUGUI>();
        RectTransform = GetComponent<RectTransform>();

        if (TMPCount != null)
            TMPCount.gameObject.SetActive(false);
    }
    
    public void OnClick()
    {
        Active = !Active;

        string message = Active ? "ME_ACTIVATE_SUB_MENU" : "ME_DEACTIVATE_SUB_MENU";
        string data = string.Format("{0},{1}", ToolbarSub.Category, Mode);
        aja.SendMessage(message, data);

        ImageOn.SetActive(true);
        if (HasSubMenu)
        {
            if (Active)
            {
                // Invariant culture keeps '.' as the decimal point, so the comma-separated x and y
                // split cleanly in ToolbarSub.Activate, which parses them with the same culture.
                data = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", SubCategory, RectTransform.position.x, RectTransform.position.y);
            }
            else
                data = string.Format("{0}", SubCategory);
            aja.SendMessage(message, data);
        }
    }

    public void ActivateFromObjectUI()
    {
        if ((eME_Modes)Enum.Parse(typeof(eME_Modes), CallbackObject.PassThruData) == Mode)
        {
            Active = true;

            aja.SendMessage("ME_CURRENTOBJ_TO_NULL");
            string data = string.Format("{0},{1}", ToolbarSub.Category, Mode);
            ImageOn.SetActive(true);
        }
    }

    public void UpdateCount()
    {
        TMPCount.gameObject.SetActive(true);
        string[] split = CallbackObject.PassThruData.Split(',');
        int count = int.Parse(split[0]);
        int max = int.Parse(split[1]);
        TMPCount.text = string.Format("{0}/{1}", count, max);
    }
    
    public void DeactivateToolbar()
    {
        if (TMPCount != null)
            TMPCount.gameObject.SetActive(false);
    }

    public void CategoryOff()
    {
        // PassThruData must name an eME_UICategory member or Enum.Parse throws; OnClick then flips
        // Active back to false and sends the deactivate messages.
        if (Active && (eME_UICategory)Enum.Parse(typeof(eME_UICategory), CallbackObject.PassThruData) == SubCategory)
        {
            OnClick();
        }
    }

}
