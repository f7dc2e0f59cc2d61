/*
 * Toggles a category button's highlight in response to messages whose payload, read from
 * CallbackObject.PassThruData, names a category or carries a flag. CategoryOn and CategoryOff
 * compare the named category with this button's own Category, and Interactable sets the button's
 * interactivity and highlight together.
 */
using System;
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SettingBool
{
  public string Name;
  public bool Enabled;
}

public class ButtonCategory : MyMonoBehaviour
{
  public eME_UICategory Category;
  public RectTransform RectTransform;
  public GameObject ImageOn;
  public Button Button;

  private bool Active = false;

  public override string ToString()
  {
    return base.ToString();
  }

  void Start()
  {
    Active = false;
    RectTransform = GetComponent<RectTransform>();
  }

  #region Generic Messages
  public void OnClick()
  {
  }
  
  public void CategoryOn()
  {
    // Enum.Parse throws if the payload is not a member name of eME_UICategory. When another
    // category is named, this button hides its highlight and asks for submenus to close.
    if ((eME_UICategory)Enum.Parse(typeof(eME_UICategory), CallbackObject.PassThruData) != Category)
    {
        ImageOn.SetActive(false);

        var subMenu = string.Format("{0}", Category);
        subMenu = string.Format("{0},{1}", eME_UICategory.End, eME_Modes.End);
        aja.SendMessage("ME_DEACTIVATE_SUB_MENU", new object[] { subMenu });

        Active = false;
    }
  }

  public void CategoryOff()
  {
    var eCategory = (eME_UICategory)Enum.Parse(typeof(eME_UICategory), CallbackObject.PassThruData);
    if (eCategory != Category || eCategory == eME_UICategory.End)
    {
      Debug.Log("[<b>Toggle</b>] Category OFF - " + this.name);
      ImageOn.SetActive(true);
    }

    Active = false;
  }

  public void Interactable()
  {
    ImageOn.SetActive(true);

    // bool.Parse accepts only "true" or "false" in any case, so the highlight shown above then
    // follows this flag whenever a Button is found.
    bool Interactable = bool.Parse(CallbackObject.PassThruData);
    if (Button != null)
    {
      Button.interactable = Interactable;
      ImageOn.SetActive(Interactable);
    }
    else if (gameObject.TryGetComponent(out Button button))
    {
      ImageOn.SetActive(Interactable);
      button.interactable = Interactable;
    }
  }
  #endregion
}
