/*
 * Holds a panel's category string and an inspector-assigned list of smart-icon toggles, which
 * GetToolbarButtons returns as the same list instance.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Bubbles.UI.ME
{
    public class MEPanelSmartIcons : MEPanel
    {
        #region Fields
        [Header("CORE")]
        public string Category;

        [SerializeField]
        private List<METoggleSmartIcons> ToolbarButtons;
        #endregion // Fields

        #region Geters and Seters
        public List<METoggleSmartIcons> GetToolbarButtons()
        {
            return ToolbarButtons;
        }
        #endregion // Geters and Seters


    }
}
