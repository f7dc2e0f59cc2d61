/*
 * Help popup: Start labels the conditional button "Goto Web Site" and shows it, WebURL opens
 * GetHelp_Url in the browser, and hiding sends HidePopup.
 */
using UnityEngine;

public class PopupGetHelp : MyMonoBehaviour
{
    public string GetHelp_Url;
    public ButtonConditional ConditionalButton;

    public override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        ConditionalButton.SetLabel("Goto Web Site");
        ConditionalButton.ShowWithCondition(true);
    }

    public void WebURL()
    {
        Application.OpenURL(GetHelp_Url);
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

}
