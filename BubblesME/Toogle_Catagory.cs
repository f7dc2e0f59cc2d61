/*
 * Keeps a category toggle in step with category messages. OnClickOff announces this category being
 * switched off. ToggleOn turns the toggle on only for a matching category and off for any other.
 * ToggleOff forces non-Bubble toggles back on when another category is named.
 */
using System;
using DraraVel;
using Doozy.Runtime.UIManager.Components;
using UnityEngine;


public class Toogle_Catagory : MyMonoBehaviour
{
    public UIToggle Toggle;

    public eME_UICategory Category;

    public override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        
    }

    public void OnClickOn()
    {
    }

    public void OnClickOff()
    {
        aja.SendMessage("ME_TOGGLE_CAT_OFF", Category.ToString());
    }

    public void ToggleOn()
    {
        // PassThruData must name an eME_UICategory member, or Enum.Parse throws.
        if ((eME_UICategory)Enum.Parse(typeof(eME_UICategory), CallbackObject.PassThruData) != Category)
        {
            UnityEngine.Debug.Log(string.Format("ToggleOn - {0}", Category));

            Toggle.isOn = false;     
            return;
       }

        Toggle.isOn = true;
    }

    public void ToggleOff()
    {      
        // A matching category leaves the toggle unchanged.
        if ((eME_UICategory)Enum.Parse(typeof(eME_UICategory), CallbackObject.PassThruData) != Category)
        {
            UnityEngine.Debug.Log(string.Format("ToggleOff - {0}", Category));

            if (Category != eME_UICategory.Bubble)
            {
                Toggle.isOn = true;
            }
            return;
        }
    }

   
}
