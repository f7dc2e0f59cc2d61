/*
 * Holds a static reference to the last-awakened instance and an inspector list of panels. It
 * reports whether any of them is showing and can hide them all, broadcasting for each visible
 * panel the ROOM_SETTINGS_ACTIVE toggle with false and the panel name.
 */
using DraraVel.Context;
using System.Collections.Generic;
using UnityEngine;

namespace Bubbles.UI.ME.Managers
{
    public class PanelsManager : MonoBehaviour
    {
        private static PanelsManager instance;

        #region PUBLIC
        public static PanelsManager Instance { get { return instance; } }

        [Header("CORE")]
        public List<GameObject> Panels;
        #endregion

        #region UNITY METHODS

        private void Awake()
        {
            // Each Awake overwrites the reference, so with several instances the last to wake
            // wins; Instance is null until then.
            instance = this;
        }
        #endregion

        public bool IsAnyPanelVisible()
        {
            foreach (var item in Panels)
            {
                if (item.activeInHierarchy)
                {
                    return true;
                }
            }
            return false;
        }

        public void ResetPanels()
        {
            foreach (var item in Panels)
            {
                if (item.activeInHierarchy)
                {
                    Debug.Log($"{System.Reflection.MethodBase.GetCurrentMethod().Name}::ROOM_SETTINGS_ACTIVE, TOGGLE, {gameObject.name}, false, {item.name}");
                    // Sent immediately, before the panel is hidden, so listeners react while it is
                    // still active.
                    BasicContext.EventManager.BroadcastEventImmediate(
                        "ROOM_SETTINGS_ACTIVE", "TOGGLE", gameObject.name, new object[] { false, item.name });
                    item.SetActive(false);
                }
            }
        }
    }
}
