/*
 * Makes the login button interactable and recolors its text only once both the email and the
 * password have been reported as entered.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoginButton : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI ButtonText;
    public Color[] EnableColor;
    public bool EmailIsEntered;
    public bool PasswordIsEntered; 

    public void Login()
    {
    }

    public void EmailEntered(bool enabled)
    {
        EmailIsEntered = enabled;
        EnableMe(EmailIsEntered && PasswordIsEntered);
    }

    public void PasswordEntered(bool enabled)
    {
        PasswordIsEntered = enabled;
        EnableMe(EmailIsEntered && PasswordIsEntered);
    }

    public void EnableMe(bool enable)
    {
        Button.interactable = enable;
        // EnableColor needs at least two entries: index 1 is the enabled text color and index 0
        // the disabled one.
        ButtonText.color = enable ? EnableColor[1] : EnableColor[0];
    }
}
