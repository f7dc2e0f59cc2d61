/*
 * Runs a two-step sign-up popup. First comes a form that checks the email, password and
 * confirm-password fields as they are edited. Then comes a page where the user enters a
 * six-character code sent to that email. Each server call is a pair of event-bus messages: a Post
 * handler builds a POST request for a named endpoint and gives it to APIService along with the
 * name of the matching Result message, and that message's handler shows the outcome. The sign-up
 * button is enabled only while the email, password, match and policy flags all hold, and field
 * texts and page state are copied onto a paired PopupSignUp instance held in Other.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FendaTo.Framework;
using DG.Tweening;
using DraraVel;
using DraraVel.Eventing;
using DraraVel.L10N;
using Bubbles.Helpers;
using Bubbles.Popups.Navigation;
using RestService;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Newtonsoft.Json;
using RestIntegration;
using FendaTo.Services;
using TMPro;

public class PopupSignUp : MyMonoBehaviour
{
  // Sign Up Page Variables
  [SerializeField]
  private PopupSignUp Other;
  [Header("Sign Up Varibles")]
  [SerializeField]
  private GameObject SignUpPage;
  [SerializeField]
  private TextMeshProUGUI EmailTextPlaceholder;
  [SerializeField]
  private PopupButton PopupButton;
  [SerializeField]
  private PopupButton PopupConfirmEmailButton;
  [SerializeField]
  private TMP_InputField CreateEmailInput;
  [Space]
  private bool[] Conditions = new bool[5];
  [SerializeField]
  private int MinPasswordLength;
  [SerializeField]
  private TMP_InputField CreatePasswordInput;
  [SerializeField]
  private TMP_InputField ConfirmPasswordInput;
  /// <summary>
  /// Entry 0 colours an unmet password rule and entry 3 a met one, so the array needs at least four
  /// entries.
  /// </summary>
  [SerializeField]
  private Color[] ReqColors;
  [SerializeField]
  private GameObject HidePassword;
  [SerializeField]
  private GameObject ShowPassword;
  [SerializeField]
  private GameObject ConfirmHidePassword;
  [SerializeField]
  private GameObject ConfirmShowPassword;
  [SerializeField]
  private PopupButton ConfirmationButton;
  [SerializeField]
  private TextMeshProUGUI MessageSignUpPage;
  [SerializeField]
  private TextMeshProUGUI PrivacyPolicy;
  [SerializeField]
  private TextMeshProUGUI Terms;
  [Space]
  [SerializeField]
  private string ErrorIconSpriteName = "IconInfo";
  [SerializeField]
  private string SuccessIconSpriteName = "Icon feather-check-circle";

  [Space]
  [Header("Popup Panels")]
  [SerializeField]
  public GameObject EmailAlreadyInUsePanel;
  [SerializeField]
  public GameObject PasswordNoMatchPanel;
  [SerializeField]
  public GameObject PasswordReqPanel;

  /// <summary>
  /// One indicator per password rule, in this order: minimum length, uppercase, lowercase, digit,
  /// special character. Five entries are required.
  /// </summary>
  public Image[] PasswordStatus;

  // Confirmation Code Page Variables
  [Space]
  [Header("Confirmation Code Variables")]
  [SerializeField]
  private GameObject ConfirmationPage;
  [SerializeField]
  private TextMeshProUGUI MessageConfirmationPage;
  [SerializeField]
  private TMP_InputField ConfirmationCodeInput;
  [SerializeField]
  private GameObject ConfirmationInputBlocker;

  [Space]
  [Header("Button Press Manager")]
  [SerializeField]
  private ButtonPressManager ButtonPressManager_Signup;
  [SerializeField]
  private ButtonPressManager ButtonPressManager_Confirmation;
  /// <summary>
  /// Filled by SetPassword. SignUp sends this value, not whatever the password field holds at send
  /// time.
  /// </summary>
  private string UserPassword;

  [Space]
  [SerializeField]
  private Image EmailBorderlineImage;
  [SerializeField]
  private Image PasswordBorderlineImage;
  [SerializeField]
  private Image ConfirmPasswordBorderlineImage;

  /// <summary>
  /// IsValidated combines these four flags to decide whether the sign-up button may be enabled.
  /// </summary>
  private bool EmailIsValid;
  private bool PasswordIsValid;
  private bool ConfirmPasswordIsValid;
  private bool PoliciesAgreedTo;

  /// <summary>
  /// Caret index recorded after each code edit and reset to 0 when verification fails.
  /// </summary>
  private int previousIndex;

  public override void Awake()
  {
    base.Awake();

    Conditions[Conditions.Length - 1] = true;

    UIPopup uiPopup = gameObject.GetComponent<UIPopup>();
    // Overwrites any serialized value with the paired popup found through this object's UIPopup.
    // If there is no UIPopup component, Other becomes null.
    Other = uiPopup?.GetOtherObject<PopupSignUp>();
  }

  private void Start()
  {
    // An inactive instance registers no listeners, so it does not answer the sign-up messages or
    // their results.
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    aja.AddMessageListener(PostUser, "PostUser");
    aja.AddMessageListener(PostUserResult, "PostUserResult");

    aja.AddMessageListener(PostConfirmationCode, "PostConfirmationCode");
    aja.AddMessageListener(PostConfirmationCodeResult, "PostConfirmationCodeResult");

    aja.AddMessageListener(PostResendConfirmationCode, "PostResendConfirmationCode");
    aja.AddMessageListener(PostResendConfirmationCodeResult, "PostResendConfirmationCodeResult");
    
    // With no stored email, a blank user is created for the form to fill. Otherwise the account is
    // treated as created but unconfirmed: the email goes back into the field, a fresh code is
    // requested, and the confirmation page opens.
    if (UserData.User == null || string.IsNullOrEmpty(UserData.User.email))
    {
      UserData.User = new UserEntity();
    }
    else
    {
      CreateEmailInput.text = UserData.User.email;
      aja.SendMessage("PostResendConfirmationCode", "", "", CreateEmailInput.text, "PostResendConfirmationCodeResult");
      OpenConfirmation();
    }
  }

  private void Update()
  {
    // Enter submits whichever page is showing, but only while that page's button is enabled.
    // Escape returns to sign-in from either page.
    if (!ConfirmationPage.activeSelf)
    {
      if (PopupButton.IsActivated && Input.GetKeyDown(KeyCode.Return))
      {
        SignUp();
      }
    }
    else
    {
      if (PopupConfirmEmailButton.IsActivated && Input.GetKeyDown(KeyCode.Return))
      {
        ConfirmAccount();
      }
    }

    if (Input.GetKeyDown(KeyCode.Escape))
    {
      BackToSignIn();
    }
  }

  public void SetOther()
  {
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    // Copies the visible form and both message texts into the paired popup so its state matches
    // this one. Other must be assigned for this to run.
    Other.CreateEmailInput.text = CreateEmailInput.text;
    Other.CreatePasswordInput.text = CreatePasswordInput.text;
    Other.ConfirmPasswordInput.text = ConfirmPasswordInput.text;
    Other.MessageSignUpPage.text = MessageSignUpPage.text;
    Other.MessageConfirmationPage.text = MessageConfirmationPage.text;
  }

  public void SetEmail(TMP_InputField input)
  {
    // SignUp reads the email from here. Start creates UserData.User when it has no email, so it
    // exists by the time the form is edited.
    UserData.User.email = input.text;
  }

  public void SetPassword(TMP_InputField input)
  {
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    UserPassword = input.text;
    PasswordReqPanel.SetActive(false);
  }

  public void CheckEmailExists(TMP_InputField input)
  {
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    // Only marks condition 4. An email that is already taken is reported later, when
    // PostUserResult receives status 409.
    Conditions[4] = true;
  }

  public void CheckPasswordMatch(TMP_InputField input)
  {
    // Two empty fields also compare equal here and count as a match.
    if (ConfirmPasswordInput.text == CreatePasswordInput.text)
    {
      ConfirmPasswordBorderlineImage.color = new Color32(0, 103, 126, 255); //#00677E
      PasswordNoMatchPanel.SetActive(false);
      ConfirmPasswordIsValid = true;

      // The button is enabled only if email, password and policy agreement also hold.
      if (IsValidated())
      {
        PopupButton.Activate();
        PasswordNoMatchPanel.SetActive(false);
      }
    }
    else
    {
      // An empty confirm field is still a mismatch, but it gets no red border or warning, so
      // nothing is flagged before the user types.
      if (!(ConfirmPasswordInput.text == ""))
      {
        ConfirmPasswordBorderlineImage.color = new Color32(241, 97, 80, 255); //#F16150
        PasswordNoMatchPanel.SetActive(true);
      }

      ConfirmPasswordIsValid = false;
      PopupButton.Deactivate();
    }

    CheckConditions();
  }

  bool IsValidEmail(string email)
  {
    return Encode.EmailIsValid(email);
  }

  public bool SetIsEmailInCorrectFormat(bool correctFormat)
  {
    // An empty email field changes no state and returns false, leaving the border and button as
    // they were.
    if (string.IsNullOrEmpty(CreateEmailInput.text))
    {
      return false;
    }

    if (correctFormat)
    {
      EmailBorderlineImage.color = new Color32(0, 103, 126, 255); //#00677E
      EmailIsValid = true;

      if (IsValidated())
      {
        PopupButton.Activate();
      }
    }
    else
    {
      // A badly formatted email gets the neutral grey border here.
      // ChangeEmailInputFieldBorderColor turns it red while the field holds text.
      EmailBorderlineImage.color = new Color32(209, 209, 214, 255); //#D1D1D6 
      EmailIsValid = false;
      PopupButton.Deactivate();
    }

    return correctFormat;
  }

  public void IsEmailInCorrectFormat()
  {
    SetIsEmailInCorrectFormat(IsValidEmail(CreateEmailInput.text));
  }

  public void CheckIfValidEmail(TMP_InputField input)
  {
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    Conditions[3] = false;

    if (SetIsEmailInCorrectFormat(IsValidEmail(input.text))) Conditions[3] = true;

    CheckConditions();
  }

  public void CheckPasswordRequirements(TMP_InputField input)
  {
    if (!gameObject.activeInHierarchy)
    {
      return;
    }

    Conditions[1] = false;

    Conditions[2] = false;

    Color unmetColor = ReqColors[0];
    Regex digitRegex = new Regex("[0-9]+");
    Regex upperCaseRegex = new Regex("[A-Z]+");
    Regex lowerCaseRegex = new Regex("[a-z]+");
    // Only the listed symbols count as special characters, so a space, ~ or a quote does not
    // satisfy the rule. The trailing hyphen is literal because it is last in the class.
    Regex specialCharacterRegex = new Regex(@"[!@#$%^&*()_+=\[{\]};:<>|./?,-]");

    // Example with MinPasswordLength 8: "Abcdef1!" meets all five rules, while "abcdef1!" fails
    // only the uppercase rule and its second indicator stays unmet.
    bool hasMinLength = input.text.Length >= MinPasswordLength;
    bool hasUpperCase = upperCaseRegex.IsMatch(input.text);
    bool hasLowerCase = lowerCaseRegex.IsMatch(input.text);
    bool hasDigit = digitRegex.IsMatch(input.text);
    bool hasSpecialCharacter = specialCharacterRegex.IsMatch(input.text);

    PasswordStatus[0].color = hasMinLength ? ReqColors[3] : unmetColor;
    PasswordStatus[1].color = hasUpperCase ? ReqColors[3] : unmetColor;
    PasswordStatus[2].color = hasLowerCase ? ReqColors[3] : unmetColor;
    PasswordStatus[3].color = hasDigit ? ReqColors[3] : unmetColor;
    PasswordStatus[4].color = hasSpecialCharacter ? ReqColors[3] : unmetColor;

    if (hasMinLength && hasUpperCase && hasLowerCase && hasDigit && hasSpecialCharacter)
    {
      Conditions[2] = true;
      PasswordBorderlineImage.color = new Color32(0, 103, 126, 255); //#00677E
      PasswordIsValid = true;

      if (IsValidated())
      {
        PopupButton.Activate();
      }
    }
    else
    {
      Conditions[2] = false;
      PasswordBorderlineImage.color = new Color32(241, 97, 80, 255); //#F16150
      PasswordIsValid = false;

      // PasswordIsValid was just cleared, so IsValidated is false here and the button is always
      // deactivated on a failing password.
      if (!IsValidated())
      {
        PopupButton.Deactivate();
      }
    }
 
    // The requirements panel reopens on every password edit. The match check then reruns because
    // changing the first password can create or break a match with the confirm field.
    PasswordReqPanel.SetActive(true);
    CheckPasswordMatch(input);
    CheckConditions();
  }

  private void CheckConditions()
  {
    bool value = true;
    foreach (bool condition in Conditions)
    {
      value &= condition;
    }

    // After each validation step, the form is copied to the paired popup.
    SetOther();
  }

  public bool IsValidated()
  {
    // PoliciesAgreedTo comes from AgreeToPoliciesButton and the other three flags come from the
    // field checks. All four must be true.
    return EmailIsValid && PasswordIsValid && ConfirmPasswordIsValid && PoliciesAgreedTo;
  }

  void ShowMessage(string message, bool isError)
  {
    // For example, "at least VALUE characters" with a minimum of 8 becomes "at least 8
    // characters".
    string stringToAdd = message.Replace("VALUE", MinPasswordLength.ToString());

    TextMeshProUGUI messageBox;
    // Messages go to whichever page is active, so replies to code requests appear on the
    // confirmation page.
    if (SignUpPage.activeInHierarchy)
      messageBox = MessageSignUpPage;
    else
      messageBox = MessageConfirmationPage;

    // Errors get the error sprite tinted red and red text, while other messages get the success
    // sprite and green text. The markup is added before localization, so LocalizeString receives
    // the tagged string.
    if (isError)
      stringToAdd = "<sprite=\"" + ErrorIconSpriteName + "\" index=0 color=#FF0000>" +
                    "<color=red>" +
                    stringToAdd +
                    "</color>";
    else
      stringToAdd = "<sprite=\"" + SuccessIconSpriteName + "\" index=0>" +
                    "<color=#5BCF7B>" +
                    stringToAdd +
                    "</color>";

    messageBox.text = TextLocalizer.LocalizeString(stringToAdd);
    messageBox.gameObject.SetActive(true);
  }

  public void ShowPasswordRequirements()
  {
    PasswordReqPanel.SetActive(!PasswordReqPanel.activeInHierarchy);
  }

  public void BackToSignIn()
  {
    Debug.Log("Back To Sign In");
    // Sends ReturningToLogin, disables the buttons on both pages, then hides this popup.
    aja.SendMessage("ReturningToLogin");
    ButtonPressManagerUpdate_SignUp(false);
    ButtonPressManagerUpdate_Confirmation(false);
    aja.SendMessage("HidePopup", "SignUp");
  }

  public void PopupHide()
  {
    // Hides the login and sign-up popups together. This runs after a confirmation succeeds.
    aja.SendMessageImmediate("HidePopup", "Login");
    aja.SendMessageImmediate("HidePopup", "SignUp");
  }

  public void TogglePasswordVisablilty()
  {
    // toggle is true while the text is masked. Both fields switch mode together, ForceLabelUpdate
    // redraws them, and each field's show and hide icons swap to match.
    var toggle = CreatePasswordInput.inputType == TMP_InputField.InputType.Password;

    CreatePasswordInput.inputType = toggle ? TMP_InputField.InputType.Standard : TMP_InputField.InputType.Password;
    CreatePasswordInput.ForceLabelUpdate();

    ConfirmPasswordInput.inputType = toggle ? TMP_InputField.InputType.Standard : TMP_InputField.InputType.Password;
    ConfirmPasswordInput.ForceLabelUpdate();

    ShowPassword.SetActive(!toggle);
    HidePassword.SetActive(toggle);

    ConfirmShowPassword.SetActive(!toggle);
    ConfirmHidePassword.SetActive(toggle);
  }

  public void SignUp()
  {
    // The buttons stay locked until PostUserResult either opens the confirmation page or
    // re-enables them after a failure.
    ButtonPressManagerUpdate_SignUp(false);
    // PostUser reads email, password and the result message name as its parameters 0 to 2.
    aja.SendMessage("PostUser", "", "", UserData.User.email, UserPassword, "PostUserResult");
    MessageSignUpPage.gameObject.SetActive(false);
  }

  /// <summary>
  /// Clear the confirmation code input field when it is selected.
  /// </summary>
  public void SelectInput()
  {
    ConfirmationCodeInput.text = "";
  }

  IEnumerator PlaceCursor()
  {
    // Moves the caret to the end of the code text once the current frame has finished.
    yield return new WaitForEndOfFrame();
    ConfirmationCodeInput.MoveTextEnd(false);
  }

  /// <summary>
  /// Handle updates to the confirmation code. Editing stops once the user has typed in
  /// enough characters.
  /// </summary>
  /// <param name="input"></param>
  public void ConfirmCodeUpdate(TMP_InputField input)
  {
    Debug.Log("Confirm Code Update Text [" + new string('*', input.text.Length) + "]");
    Debug.Log(string.Format("Confirm Code Update Text Length [{0}]", input.text.Length));
    Debug.Log(string.Format("Confirm Code Update Carrat Position [{0}]", input.caretPosition));
    // At six characters the field stops accepting input, which matches
    // ConfirmationCodeInputComplete enabling confirm only at exactly six.
    if (input.text.Length >= 6)
    {
      input.DeactivateInputField(false);
    }

    PopupButton.Activate();
    int caretPosition = ConfirmationCodeInput.text.Length;
    previousIndex = caretPosition;
  }

  /// <summary>
  /// Handle the activation of the confirm button and send the confirmation code to the server.
  /// </summary>
  public void ConfirmAccount()
  {
    ButtonPressManagerUpdate_Confirmation(false);

    // Sends email, code, the password from the create field and the result message name, which
    // PostConfirmationCode reads as parameters 0 to 3.
    aja.SendMessage("PostConfirmationCode", "", "", CreateEmailInput.text, ConfirmationCodeInput.text,
      CreatePasswordInput.text, "PostConfirmationCodeResult");
  }

  /// <summary>
  /// Request a new confirmation code for the entered email. The request and its result
  /// are handled in two separate message calls.
  /// </summary>
  public void ResendConfirmationCode()
  {
    aja.SendMessage("PostResendConfirmationCode", "", "", CreateEmailInput.text,
      "PostResendConfirmationCodeResult");
  }

  public void OpenConfirmation()
  {
    // Switches this popup and, if present, the paired one to the confirmation page, and shows the
    // email the code was sent to.
    ConfirmationPage.SetActive(true);
    SignUpPage.SetActive(false);

    EmailTextPlaceholder.text = CreateEmailInput.text;

    if (Other != null)
    {
      Other.ConfirmationPage.SetActive(true);
      Other.SignUpPage.SetActive(false);

      if (Other != null)
        Other.EmailTextPlaceholder.text = CreateEmailInput.text;
    }
  }

  public void ConfirmationCodeInputComplete()
  {
    // Only a code of exactly six characters enables confirmation. Both shorter and longer codes
    // disable it.
    if (ConfirmationCodeInput.text.Length == 6)
    {
      PopupConfirmEmailButton.Activate();
    }
    else
    {
      PopupConfirmEmailButton.Deactivate();
    }
  }

  public void ButtonPressManagerUpdate_SignUp(bool activate)
  {
    // A missing manager is allowed and makes this call do nothing. The same holds for the
    // confirmation manager below.
    if (ButtonPressManager_Signup != null)
    {
      ButtonPressManager_Signup.ActivateButtons(activate);
    }
  }

  public void ButtonPressManagerUpdate_Confirmation(bool activate)
  {
    if (ButtonPressManager_Confirmation != null)
    {
      ButtonPressManager_Confirmation.ActivateButtons(activate);
    }
  }

  public void ResetButtons()
  {
    // Only the sign-up page's buttons are re-enabled here.
    ButtonPressManagerUpdate_SignUp(true);
  }

  /// <summary>
  /// Open the Terms of Use
  /// </summary>
  public async void OpenURL_BubblesTermsofUse_Button()
  {
    RedirectURL.OpenStaticURL(RedirectURL.StaticPage.Terms);
  }

  /// <summary>
  /// Open the Privacy Policy
  /// </summary>
  public async void OpenURL_BubblesPrivacyPolicy_Button()
  {
    RedirectURL.OpenStaticURL(RedirectURL.StaticPage.Privacy);
  }

  /// <summary>
  /// Open the support page
  /// </summary>
  public async void OpenSupportURL()
  {
    // UserData.User?.id passes a null id when there is no user object.
    await REST.OpenAuthorizedURL(UserData.User?.id, RedirectURL.Support);
  }

  public void ChangeEmailInputFieldBorderColor(TMP_InputField inputField)
  {
    // An empty field goes grey. Once there is text, the in-use warning is dismissed because the
    // email has changed, and the border turns red unless the format check passed.
    if (inputField.text == "")
    {
      EmailBorderlineImage.color = new Color32(209, 209, 214, 255); //#D1D1D6
    }
    else
    {
      EmailAlreadyInUsePanel.SetActive(false);

      if (!EmailIsValid) EmailBorderlineImage.color = new Color32(241, 97, 80, 255); //#F16150
    }
  }

  public void ChangePasswordInputFieldBorderColor(TMP_InputField inputField)
  {
    if (inputField.text == "")
    {
      PasswordBorderlineImage.color = new Color32(209, 209, 214, 255); //#D1D1D6

      PasswordReqPanel.SetActive(false);
    }
    else
    {
      PasswordReqPanel.SetActive(true);
    }
  }

  public void ChangeConfirmPasswordInputFieldBorderColor(TMP_InputField inputField)
  {
    // Any change to the confirm field hides the requirements panel. A non-empty field that does
    // not match keeps the red border.
    PasswordReqPanel.SetActive(false);

    if (inputField.text == "")
    {
      ConfirmPasswordBorderlineImage.color = new Color32(209, 209, 214, 255); //#D1D1D6
      PasswordNoMatchPanel.SetActive(false);
    }
    else
    {
      if (!ConfirmPasswordIsValid)
        ConfirmPasswordBorderlineImage.color = new Color32(241, 97, 80, 255); //#F16150
    }
  }

  public void AgreeToPoliciesButton()
  {
    // Each press flips the agreement, so a second press withdraws it and disables the button.
    PoliciesAgreedTo = !PoliciesAgreedTo;

    if (IsValidated())
      PopupButton.Activate();
    else
      PopupButton.Deactivate();
  }

  // ----------------------------
  // - Email Confirmation Logic -
  // ----------------------------

  void CodeVerification_Failed(string errorMsg)
  {
    // Shows the error, then clears the code and caret index so the code is entered again from the
    // start.
    ShowMessage(errorMsg, true);
    previousIndex = 0;
    ConfirmationCodeInput.text = "";
  }

  // The code that sends the request to create the user and attempt to login
  public void PostUser(string filter, object[] p)
  {
    var email = aja.ParseParam<string>(p, 0);
    var password = aja.ParseParam<string>(p, 1);
    var resultCallback = aja.ParseParam<string>(p, 2);

    // The endpoint is looked up by name and filled with email and password. The request runs in
    // the background, and the message named by resultCallback is raised with its result.
    var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPISignUp");
    endpoint.SetParamValue("email", email);
    endpoint.SetParamValue("password", password);

    var request = CAPINA.BuildWebRequest(
      endpoint,
      Method.POST,
      UserData.User.id,
      BuildData.GetClientInfo,
      0
    );

    APIService.BackgroundProcessAPIRequest(request, resultCallback);
  }

  // The code that sends back information about the user and takes them to the appropriate screen
  public void PostUserResult(string filter, object[] p)
  {
    var result = aja.ParseParam<SimpleWebResult>(p, 0);

    if (result.isSuccess)
    {
      OpenConfirmation();
    }
    else
    {
      // A failure re-enables the sign-up buttons so the user can retry, and the response body is
      // read as a CAPIError.
      ButtonPressManagerUpdate_SignUp(true);

      CAPIError error = JsonConvert.DeserializeObject<CAPIError>(result.Message);

      // Status 409 (conflict) shows the email-in-use panel and turns the email border red.
      if (error.status == 409)
      {
        EmailAlreadyInUsePanel.SetActive(true);
        EmailBorderlineImage.color = new Color32(241, 97, 80, 255); //#F16150
      }

      // The server's generic body-validation message is shown as "Invalid Email". Any other
      // message is shown as sent.
      error.message = error.message == "Invalid request body" ? "Invalid Email" : error.message;

      ShowMessage(error.message, true);
    }
  }

  // The code that sends the request to confirm the user account
  public void PostConfirmationCode(string filter, object[] p)
  {
    var email = aja.ParseParam<string>(p, 0);
    var code = aja.ParseParam<string>(p, 1);
    var password = aja.ParseParam<string>(p, 2);
    var resultCallback = aja.ParseParam<string>(p, 3);

    var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIVerify");
    endpoint.SetParamValue("email", email);
    endpoint.SetParamValue("code", code);
    endpoint.SetParamValue("password", password);

    var request = CAPINA.BuildWebRequest(
      endpoint,
      Method.POST,
      UserData.User.id,
      BuildData.GetClientInfo
    );

    APIService.BackgroundProcessAPIRequest(request, resultCallback);
  }

  // The code that sends back acknowledgement of code confirmation. If successful it logs the user in
  public async void PostConfirmationCodeResult(string filter, object[] p)
  {
    var result = aja.ParseParam<SimpleWebResult>(p, 0);
    var email = CreateEmailInput.text;
    
    if (result.isSuccess)
    {
      VerificationData verificationData =
        JsonConvert.DeserializeObject<VerificationData>(result.Message, JSONHelper.GetDefaultJSONSetting);

      // Without a user_id in the response, this falls back to PopupLogin's login request.
      // Otherwise it builds the user from the returned id and the typed email, passes the access
      // and refresh token cookie names with that id to CAPI.StoreCookiesToFile, and then starts
      // the login routine.
      if (string.IsNullOrEmpty(verificationData.user_id))
      {
        PopupLogin.Instance.LoginWebRequest();
      }
      else
      {
        UserData.User = new UserEntity
        {
          id = verificationData.user_id,
          email = email
        };

        await CAPI.StoreCookiesToFile(new[] {"accessToken", "refreshToken"}, UserData.User.id);
        DesignWithBubblesService.Instance.LoginRoutine();
      }

      // Both paths show the server's message as a success and then hide the login and sign-up
      // popups.
      ShowMessage(verificationData.message, false);
      PopupHide();
    }
    else
    {
      // A failure re-enables the confirmation buttons and clears the code through
      // CodeVerification_Failed.
      ButtonPressManagerUpdate_Confirmation(true);

      CAPIError error = JsonConvert.DeserializeObject<CAPIError>(result.Message);
      CodeVerification_Failed(error.message);
    }
  }

  // The code that sends the request to resend the verification code
  public void PostResendConfirmationCode(string filter, object[] p)
  {
    var email = aja.ParseParam<string>(p, 0);
    var resultCallback = aja.ParseParam<string>(p, 1);

    // Only the email is needed to resend. The result message name is taken from parameter 1.
    var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIResendConfirmationCode");
    endpoint.SetParamValue("email", email);

    var request = CAPINA.BuildWebRequest(
      endpoint,
      Method.POST,
      UserData.User.id,
      BuildData.GetClientInfo
    );

    APIService.BackgroundProcessAPIRequest(request, resultCallback);
  }

  // The code that sends acknowledgement of having resent the verification code
  public void PostResendConfirmationCodeResult(string filter, object[] p)
  {
    var result = aja.ParseParam<SimpleWebResult>(p, 0);

    // Success shows a fixed message. Failure shows the server's message from the CAPIError body.
    if (result.isSuccess)
    {
      ShowMessage("New confirmation code sent", false);
    }
    else
    {
      CAPIError error = JsonConvert.DeserializeObject<CAPIError>(result.Message);
      ShowMessage(error.message, true);
    }
  }
}
