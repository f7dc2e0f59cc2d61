/*
 * Runs a two-page reset-password popup in which the Submit button is enabled only while the email
 * field holds a valid address. Sending calls the forgot-password REST endpoint with that address.
 * On success the first page is swapped for the second; on failure only a log line is written and
 * the first page stays. Both back-to-sign-in handlers send ReturningToLogin before hiding the
 * popup.
 */
using System;
using System.Net;
using Bubbles.Helpers;
using Bubbles.Popups;
using Newtonsoft.Json;
using PhoneNumbers;
using RestIntegration;
using RestSharp;
using TMPro;
using UnityEngine;

public class PopupResetPassword : MyMonoBehaviour
{
    #region Variables
    
    public PopupResetPassword Other;

    [SerializeField] private GameObject Page1Container;
    [SerializeField] private GameObject Page2Container;
    
    [SerializeField] private TMP_InputField InputEmail;

    [SerializeField] private ButtonPressManager ButtonPressManager;
    [SerializeField] private ButtonPressManager ButtonPressManager_Success;

    [SerializeField] private Bubbles.Popups.Navigation.PopupButton SubmitButton;
    
    #endregion

    #region Unity
    /// <summary> Unity Awake </summary>
    public override void Awake()
    {
        base.Awake();
    }
    #endregion

    #region Input
    /// <summary>
    /// Validates again on each change so the submit button follows the current text.
    /// </summary>
    public void EmailInput(TMP_InputField input)
    {
        UpdateSubmitForEmail(input.text);
    }
    #endregion

    #region Buttons
    /// <summary> Send email to reset password. </summary>
    public void Send()
    {
        Debug.Log("Send Request to Email: [" + InputEmail.text + "]");

        WebRequest_PutForgotPassword();
    }
    
    public void BackToSignIn_Push()
    {
        Debug.Log("Back To Sign In");

        PopupHide();
    }
    
    public void BackToSignIn_Response()
    {
        Debug.Log("Back To Sign In");

        PopupHide();
    }

    public void PopupHide()
    {
        aja.SendMessage("ReturningToLogin");
        aja.SendMessage("HidePopup", "ResetPassword");
    }
    #endregion
    
    #region Validation
    /// <summary> Checks if email is valid. </summary>
    private void UpdateSubmitForEmail(string email)
    {
        if (Encode.EmailIsValid(email))
        {
            SubmitButton.Activate();
        }
        else
        {
            SubmitButton.Deactivate();
        }
    }
    #endregion

    #region Buttons
    /// <summary>
    /// Clears the current user before switching from this popup to SignUp.
    /// </summary>
    public void CreateAnAccountButton()
    {
        UserData.User = null;

        aja.SendMessage("HidePopup", "ResetPassword");
        aja.SendMessage("ShowPopup", "SignUp");
    }
    #endregion

    #region WebRequest
    /// <summary>
    /// Copies the email into the current user when one exists. It then awaits the request and goes
    /// to the success or fail handler according to its isSuccess flag.
    /// </summary>
    private async void WebRequest_PutForgotPassword()
    {
        string email = InputEmail.text;

        Debug.Log(LogManager.LogFilter + ", Send Forgot Password Email: " + email);

        if (UserData.User != null)
        {
            UserData.User.email = email;
        }
        
        if ((await REST.ForgotPassword(email)).isSuccess)
            WebResponse_PutForgotPassword_Success();
        else
            WebResponse_PutForgotPassword_Fail();
    }

    public void WebResponse_PutForgotPassword_Success()
    {
        Debug.Log("Forgot Password - Success");
        
        Page2Container.SetActive(true);
        Page1Container.SetActive(false);
    }
    
    public void WebResponse_PutForgotPassword_Fail()
    {
        Debug.Log("Forgot Password - Fail");
    }
    
    #endregion
}
