/*
 * Shows one smart icon node as a card with image, title, description and cost, and keeps the
 * matching row in the room's info list in step. After Init it reacts to three broadcast messages.
 * An update refreshes the card and pushes the new cost through the room to the floor total, a
 * delete removes the matching card and hides its row, and a sharing message locks or unlocks its
 * button during export. Images load through TextureManager, with a placeholder shown when there is
 * none.
 */
using Bubbles.Helpers;
using DraraVel.L10N;
using RestIntegration;
using System;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Bubbles.Popups
{
    public class DesignBoardCard : MyMonoBehaviour
    {
        #region MEMBERS
        [Header("CACHED MEMBERS")]
        [SerializeField]
        private Sprite CachedSprite;

        [Header("VISUAL REFERENCES")]
        [SerializeField]
        private Image BubbleImage;
        [SerializeField]
        private TextMeshProUGUI BubbleTitle;
        [SerializeField]
        private TextMeshProUGUI BubbleDescription;
        [SerializeField]
        private TextMeshProUGUI BubbleCost;

        [Space]
        [SerializeField]
        private GameObject ImageRef;
        [SerializeField]
        private GameObject NoImageRef;

        [Header("COLORS")]
        [SerializeField]
        private Color PriceColorValid;
        [SerializeField]
        private Color PriceColorInvalid;

        [SerializeField]
        private Button ButtonCard;

        private DesignBoardRoom Room;
        private DesignBoardCardInfoTile InfoCard;
        public NodeModel Node { get; private set; }
        #endregion

        #region CORE
        /// <summary>
        /// Call once after instantiation, since the listeners registered here rely on Room,
        /// InfoCard and Node being set. The update listener is registered with this node's UuId,
        /// the other two without one.
        /// </summary>
        public void Init(DesignBoardRoom room, DesignBoardCardInfoTile infoCard, NodeModel bubble)
        {
            Room = room;
            InfoCard = infoCard;
            Node = bubble;

            Debug.Log($"[Designboard] Design Board Card: Update Card [{Node.Title}] Description [{Node.Description}] Cost [{Node.Cost}] Image UUID [{Node.ImageUUID}]");

            SetImage();
            SetTitle();
            SetDescription();
            SetCost();

            AddMessageListener(UpdateCard, "DESIGNBOARD_UPDATE_CARD", Node.UuId);
            AddMessageListener(DeleteCard, "DESIGNBOARD_DELETE_CARD");
            AddMessageListener(Sharing, "DesignBoard_Sharing");
        }

        private void SetImage()
        {
            if (string.IsNullOrEmpty(Node.ImageUUID))
            {
                GetImage(null);
                return;
            }

            // TextureManager.Read hands the loaded sprite to GetImage.
            TextureManagerRequest(Node.ImageUUID);
        }

        private void SetTitle()
        {
            // Example: hot_water_bubble becomes HOT WATER BUBBLE, and when the product index is 1
            // it becomes HOT WATER SPEC.
            BubbleTitle.text = Node.Title.ToUpper().Replace('_', ' ');

            if (RoleData.GetProductIndex(BuildData.ProductKeyProduct) == 1)
            {
                BubbleTitle.text = BubbleTitle.text.Replace("BUBBLE", "SPEC");
            }

        }

        private void SetDescription()
        {
            BubbleDescription.text = string.IsNullOrEmpty(Node.Description) ? "" : Node.Description;
        }

        private void SetCost()
        {
            // Zero and negative costs, including -1, show the localized No Price Entered text in
            // the invalid colour.
            if (Node.Cost <= 0)
            {
                BubbleCost.text = DraraVel.L10N.TextLocalizer.LocalizeString("No Price Entered");
                BubbleCost.color = PriceColorInvalid;

                return;
            }
            
            // Shows the amount as currency in the current culture with two decimals, so 1250
            // appears as $1,250.00 under en-US.
            BubbleCost.text = string.Format("{0}", Node.Cost.ToString("C2", CultureInfo.CurrentCulture));
            BubbleCost.color = PriceColorValid;
        }
        #endregion

        #region USER INPUT
        public void OnShowBubblePopup()
        {
        }
        #endregion

        #region EVENTING
        /// <summary>
        /// Re-reads every field from Node, which may have been edited, then pushes the cost to the
        /// room subtotal and to the info row.
        /// </summary>
        public void UpdateCard(string messageName, params object[] p)
        {
            if (Node != null)
            {
                SetImage();
                SetTitle();
                SetDescription();
                SetCost();

                if (Room != null) Room.UpdateSubTotal();
                if (InfoCard != null) InfoCard.Init(Node.Title, Node.Cost);

                Debug.Log($"[Designboard] Design Board Card: Update Card [{Node.Title}] Description [{Node.Description}] Cost [{Node.Cost}] Image UUID [{Node.ImageUUID}]");

                aja.SendMessageImmediate("POSTLOGS", "", "", "Logs");
            }
        }

        /// <summary>
        /// Every card receives this message. Only the card whose UuId matches p[0] removes itself,
        /// but every card still recomputes its room's subtotal and row shading.
        /// </summary>
        public void DeleteCard(string messageName, params object[] p)
        {
            if (Node == null || p == null || p.Length == 0) return;

            if (Node.UuId == (string)p[0])
            {
                // Taken out of the room's list, so the room subtotal and floor total no longer
                // count it.
                if (Room != null) Room.Cards.Remove(this);
                // Destroy is deferred, so the lines below still run in this call.
                Destroy(gameObject);

                // The row is hidden rather than destroyed; ResetCardInfoTileColors skips inactive
                // rows and hides the room once none are left.
                InfoCard.gameObject.SetActive(false);
            }

            if (Room != null)
            {
                Room.UpdateSubTotal();
                Room.ResetCardInfoTileColors();
            }
        }

        public void Sharing(string messageName, params object[] p)
        {
            if (p == null || p.Length == 0) return;

            // p[0] must be a bool: false while an export runs, and true when it ends.
            bool valid = (bool)p[0];
            ButtonCard.interactable = valid;
        }
        #endregion

        #region TEXTURE MANAGER
        public void TextureManagerRequest(string value)
        {
            TextureManager.Read(value, GetImage);
        }

        /// <summary>
        /// A null sprite switches to the no-image placeholder and clears the cached sprite.
        /// </summary>
        public void GetImage(Sprite sprite)
        {
            if (sprite == null)
            {
                ImageRef.SetActive(false);
                NoImageRef.SetActive(true);

                CachedSprite = null;
                BubbleImage.sprite = null;

                return;
            }

            CachedSprite = sprite;
            BubbleImage.sprite = CachedSprite;
            ImageRef.SetActive(true);
            NoImageRef.SetActive(false);
        }
        #endregion
    }
}
