/*
 * Tutorial tooltip popup that hides itself on Skip and otherwise opens the step popup chosen by
 * index.
 */
using DraraVel.Eventing;
using UnityEngine;

public class PopupToolTip : MyMonoBehaviour
{
    public int Id;
    public string TutorialName;
    public override void Awake(){
        base.Awake();
    }

    //ActivatePopupWithIndex
    public void Next(int popup)
    {
        IndicatorButtons( popup);
    }

    //Skip or Done button
    public void Skip()
    {
        aja.SendMessage("HidePopup");
    }

    //each indicator click
    public void IndicatorButtons(int popup)
    {
        // Clicking this tooltip's own index does nothing; with TutorialName "Intro", index 2 hides
        // this popup and shows "Intro2".
        if(popup == Id)
        {
            return;
        }

        aja.SendMessage("HidePopup");
        TutorialName += popup;
        aja.SendMessage("ShowPopup", TutorialName);
    }
}
