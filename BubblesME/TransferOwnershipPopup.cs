/*
 * Reads a node id and a new owner id from the popup's parameters. On submit, it sends
 * ChangeNodeOwner with them and hides itself.
 */
using FendaTo.Framework;
using DraraVel;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using UnityEngine;
using UnityEngine.UI;
using static DraraVel.Eventing.ODD_EventManager;
using DG.Tweening;

public class TransferOwnershipPopup : MyMonoBehaviour
{
  private string nodeId;
  private string newOwnerUserId;

  public void Start()
  {
    // Parameters 1 and 2 must be strings holding the node id and the new owner id, so the array
    // needs at least three entries.
    object[] parameters = FendaTo.Framework.PopupManager.GetPopupParameters(PopupName.TransferOwnership, true);
    nodeId = (string)parameters[1];
    newOwnerUserId = (string)parameters[2];
  }

  public void Submit()
  {
    aja.SendMessage("ChangeNodeOwner", "", "", nodeId, newOwnerUserId);
    PopupHide();
  }

  public void PopupHide()
  {
    aja.SendMessage("HidePopup", FendaTo.Framework.PopupName.TransferOwnership);
  }
}
