/*
 * Sample project info popup: Escape hides it under the SampleProjectInfo name, and the support
 * button opens the support page through an authorized URL.
 */
using RestIntegration;
using UnityEngine;

public class SampleProjectPopup : MyMonoBehaviour
{
    public async void SupportPageButton() {
        // With no logged-in user, the id passed is null.
        await REST.OpenAuthorizedURL(UserData.User?.id, $"/support");
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            aja.SendMessage("HidePopup", "" ,"", "SampleProjectInfo");
        }
    }
}
