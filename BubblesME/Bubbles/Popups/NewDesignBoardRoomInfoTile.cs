/*
 * Shows one room's name and subtotal as a row inside the floor totals block; the board fills it at
 * creation, and the room updates its cost label when its subtotal changes.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.Popups
{
    public class NewDesignBoardRoomInfoTile : MyMonoBehaviour
    {
        #region MEMBERS

        [Header("VISUAL REFERENCES")]
        [SerializeField]
        private TextMeshProUGUI RoomTitle;
        [SerializeField]
        private TextMeshProUGUI RoomCost;

        [Space]
        [SerializeField]
        private Image Background;

        public float RoomSubtotal { get; private set; }
        #endregion

        #region CORE
        public void Init(string title, float cost) 
        {
            // -1 maps to 0; any other value is kept as it is.
            RoomSubtotal = cost == -1 ? 0 : cost;
            RoomTitle.text = title.Replace('_', ' ');
            RoomCost.text = RoomSubtotal.ToString("C2", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Updates only the label, so RoomSubtotal keeps the value set in Init.
        /// </summary>
        public void SetRoomTotal(float cost)
        {
            RoomCost.text = cost.ToString("C2", CultureInfo.CurrentCulture);
        }

        public void SetBackground(bool active) { Background.enabled = active; }
        #endregion
    }
}
