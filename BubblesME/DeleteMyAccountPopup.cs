/*
 * Shows the account-deletion popup and runs the deletion through aja messages. Users with a Pro
 * workspace get a page that only lists those workspaces; other users get the password page, which
 * lists their personal workspaces. The delete button sends "DeleteAccount", whose listener posts
 * the request in the background and names "DeleteAccountResult" as the reply. That reply logs the
 * user out on success or shows the password warning on a 400.
 */
using System.Collections.Generic;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using Bubbles.Popups;
using Bubbles.Popups.Navigation;
using FendaTo.Services;
using UnityEngine.Assertions;

public class DeleteMyAccountPopup : MyMonoBehaviour
{
    [SerializeField] GameObject DeleteAccountPageContainer;
    [SerializeField] GameObject CannotDeletePageContainer;
    [SerializeField] TMP_InputField PasswordInput;
    [SerializeField] TextMeshProUGUI DeleteAccountWorkspacesText;
    [SerializeField] TextMeshProUGUI CannotDeleteWorkspacesText;
    [SerializeField] PopupButton DeleteMyAccountButton;
    [SerializeField] GameObject WarningInvalidPassword;
    [SerializeField] GameObject HidePassword;
    [SerializeField] GameObject ShowPassword;

    void Start()
    {
        bool IsUserProPlan = UserData.HasProWorkspace;
        List<NodeModel> userWorkspaces = null;

        if (IsUserProPlan)
        {
            DeleteAccountPageContainer.SetActive(false);
            CannotDeletePageContainer.SetActive(true);
            userWorkspaces = UserData.GetWorkspacesByType("Pro", true);
            CannotDeleteWorkspacesText.text = CreateWorkspaceNames(userWorkspaces);
        }
        else
        {
            DeleteAccountPageContainer.SetActive(true);
            CannotDeletePageContainer.SetActive(false);
            // Get user personal workspaces to display to the user (only these are going to be delete if user deletes his account)
            userWorkspaces = UserData.GetWorkspacesByType("Personal", true);
            DeleteAccountWorkspacesText.text = CreateWorkspaceNames(userWorkspaces);
        }

        aja.AddMessageListener(DeleteAccount, "DeleteAccount", "", "");
        aja.AddMessageListener(DeleteAccountResult, "DeleteAccountResult", "", "");
        WarningInvalidPassword.SetActive(false);
    }

    /// <summary>
    /// Joins the names with ", " and leaves no trailing separator; an empty list gives an empty
    /// string.
    /// </summary>
    public string CreateWorkspaceNames(List<NodeModel> workspaces)
    {
        string userWorkspacesNames = "";
        for (int i = 0; i < workspaces.Count; i++)
        {
            NodeModel workspace = workspaces[i];
            userWorkspacesNames += (i < workspaces.Count - 1) ? workspace.name + ", " : workspace.name;
        }
        return userWorkspacesNames;
    }

    /// <summary>
    /// The delete button stays inactive while the password field is empty.
    /// </summary>
    public void PasswordValidation()
    {
        if (PasswordInput.text == "")
        {
            DeleteMyAccountButton.Deactivate();
        } 
        else
        {
            DeleteMyAccountButton.Activate();
        }        
    }

    public void DeleteAccountButton()
    {
        WarningInvalidPassword.SetActive(false);
        // The fourth argument, "DeleteAccountResult", arrives in DeleteAccount as parameter 0, and
        // the password arrives as parameter 1.
        aja.SendMessage("DeleteAccount", "", "", "DeleteAccountResult", PasswordInput.text);      
    }

    /// <summary>
    /// Closes the settings, workspace and deletion popups before forcing the logout.
    /// </summary>
    void LogoutUser()
    {
        aja.SendMessage("HidePopup", "AccountSettings");
        aja.SendMessage("HidePopup", "WorkspacesMenu");
        aja.SendMessage("HidePopup", "DeleteMyAccount");
        REST.ForceLogout();
    }

    public async void ContactSupportButton()
    {
        await REST.OpenAuthorizedURL(UserData.User.id, "/support");
    }

    public async void ChangeSettingsButton()
    {
        await REST.OpenAuthorizedURL(UserData.User.id, "/account/profile");
    }

    public void DeleteAccount(string filter, object[] p)
    {
        string result = aja.ParseParam<string>(p, 0);
        string password = aja.ParseParam<string>(p, 1);
        JSONEndPoint endPoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIAccountDelete", "");
        endPoint.SetParamValue("password", password);
        // The result name is passed along so the API reply comes back as a "DeleteAccountResult"
        // message.
        APIService.BackgroundProcessAPIRequest(endPoint.BuildWebRequest(Method.POST, UserData.User.id, null, BuildData.GetClientInfo), result, "");
    }

    public void DeleteAccountResult(string filter, object[] p)
    {
        SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
        if (result.isSuccess)
        {
            LogoutUser();
        } 
        else
        {
            // Only code 400 is treated as a wrong password; any other failure leaves the popup
            // unchanged.
            if (result.Code == 400)
            {
                WarningInvalidPassword.SetActive(true);
            }
        }       
    }

    public void ClosePopup()
    {
        aja.SendMessage("HidePopup", "DeleteMyAccount");
    }

    /// <summary>
    /// Flips the field between masked and plain text. ForceLabelUpdate redraws the current text in
    /// the new mode, and the two icons swap to match.
    /// </summary>
    public void PasswordVisibliltyButton()
    {
        bool passwordIsHidden = PasswordInput.inputType == TMP_InputField.InputType.Password;
        PasswordInput.inputType = passwordIsHidden ? TMP_InputField.InputType.Standard : TMP_InputField.InputType.Password;
        PasswordInput.ForceLabelUpdate();
        HidePassword.SetActive(passwordIsHidden);
        ShowPassword.SetActive(!passwordIsHidden);
    }
}
