/*
 * Closes the competitions welcome popup by sending HidePopup without naming a popup.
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

public class WelcomeToCompetitionsPopup : MyMonoBehaviour
{
  public void ClosePopup()
  {
    aja.SendMessage("HidePopup");
  }
}
