/*
 * Shows one card's title and cost as a row in the room's list, with a background the room switches
 * on for alternate rows.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.Popups
{
    public class DesignBoardCardInfoTile : MyMonoBehaviour
    {
        #region MEMBERS
        [Header("VISUAL REFERENCES")]
        [SerializeField]
        private TextMeshProUGUI CardTitle;
        [SerializeField]
        private TextMeshProUGUI CardCost;

        [Space]
        [SerializeField]
        private Image Background;

        public float BubbleCost { get; private set; }
        #endregion

        #region CORE
        public void Init(string title, float cost) 
        {
            // Only -1 becomes 0, so a card with no price lists 0.00; other values, negatives
            // included, are kept as they are. Underscores in the title become spaces.
            BubbleCost = cost == -1 ? 0 : cost;
            CardTitle.text = title.Replace('_',' ');
            CardCost.text = BubbleCost.ToString("C2", CultureInfo.CurrentCulture);
        }

        public void SetBackground(bool active) { Background.enabled = active; }
        #endregion
    }
}
