/*
 * Turns PopupManager.NoMouseZoom on while this object exists and off when it is destroyed.
 */
using FendaTo.Framework;
using DraraVel;
using UnityEngine;


public class RoomDetailsRoomType : MyMonoBehaviour
{
    private static bool Ready;
    void Start()
    {
        PopupManager.NoMouseZoom = true;
    }

    void OnDestroy()
    {
        PopupManager.NoMouseZoom = false;
    }
}
