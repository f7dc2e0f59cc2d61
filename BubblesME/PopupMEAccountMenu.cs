/*
 * Account menu popup that hides the wiring toolbar on wake and offers exit, help guide, support
 * and export actions. Export is deferred: ExportScene stores "export-<format>" in MenuAction and
 * hides the popup. Only when this popup's "PopupHidden" message arrives is the progress bar shown
 * and "ExportScene" sent. Exit hides the menu and asks for the current floor's existence to be
 * checked.
 */
using System;
using FendaTo;
using Bubbles;
using DG.Tweening;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PopupMEAccountMenu : PopupBehaviour
{
	[SerializeField] private ButtonPressManager ButtonPressManager;
    private string MenuAction = "";
	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			PopupHide();
		}
	}

	public override void Awake()
	{
		base.Awake();
		aja.AddMessageListener(OnPopupHidden, "PopupHidden", PopupName);
        aja.SendMessage("HidePopup", "", "", new object[] {"WiringToolbar"});
    }

	private void OnPopupHidden(string eventFilter, object[] p)
    {
        // A hide with no export request leaves MenuAction empty, and nothing happens here.
        if (MenuAction.Contains("export"))
        {
            string formatType = "USD";

            // The format is the second hyphen-separated part, e.g. "export-FBX" gives "FBX";
            // without a hyphen it stays "USD".
            if (MenuAction.Contains("-"))
                formatType = MenuAction.Split("-")[1];

            // Cleared before exporting so a later hide does not export again.
            MenuAction = "";

            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Exporting Scene...";
			aja.SendMessageImmediate("ShowPopup", new object[] {"ProgressBar"});

			aja.SendMessage("ExportScene", formatType);
        }
	}

#region Settings
	public void ExitButton()
	{
        Hide();
		CheckNodeExists();
    }
    public void QuickHelpGuideButton()
    {
        Hide();
        if (UserData.CurrentWorkspaceNode.IsCompetition)
        {
            aja.SendMessage("ShowPopup", new object[] { "CompetitionFTUX" });
        }
        else
        {
            // Competition workspaces take precedence; otherwise product index 0 gets the MeFTUX
            // guide and any other index the CS3D variant.
            if (RoleData.GetProductIndex(BuildData.ProductKeyProduct) == 0)
            {
                aja.SendMessage("ShowPopup", new object[] { "MeFTUX" });
            }
            else
            {
                aja.SendMessage("ShowPopup", new object[] { "MeFTUXCS3D" });
            }
        }
    }

    public async void GoToSupportButton()
    {
        await REST.OpenAuthorizedURL(UserData.User.id, "/support");
    }
#endregion

#region Navigation
	private void ButtonPressManagerUpdate(bool activate)
	{
		if(ButtonPressManager != null) {
			ButtonPressManager.ActivateButtons(activate);
		}
	}

    public void ExportScene(string formatType = "USD")
    {
        MenuAction = "export-" + formatType;
        PopupHide();
    }

	public void PopupHide()
	{
        // Disables the ButtonPressManager buttons before hiding; nothing in this class enables
        // them again.
        ButtonPressManagerUpdate(false);
        Hide();
	}
	public void NodeExists()
	{
		aja.SendMessage("ExitME");
		aja.SendMessage("FloorManagerButtonExit");
    }

    public void NodeDoesNotExist()
	{
	
	}

	public void CheckNodeExists()
    {
	    aja.SendMessage("ShowPopup", "", "", new object[] {"ProgressBar"});
        // Requires UserData.CurrentFloorNode to be set; sends its id and type id with
        // "FloorManager" and "CheckNodeExists" as the remaining parameters.
        aja.SendMessage("PostNodeExists", "", "", new object[] { UserData.CurrentFloorNode.id, UserData.CurrentFloorNode.typeId,  "FloorManager", "CheckNodeExists" });
	}
#endregion
}
