/*
 * Runs the sign-in popup: the email and password form, password visibility, the language list,
 * field border colors, error text, and the login exchange. A login goes from LoginWebRequest() on
 * the form, through the "Login" message, to LoginWebRequest(filter, p), which builds the POST and
 * names "LoginResult" as the reply. LoginWebResult then stores tokens, signs in the service and
 * hides the popup, or passes failures to LoginWebRequest_Fail and clears local CAPI data.
 * UserData.User holds a partial user with only the email during the request, and several failure
 * branches clear it. Awake registers listeners and hides the UI; Start shows it and fills the
 * languages.
 */
using Bubbles;
using Bubbles.Popups.Navigation;
using Common.Manager;
using FendaTo.Services;
using RestIntegration;
using Newtonsoft.Json;
using DraraVel.L10N;
using RestService;
using WebRequestStruct = RestService.RequestData;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class PopupLogin : MyMonoBehaviour
{
    //singleton pattern
    public static PopupLogin Instance;

    [SerializeField] TMP_InputField UsernameInputField;
    [SerializeField] TMP_InputField PasswordInputField;
    [SerializeField] GameObject ErrorMessage;
    [SerializeField] TextMeshProUGUI ErrorMessageText;

    [SerializeField] GameObject HidePassword;
    [SerializeField] GameObject ShowPassword;
    [SerializeField] TextMeshProUGUI TMP_ForgotPassword;
    [SerializeField] TextMeshProUGUI TMP_CreateAccount;
    [SerializeField] GameObject UIContainer;
    /// <summary>
    /// Read once in Awake; AutoFillTestInfo checks it for test environment names.
    /// </summary>
    string EnvironmentSetting;
    [SerializeField] TMP_Dropdown LanguageDropdown;
    [SerializeField] PopupButton SignInButton;
    [SerializeField] UnityEngine.UI.Image EmailBorderlineImage;
    [SerializeField] UnityEngine.UI.Image PasswordBorderlineImage;



    public override void Awake()
    {
        base.Awake();
        Instance = this;
        EnvironmentSetting = BuildData.GetEnvironment;
        EnablePopup(false);
        aja.AddMessageListener(LoginWebRequest, "Login");
        aja.AddMessageListener(LoginWebResult, "LoginResult");
        aja.AddMessageListener(ReturningToLogin, "ReturningToLogin");
        // The UI_LOGIN_TRY_LOGIN message ignores its parameters and simply runs TryLogin.
        aja.AddMessageListener((filter, p) => TryLogin(), "UI_LOGIN_TRY_LOGIN");

    }
    void Start()
    {
        EnablePopup(true);
        // Options are rebuilt from TextLocalizer.Languages. Each key is the shown text, and each
        // value is compared with CurrentLanguage to preselect index i. The indexes follow the
        // dictionary's enumeration order.
        LanguageDropdown.options.Clear();
        var currentLanguage = TextLocalizer.CurrentLanguage;
        int i = 0;
        foreach (KeyValuePair<string, string> language in TextLocalizer.Languages)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(language.Key);
            LanguageDropdown.options.Add(option);
            if (language.Value == currentLanguage)
            {
                LanguageDropdown.value = i;
            }

            i++;
        }
    }

    public void OnEnable()
    {
        // Both fields are emptied each time the component is enabled.
        UsernameInputField.text = "";
        PasswordInputField.text = "";
    }

    void EnablePopup(bool enable = true)
    {
        if (UIContainer != null) UIContainer.SetActive(enable);
    }

    void SetError(string errorMessage)
    {
        if (ErrorMessageText != null && ErrorMessage != null)
        {
            // The text is always localized and written. An empty message hides the box but leaves
            // the border colors as they were, while a non-empty message shows it and colors both
            // borders.
            ErrorMessageText.text = TextLocalizer.LocalizeString(errorMessage);
            if (!(string.IsNullOrEmpty(errorMessage)))
            {
                ErrorMessage.SetActive(true);

                PasswordBorderlineImage.color = new Color32(241, 97, 80, 255);

                EmailBorderlineImage.color = new Color32(241, 97, 80, 255);
            }
            else
                ErrorMessage.SetActive(false);
        }
    }

    public void PasswordVisibliltyButton()
    {
        bool isHidden = PasswordInputField.inputType == TMP_InputField.InputType.Password;
        // Swaps between masked and plain input. ForceLabelUpdate redraws the existing text under
        // the new type right away.
        PasswordInputField.inputType = isHidden ? TMP_InputField.InputType.Standard : TMP_InputField.InputType.Password;

        PasswordInputField.ForceLabelUpdate();

        HidePassword.SetActive(isHidden);
        ShowPassword.SetActive(!isHidden);
    }


    public void ForgotPassword()
    {
        aja.SendMessage("ShowPopup", "ResetPassword");
    }

    public void TryLogin()
    {
        // Login is attempted only when QRManager's fromCameraIntent is not NONE and the email
        // field has text.
        if (QRManager.Instance.fromCameraIntent == QRManager.QRReadIntent.NONE)
        {
            return;
        }

        if (!string.IsNullOrEmpty(UsernameInputField.text))
        {
            LoginWebRequest();
        }
    }

    async public void LoginWebRequest()
    {
        try
        {

            //Autofill test credentials when in a test environment
            AutoFillTestInfo();

            // Read after AutoFillTestInfo so any completed test values are the ones sent.
            var email = UsernameInputField.text;
            var password = PasswordInputField.text;

            UserData.User = new UserEntity() { email = email }; // Set user in user data as best we know now, this is needed for a later step in the login process

            aja.SendMessage("ShowPopup", "ProgressBar");
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Signing In";
            // Goes to this component's own "Login" listener, with "LoginResult" as the reply
            // message name.
            aja.SendMessage("Login", "", "", email, password, "LoginResult");
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message + " : " + e.StackTrace);
        }
    }

    async public void LoginWebRequest(string filter, object[] p)
    {
        string email = aja.ParseParam<string>(p, 0);
        string password = aja.ParseParam<string>(p, 1);
        string afterHandler = aja.ParseParam<string>(p, 2);
        // The endpoint template is fetched by name and filled with both values, then sent as a
        // background POST whose result goes to the message named by afterHandler.
        JSONEndPoint compare = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIAuthLogIn");
        compare.SetParamValue("email", email);
        compare.SetParamValue("password", password);

        WebRequestStruct endpoint2 = CAPINA.BuildWebRequest(compare, Method.POST, null, BuildData.GetClientInfo, 0);
        FendaTo.Services.APIService.BackgroundProcessAPIRequest(endpoint2, afterHandler);
    }
    async public void LoginWebResult(string filter, object[] p)
    {
        SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
        if (result.isSuccess)
        {
            var tokenResponse = JsonConvert.DeserializeObject<LoginData>(result.Message, JSONHelper.GetDefaultJSONSetting);
            // The access and refresh tokens are written to file under the returned user_id before
            // the service sign-in runs.
            await CAPI.StoreCookiesToFile(new[] { "accessToken", "refreshToken" }, tokenResponse.user_id);

            DesignWithBubblesService.Instance.AuthAPIResponse_SignIn(result.Message);
            SetError("");
            aja.SendMessage("HidePopup", "Login");
            // Check for app update since it does not trigger on app entering (it triggers on app launch)
            await BubblesAppManager.Instance.GetAppVersion();
        }
        else
        {
            LoginWebRequest_Fail(result);
            CAPI.ClearLocalCAPIData();
        }

    }

    public void LoginWebRequest_Fail(SimpleWebResult result)
    {
        // Stops when the object is gone, or when no user is set and the popup is inactive.
        if (this.gameObject == null || (UserData.User == null && !this.gameObject.activeInHierarchy))
        {
            return;
        }
        aja.SendMessage("HidePopup", "ProgressBar");
        EnablePopup(true);
        // With no user id, the server's error message selects the text. A message matching none of
        // the checks still shows the box and red borders with whatever text it last held.
        if (UserData.User == null || string.IsNullOrEmpty(UserData.User.id))
        {
            ErrorMessage.SetActive(true);

            PasswordBorderlineImage.color = new Color32(241, 97, 80, 255);

            EmailBorderlineImage.color = new Color32(241, 97, 80, 255);
            CAPIError error = JsonConvert.DeserializeObject<CAPIError>(result.Message);
            if (error.message.Contains("UserNotFoundException") || error.message.Contains("Incorrect username or password"))
            {
                SetError("Invalid login information. Please try again or click Forgot Password");
                UserData.User = null;
            }
            else if (error.message.Contains("Password attempts exceeded"))
            {
                SetError("Invalid Login attempts exceeded");
                UserData.User = null;
            }
            else if (error.message.Contains("User is not confirmed"))
            {
                // An unconfirmed user goes to sign-up with UserData.User kept, because
                // SignUpPopup(true) does not clear it.
                SetError("");
                SignUpPopup(true);
            }


        }
        else
        {
            // Only this branch deletes all prefs; the email stays in its field while the password
            // is emptied.
            Prefs.DeleteAllPrefs();
            UserData.User = null;
            PasswordInputField.text = "";//the login succeeded but something else failed - so clear out the fields

        }
    }


    public void SignUpPopup(bool continueSignup)
    {
        if (!continueSignup)
        {
            // Passing false drops the partial user before sign-up starts.
            UserData.User = null;
        }
        aja.SendMessage("ShowPopup", "SignUp");
    }



    public void AutoFillTestInfo()
    {
        // Acts only when both fields have text and the environment name contains "dev", "sandbox",
        // "qa" or "QA".
        if (string.IsNullOrEmpty(UsernameInputField.text) || string.IsNullOrEmpty(PasswordInputField.text))
        {
            return;
        }

        if (!EnvironmentSetting.Contains("dev") && !EnvironmentSetting.Contains("sandbox") && !EnvironmentSetting.Contains("qa") && !EnvironmentSetting.Contains("QA"))
        {
            return;
        }

        // An entry without "@" gets a test domain appended. The domain depends on whether
        // BuildData.ProductKey contains the fixed key.
        if (!UsernameInputField.text.Contains("@"))
        {
            //We know we are in a test environment, so let's auto-populate with the standard email
            if (BuildData.ProductKey.Contains("e3cfda4b-7071-43d1-aee1-1b5e5deb265a"))
            {
                UsernameInputField.text = UsernameInputField.text + "@partner.example";
            }
            else
            {
                UsernameInputField.text = UsernameInputField.text + "@testmail.example";
            }
        }

        // A password of "p", in any case, is replaced by the fixed test password.
        if (string.IsNullOrEmpty(PasswordInputField.text) || PasswordInputField.text.ToLower() == "p")
        {
            PasswordInputField.text = "TEST_PASSWORD_PLACEHOLDER";
        }

    }


    public void ChangeLanguageToggle(TMP_Dropdown dropdown)
    {
        // The selected text is mapped back through the same Languages dictionary. ChangeLanguage
        // is sent immediately only when the result differs from the current language.
        var language = dropdown.options[dropdown.value].text;
        dropdown.captionText.text = language;
        if (DraraVel.L10N.TextLocalizer.CurrentLanguage != TextLocalizer.Languages[language])
        {
            aja.SendMessageImmediate("ChangeLanguage", DraraVel.L10N.TextLocalizer.Languages[language]);

            Debug.Log("Changed language to " + language);
        }
    }

    public void ChangeEmailInputFieldBorderColor()
    {
        // A parseable address gets the accent border; anything else gets the neutral one, the same
        // neutral an empty password uses.
        if (IsValid(UsernameInputField.text))
        {
            EmailBorderlineImage.color = new Color32(0, 103, 126, 255);
        }
        else
        {
            EmailBorderlineImage.color = new Color32(209, 209, 214, 255);
        }
    }

    public void ChangePasswordInputFieldBorderColor()
    {
        if (PasswordInputField.text == "")
        {
            PasswordBorderlineImage.color = new Color32(209, 209, 214, 255);
        }
        else
        {
            PasswordBorderlineImage.color = new Color32(0, 103, 126, 255);
        }
    }

    public static bool IsValid(string emailAddress)
    {
        try
        {
            var addr = new System.Net.Mail.MailAddress(emailAddress);
            return addr.Host.Contains(".");
        }
        catch
        {
            return false;
        }
    }

    public void ReturningToLogin(string filter, object[] p)
    {
        ErrorMessage.SetActive(false);
        PasswordInputField.text = "";
        UsernameInputField.text = "";
        PasswordInputField.inputType = TMP_InputField.InputType.Password;
        HidePassword.SetActive(false);
        ShowPassword.SetActive(true);
        // Resets the form for a fresh visit. The borders are recomputed from the now empty fields,
        // so both turn neutral and any error coloring is removed.
        SignInButton.Deactivate();
        ChangeEmailInputFieldBorderColor();
        ChangePasswordInputFieldBorderColor();
    }
}
