using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Products
{
    /// <summary>
    /// Quantity Counter class that handling showing counter text and input text and managing button clicks.
    /// </summary>
    public class QtyCounter : MyMonoBehaviour
    {
        [SerializeField]
        private TMP_InputField quantityInputField;
        [SerializeField]
        private TextMeshProUGUI readOnlyQuanityField;
        [SerializeField]
        private int quantity;
        [SerializeField]
        private Button QtyIncButton;
        [SerializeField]
        private Button QtyDecButton;
        [SerializeField]
        private bool UseQtyButtons;
        private bool IsReadOnly;
        private string ItemId;

        /// <summary>
        /// Quantity of the quantity counter
        /// </summary>
        public int Quantity {
            // The setter clamps negative values to 0, so DecreaseQty at 0 keeps the quantity at 0
            // and still sends QtyUpdated with 0.
            get { return this.quantity; }
            set {
                if (value < 0)
                    this.quantity = 0;
                else
                    this.quantity = value;
            }
        }

        /// <summary>
        /// Initializes the QtyCounter.
        /// </summary>
        /// <param name="itemId">item's id</param>
        /// <param name="initQty">quantity that you want to start at</param>
        /// <param name="isArchived">whether the item is archived; shows the quantity in red</param>
        /// <param name="isReadOnly">whether it can be changed or not</param>
        public void Init(string itemId, int initQty, bool isArchived, bool isReadOnly = false)
        {
            // IsReadOnly must be set before quantityFieldText and quantityFieldColor are written
            // below, because both pick their target field from it.
            this.ItemId = itemId;
            this.Quantity = initQty;
            this.IsReadOnly = isReadOnly;

            // Exactly one of the two text fields is shown: the label when read-only, the input
            // field otherwise.
            if (readOnlyQuanityField != null)
                readOnlyQuanityField.gameObject.SetActive(isReadOnly);

            if (quantityInputField != null)
                quantityInputField.gameObject.SetActive(!isReadOnly);

            // The buttons are visible only when UseQtyButtons is set, and they are disabled in
            // read-only mode.
            if (this.QtyIncButton != null)
            {
                QtyIncButton.interactable = !isReadOnly;
                this.QtyIncButton.gameObject.SetActive(this.UseQtyButtons);
            }

            if (this.QtyDecButton != null)
            {
                this.QtyDecButton.interactable = !isReadOnly;
                this.QtyDecButton.gameObject.SetActive(this.UseQtyButtons);
            }

            this.quantityFieldText = this.Quantity.ToString();

            // The red goes to whichever field is active. A non-archived item leaves the current
            // colour as it is.
            if (isArchived)
                this.quantityFieldColor = Color.red;
        }

        /// <summary>
        /// Text of the quantity counter
        /// </summary>
        private string quantityFieldText
        {
            // Returns null when the active field is not assigned. int.TryParse then fails, so
            // UpdateQty does nothing.
            get
            {
                if (IsReadOnly)
                    return readOnlyQuanityField == null ? null : readOnlyQuanityField.text;
                else
                    return quantityInputField == null ? null : quantityInputField.text;
            }
            set
            {
                if (IsReadOnly)
                {
                    if (readOnlyQuanityField != null)
                        readOnlyQuanityField.text = value;
                }
                else if (quantityInputField != null)
                    quantityInputField.text = value;
            }
        }

        /// <summary>
        /// Color of the quantity counter
        /// </summary>
        private Color quantityFieldColor
        {
            set
            {
                if (IsReadOnly)
                {
                    if (readOnlyQuanityField != null)
                        readOnlyQuanityField.color = value;
                }
                else
                {
                    if (quantityInputField != null)
                        quantityInputField.textComponent.color = value;
                }
            }
        }

        /// <summary>
        /// Increases the quantity by 1.
        /// </summary>
        public void IncreaseQty()
        {
            if (this.IsReadOnly)
                return;

            this.Quantity++;
            this.quantityFieldText = this.Quantity.ToString();
            aja.SendMessage("QtyUpdated", this.ItemId, this.Quantity);
        }

        /// <summary>
        /// decreases the quantity by 1.
        /// </summary>
        public void DecreaseQty()
        {
            if (this.IsReadOnly)
                return;

            this.Quantity--;
            this.quantityFieldText = this.Quantity.ToString();
            aja.SendMessage("QtyUpdated", this.ItemId, this.Quantity);
        }

        /// <summary>
        /// updates the quantity from the input field.
        /// if the input field is not a number or if it's not changed it won't fire off the event.
        /// </summary>
        public void UpdateQty()
        {
            if (this.IsReadOnly)
                return;

            int newQty = 0;

            // Non-numeric or empty text fails the parse, and no event is sent.
            if(int.TryParse(this.quantityFieldText, out newQty))
            {
                // A value equal to the current quantity sends no event.
                if (newQty == this.Quantity)
                    return;

                this.Quantity = newQty;
                aja.SendMessage("QtyUpdated", this.ItemId, this.Quantity);
            }
        }
    }
}
