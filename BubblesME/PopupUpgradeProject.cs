/*
 * Upgrade or downgrade popup for a project. SetProjectId looks up the project by the uuid in
 * PassThruData. Commercial projects get the downgrade button with "Revert to Basic" wording; all
 * others get the upgrade button with browser wording.
 */
using DraraVel.L10N;
using RestIntegration;
using TMPro;
using UnityEngine;

public class PopupUpgradeProject : MyMonoBehaviour
{
    private NodeModel CurrentProjectNode;
    private bool isPremium;
    public GameObject UpgradeButton;
    public GameObject DowngradeButton;
    public TextMeshProUGUI upgradeText;
    public TextMeshProUGUI titleText;

    public override void Awake(){
        base.Awake();
    }

    public void SetProjectId()
    {
        CurrentProjectNode = UserData.GetNode(NodeType.Project, CallbackObject.PassThruData);
        // Only ProjectProperty.Commercial counts as premium; every other property shows the
        // upgrade path.
        isPremium = CurrentProjectNode.ProjectProperty == ProjectProperty.Commercial;
        DowngradeButton.SetActive(isPremium);
        UpgradeButton.SetActive(!isPremium);
        if (isPremium) {                                                    // if premium (is downgrade)
            titleText.text = TextLocalizer.LocalizeString("Revert to Basic");
            upgradeText.text = TextLocalizer.LocalizeString("Downgrading this project will remove co-op features and access to design board.");
        }
        else {
            titleText.text = TextLocalizer.LocalizeString("Open Browser");   // if not premium (upgrade)
            upgradeText.text = TextLocalizer.LocalizeString("You will be directed to Design With BubblesTM's payment page in a new browser window."); 
        }
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }
}
