/*
 * Builds one board section, for a room or for unassigned icons, holding a card and a matching info
 * row per icon, a subtotal label, and a link to the room's row in the floor totals. Cost changes
 * flow upward: a card calls UpdateSubTotal, which refreshes this label and the room row and then
 * asks the DesignBoard to sum all rooms again. When deletions leave no visible rows, the section
 * and its total row are hidden.
 */
using Bubbles.Helpers;
using RestIntegration;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.Popups
{
    public class DesignBoardRoom : MonoBehaviour
    {
        #region MEMBERS
        [Header("CORE")]
        public List<DesignBoardCard> Cards;
        public List<DesignBoardCardInfoTile> CardInfoTiles;

        [Header("REFERENCES")]
        [SerializeField]
        private TextMeshProUGUI RoomName;
        [SerializeField]
        private TextMeshProUGUI RoomSubtotal;

        [Space]
        [SerializeField]
        private Transform ContainerCards;
        [SerializeField]
        private Transform ContainerCardInfoTiles;
        [SerializeField]
        private RectTransform CardInfoTilesRect;

        [Header("PREFABS")]
        [SerializeField]
        private GameObject PrefabCard;
        [SerializeField]
        private GameObject PrefabCardInfoTile;

        [Header("CACHED MEMBERS")]
        [SerializeField]
        private string CachedRoomName;

        private DesignBoard Designboard;
        /// <summary>
        /// Set by DesignBoard after all rooms exist; UpdateSubTotal and the hide path in
        /// ResetCardInfoTileColors both use it.
        /// </summary>
        private NewDesignBoardRoomInfoTile TotalRoomInfo;

        public NodeModel AssociatedRoom { get; private set; }
        public List<NodeModel> AssociatedBubbles { get; private set; }
        public int TotalCost { get; set; }

        #endregion

        #region CORE
        /// <summary>
        /// Returns the section's cost so the board can add it to the floor total.
        /// </summary>
        public int Init(DesignBoard designboard, string roomTitle, List<NodeModel> smartIcons)
        {
            Debug.Log($"[Designboard] DesignBoardRoom Init: Room Title [{roomTitle}]");

            Designboard = designboard;
            TotalCost = 0;
            AssociatedBubbles = smartIcons;

            CachedRoomName = roomTitle;

            SetRoomName(CachedRoomName);

            TotalCost = CreateAssetCards();

            return TotalCost;
        }

        public void SetTotalRoomInfo(NewDesignBoardRoomInfoTile info)
        {
            TotalRoomInfo = info;
        }

        private int CreateAssetCards()
        {
            int total = 0;

            foreach(NodeModel node in AssociatedBubbles)
            {
                GameObject cardObject = Instantiate(PrefabCard, ContainerCards);
                GameObject infoCardTile = Instantiate(PrefabCardInfoTile, ContainerCardInfoTiles);

                DesignBoardCard card = cardObject.GetComponent<DesignBoardCard>();
                DesignBoardCardInfoTile infoTile = infoCardTile.GetComponent<DesignBoardCardInfoTile>();

                card.Init(this, infoTile, node);

                // Costs here are whole numbers, and -1 means no price and adds nothing; for
                // example, 100, -1 and 250 give 350.
                int cost = node.Cost;

                infoTile.Init(node.Title, cost);

                total += cost == -1 ? 0 : cost;

                Cards.Add(card);
                CardInfoTiles.Add(infoTile);

                // Count is read after the add, so the first row (count 1) is shaded, the second is
                // not, and so on.
                infoTile.SetBackground(CardInfoTiles.Count % 2 != 0);
            }

            RoomSubtotal.text = CalculateSubtotal().ToString("C2", CultureInfo.CurrentCulture);

            return total;
        }

        /// <summary>
        /// Requires SetTotalRoomInfo to have been called; updates this label first, then the room
        /// row, then the floor total.
        /// </summary>
        public void UpdateSubTotal()
        {
            float cost = CalculateSubtotal();

            RoomSubtotal.text = cost.ToString("C2", CultureInfo.CurrentCulture);
            TotalRoomInfo.SetRoomTotal(cost);
            Designboard.UpdateTotals();
        }

        public void ResetCardInfoTileColors()
        {
            int total = 0;
            foreach (DesignBoardCardInfoTile cardInfoTile in CardInfoTiles)
            {
                if (cardInfoTile.gameObject.activeInHierarchy)
                {
                    cardInfoTile.SetBackground(total % 2 != 0);
                    total += 1;
                }
            }

            // Rebuilds the layout immediately so hidden rows stop taking space in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(CardInfoTilesRect);

            // With no visible rows left, hides the section and its totals row, then restripes the
            // remaining room rows.
            if (total == 0)
            {
                gameObject.SetActive(false);
                TotalRoomInfo.gameObject.SetActive(false);

                Designboard.ResetTotalInfoColors();
            }
        }
        #endregion

        #region MEMBERS
        private void SetRoomName(string value)
        {
            if (RoomName != null)
            {
                RoomName.text = value;
            }
        }

        public string GetRoomName()
        {
            return RoomName.text;
        }

        public void SetTotalRoomInfoBackgroundColor(bool on)
        {
            TotalRoomInfo.SetBackground(on);
        }

        /// <summary>
        /// Sums costs of all cards still in the list; a cost of -1 ("No Price Entered") counts as 0,
        /// as its row shows.
        /// </summary>
        public float CalculateSubtotal()
        {
            float cost = 0;
            foreach(DesignBoardCard card in Cards)
            {
                cost += card.Node.Cost == -1 ? 0 : card.Node.Cost;
            }

            return cost;
        }
        #endregion
    }
}
