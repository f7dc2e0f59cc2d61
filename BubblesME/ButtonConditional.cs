using UnityEngine;
using UnityEngine.UI;
using Doozy.Runtime.UIManager.Components;
using Doozy.Runtime.UIManager.Containers;
using Doozy.Runtime.UIManager.Input;
using TMPro;
using DraraVel.L10N;

/// <summary>
/// Switches a button between enabled (blue, or unchanged if not blue) and disabled (white with gray
/// text).
/// </summary>
public class ButtonConditional : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI ButtonLabel;
    public Color textColor;
    public bool skipInitOnAwake = false;

    readonly Color BlueNormal = new Color32(43, 170, 204, 255);
    readonly Color BlueHiglight = new Color32(47,185,221,255);
    readonly Color BluePressed = new Color32(35, 117, 140, 255);
    readonly Color GrayDisabled = new Color32(247,247,247,255);

    [SerializeField] bool BlueButton = true; // Is this the blue main action on a popup? If not, white.
    [SerializeField] Color GrayTextColor = new Color32(112, 112, 112, 255); //since not all popups have the same exact text colors
    Color defaultLabelColor;

    void Awake()
    {//- Awake
        // Buttons start disabled and white unless skipInitOnAwake is set, so ShowWithCondition
        // must enable them.
        defaultLabelColor = ButtonLabel.color;
        if (!skipInitOnAwake)
        {
            Button.interactable = false;
            Button.image.color = Color.white;
        }
    }

    //Added to localize ButtonConditional - which is needed to translate input field labels in UI.
    public void SetLabel(string label)
    {
        ButtonLabel.text = TextLocalizer.LocalizeString(label);
    }

    public void ShowWithCondition(bool conditional, bool skipInitOnAwake = false)
    {//- ShowWithCondition

        Button.interactable = conditional;
        if (!conditional)
        {
            SetWhiteButton();
            ButtonLabel.color = GrayTextColor;
        }
        else
        {
            // A non-blue button keeps its current image color when enabled.
            if(BlueButton)
                SetBlueButton();
            ButtonLabel.color = BlueButton ? Color.white : defaultLabelColor;
        }
     
    }

    void SetBlueButton()
    {//- SetBlueButton
        Button.image.color = BlueNormal;
    }

    void SetWhiteButton()
    {//- SetWhiteButton
        Button.image.color = Color.white;
    }

}
