/*
 * Account profile popup for name, phone and language. Awake caches the stored user record. Start
 * fills the language dropdown with the keys of TextLocalizer.Languages, selects the entry whose
 * value equals CurrentLanguage, and copies the user's names and phone into the fields. OnExitSave
 * requires both names, writes them and the phone into UserData.User, stores the record, sends
 * PatchUser and hides the popup. A dropdown change switches the language at once.
 */
using Bubbles.Forms;
using DraraVel.L10N;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;

public class PopupProfileInfo : MyMonoBehaviour
{
    #region CORE 
    
    [Header("CORE")]

    [SerializeField]
    private TMP_InputField FirstNameField;

    [SerializeField]
    private TMP_InputField LastNameField;

    [SerializeField]
    private TMP_InputField PhoneNumberField;

    [SerializeField]
    private TMP_Dropdown LanguageDropdown;

    #endregion

    #region FORM MESSAGE

    [Header("FORM MESSAGE")]

    [SerializeField]
    private FormMessage FormMessage;

    #endregion

    #region ELEMENTS

    [SerializeField]
    private ButtonPressManager ButtonPressManager;
    
    #endregion

    #region OTHER

    private UserEntity user;

    #endregion

    private void Init()
    {
        user = UserData.GetUserRecord();
    }

    public override void Awake()
    {
        base.Awake();
        Init();
    }

    void Start()
    {
        //POPULATE
        LanguageDropdown.options.Clear();
        string currentLangText = TextLocalizer.CurrentLanguage;
        int idx = 0;
        foreach (var item in TextLocalizer.Languages)
        {
            TMP_Dropdown.OptionData newOption= new TMP_Dropdown.OptionData(item.Key);
            LanguageDropdown.options.Add(newOption);
            if (item.Value == currentLangText)
            {
                // The index follows the iteration order of Languages, so option i is the i-th key.
                LanguageDropdown.value = idx;
            }
            idx++;
        }

        FirstNameField.text = user.given_name;
        LastNameField.text = user.family_name;
        // Calls GetPhoneNumber with false here; SaveData converts back with true.
        PhoneNumberField.text = user.phone_number.GetPhoneNumber(false);

        if (FormMessage.IsVisible())
        {
            // Clears any form message left over from an earlier open.
            FormMessage.Hide();
        }
    }

    public void OnExitSave()
    {
        // Only the first and last names are required; the phone may be empty.
        if (string.IsNullOrEmpty(FirstNameField.text) || string.IsNullOrEmpty(LastNameField.text))
        {
            FormMessage.ShowPredefined(FormMessage.FormMessagePredefinedType.ERROR_MISSING_REQUIRED_FIELDS);
            // Re-enables input so the fields can be corrected; the save path leaves the buttons
            // off through PopupHide.
            ButtonPressManagerUpdate(true);
            return;
        }

        SaveData();

        PopupHide();
    }

    private void SaveData()
    {
        UserData.User.given_name = FirstNameField.text;
        UserData.User.family_name = LastNameField.text;
        UserData.User.phone_number = PhoneNumberField.text.GetPhoneNumber(true);

        // SetUserRecord runs before PatchUser is sent, so the record is stored whatever the patch
        // result.
        UserData.SetUserRecord();

        // The parameters carry the user and the name of the message that receives the result.
        aja.SendMessage("PatchUser", "", "", new object[] { UserData.User, "PatchUserResult" });

        Debug.Log("[" + LogManager.LogFilter + "] AccountSettings.Profile --> Update User Node", this);
    }

    public void PopupHide()
    {
        ButtonPressManagerUpdate(false);
        aja.SendMessage("CloseWorkspacesSubMenu");
        aja.SendMessage("HidePopup", "AccountSettings_EditProfile");
    }

    private void ButtonPressManagerUpdate(bool activate)
    {
        if (ButtonPressManager != null)
        {
            ButtonPressManager.ActivateButtons(activate);
        }

        // The language dropdown is locked and unlocked together with the buttons.
        if (LanguageDropdown != null)
        {
            LanguageDropdown.interactable = activate;
        }

    }


    public void ChangeLanguageToggle(TMP_Dropdown dropdown)
    {
        string text = dropdown.options[dropdown.value].text;
        // The caption is set by hand to the chosen option's text.
        dropdown.captionText.text = text;

        //Change Language
        if(TextLocalizer.CurrentLanguage != TextLocalizer.Languages[text])
        {
            // Sent only when the mapped value differs from CurrentLanguage, so picking the same
            // language again sends nothing.
            aja.SendMessageImmediate("ChangeLanguage", TextLocalizer.Languages[text]);
            Debug.Log("Changed language to " + text);
        }
    }
}
