/*
 * Design challenge popup: starting only logs a line, and hiding sends HidePopup through aja.
 */
using UnityEngine;

public class PopupDesignChallenge : MyMonoBehaviour
{

    public override void Awake()
    {
        base.Awake();
    }

    public void StartChallenge()
    {
        Debug.Log("Start Challenge");
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }

}
