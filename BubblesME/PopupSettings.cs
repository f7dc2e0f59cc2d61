/*
 * Settings menu popup: ShowMenu opens a popup by name, or by a button's name with "UIButton - "
 * removed. For example, "UIButton - Privacy" opens Privacy.
 */
using UnityEngine;

public class PopupSettings : MyMonoBehaviour
{
    public override void Awake()
    {
        base.Awake();
    }

    public void ShowMenu(string menu)
    {
        aja.SendMessage("ShowPopup", menu);
    }

    public void ShowMenu(GameObject go)
    {
        string name = go.name.Replace("UIButton - ","");
        aja.SendMessage("ShowPopup", name);
    }

    public void LogOut()
    {
        
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

}
