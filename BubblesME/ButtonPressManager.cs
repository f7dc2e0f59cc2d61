/*
 * Switches a popup's buttons, text inputs and toggles on or off as one group. Any CloseSubMenu
 * message carrying this GameObject's name as its filter switches them all back on.
 */
using UnityEngine;
using UnityEngine.UI;
using Bubbles.Popups.Navigation;
using RestIntegration;
using DraraVel.Eventing;

public class ButtonPressManager : MyMonoBehaviour
{
    // Vars
    [SerializeField] Bubbles.Popups.Validation.PopupValidation Validation;
    [SerializeField] PopupButton[] PopupButtons;
    [SerializeField] TMPro.TMP_InputField[] TMPInputs;  
    [SerializeField] Toggle[] Toggles;

    void Start()
    {//- Start
        AddMessageListener(SubMenuClose, "CloseSubMenu", gameObject.name);
    }

    public void ActivateButtons(bool activate)
    {// -ActivateButtons
        if (PopupButtons != null)
        {
            foreach (PopupButton popupButton in PopupButtons)
            {
                if (activate)
                {
                    // When activating, only plain buttons are switched on directly. Conditional
                    // buttons are left to Validation, which runs once for each conditional button;
                    // with no Validation they stay as they were.
                    if (!popupButton.IsConditional)
                    {
                        popupButton.Activate();
                    }
                    else
                    {
                        if (Validation != null)
                            Validation.Validate();
                    }
                }
                else
                    popupButton.Deactivate();
            }
        }
        // Unassigned arrays are skipped, so any of the three groups may be left empty.
        if (TMPInputs != null)
        {
            foreach (TMPro.TMP_InputField TMPInput in TMPInputs)
            {
                TMPInput.interactable = activate;
            }
        }
        if (Toggles != null)
        {
            foreach (Toggle Toggle in Toggles)
            {
                Toggle.interactable = activate;
            }
        }
    }

    void SubMenuClose(string messageName, params object[] p)
    {//- SubMenuClose
        ActivateButtons(true);
    }
}
