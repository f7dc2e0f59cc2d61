/*
 * A measure toolbar button whose icon follows event counters instead of clicks. Clicking only
 * flips State, while ROOM_SETTINGS_ACTIVE and overlay events adjust panelActive and overlayActive
 * and refresh the sprite.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Bubbles.UI.ME.METoggle;

namespace Bubbles.UI.ME
{
    public class METoggleMeasure : METoggle
    {
        public void Start()
        {
            panelActive = 0;
            overlayActive = 0;

            aja.AddMessageListener(OnMeasureActive, "ROOM_SETTINGS_ACTIVE", "TOGGLE", "");
            aja.AddMessageListener(OnOverlayActive, "ROOM_SETTINGS_OVERLAY_ACTIVE", "TOGGLE", "");
            base.Start();
        }

        protected override void OnDestroy()
        {
            aja.Destroy();
            base.OnDestroy();
        }

        /// <summary>
        /// Expects a bool followed by a target string. The sprite is refreshed for any panel or
        /// close_all target, but only measure or close_all targets move the counter.
        /// </summary>
        private void OnMeasureActive(string messageName, object[] p)
        {
            if (p != null && p.Length > 1)
            {
                var isActive = (bool)p[0];
                var target = (string)p[1];
                if (target.ContainsCaseInsensitive("panel") || target.ContainsCaseInsensitive("close_all"))
                {
                    Debug.Log(String.Format("OnMeasureActive - Target: {0}, isActive: {1}", target, isActive));
                    if (target.ContainsCaseInsensitive("measure") || target.ContainsCaseInsensitive("close_all"))
                    {
                        Debug.Log("Detected measure");
                        AdjustActiveCounter(isActive, ref panelActive);
                    }
                    SetSpriteState();
                }
            }
        }

        private void OnOverlayActive(string messageName, object[] p)
        {
            // Example: with the measure panel open and an overlay open the counts are 1 + 1, so
            // the icon stays lit until both have closed.
            AdjustActiveCounter(aja.ParseParam<bool>(p, 0), ref overlayActive);
            SetSpriteState();
        }

        protected override void OnToggleOFF()
        {
            SetStateOFF();
        }

        protected override void OnToggleON()
        {
            SetStateON();
        }
    }
}
