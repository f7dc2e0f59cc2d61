/*
 * Plays the URL passed as the second popup parameter, the HD feed sent by CameraBillboard, on its
 * stream when the popup starts.
 */
using DraraVel.Eventing;
using FendaTo.Framework;
using UnityEngine;
using EvnoTra.SecuritySystems.VLC;

public class FullScreenCameraFeedPopup : MonoBehaviour
{
    [SerializeField] BaseVLCStream _vlcStream;

    private void Start()
    {
        string url = (string)PopupManager.GetPopupParameters("FullScreenCameraPopup")[1];
        _vlcStream.gameObject.SetActive(true);
        _vlcStream.Play(url, true);
    }
}
