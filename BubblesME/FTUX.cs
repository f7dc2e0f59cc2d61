/*
 * Button handlers for the first-use help screens: one shows the desktop instruction container, one
 * closes the help popups, and the others open fixed video links or an authorized support page for
 * the current user.
 */
using FendaTo.Framework;

using RestIntegration;

using UnityEngine;

public class FTUX : MyMonoBehaviour {

    [SerializeField] GameObject TabletInstructionContainer;
    [SerializeField] GameObject DesktopInstructionContainer;

    const string IntroVideoUrl = "https://www.youtube.com/watch?v=CekuR1iLkuc";

    // For Main Menu
    public void OpenMEInstructionPanel() {
        DesktopInstructionContainer.SetActive(true);
    }

    public void CloseFTUXButton() {
        
        // One HidePopup message is sent for each of four popup names, so the same handler can be
        // wired to a button on any of those help popups.
        aja.SendMessage("HidePopup", new object[] { "PreMeFTUX" });
        aja.SendMessage("HidePopup", new object[] { "MeFTUX" });
        aja.SendMessage("HidePopup", new object[] { "CompetitionFTUX" });
        aja.SendMessage("HidePopup", new object[] { "MeFTUXCS3D" });
    }

    public async void OpenSupportURLButton() {
        // The button handler returns before this await completes, and no caller sees a failure
        // from it.
        await REST.OpenAuthorizedURL(UserData.User.id, "/support");
    }

    public void OpenIntroVideo() {
        Application.OpenURL(IntroVideoUrl);
    }
    public void OpenGettingStartedVideo() {
        Application.OpenURL("https://www.youtube.com/watch?v=coPzKl-34cE");
    }

    public void OpenCompetitionsURL() {
        Application.OpenURL("https://www.youtube.com/watch?v=fG0Fcb4e5BY");
    }
}
