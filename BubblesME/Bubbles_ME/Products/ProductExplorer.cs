/*
 * Menu popup whose buttons each send a ShowPopup message naming another products popup, along with
 * the extra parameters that popup takes. Closing sends OnSKUsClose and then closes this popup
 * through its UIPopup component.
 */
using TMPro;
using UnityEngine;

namespace Bubbles_ME.Products
{
    public class ProductExplorer : MyMonoBehaviour
    {
        /// <summary>
        /// Set in Start and used by OnClose to close this popup.
        /// </summary>
        private UIPopup UIPopup;
        private void Start()
        {
            UIPopup = gameObject.GetComponent<UIPopup>();
        }

        public void OnOpenAllProductAssignments()
        {
            aja.SendMessage("ShowPopup", new object[] { "NodeProducts", null, true });
        }

        public void OnOpenProductSetsCatalog()
        {
            aja.SendMessage("ShowPopup", new object[] { "ProductsListCatalogs" });
        }
        
        public void OnOpenProductsReport()
        {
            aja.SendMessage("ShowPopup", new object[] { "ProductsReport" });
        }
        public void OnOpenProductFavorites()
        {
            aja.SendMessage("ShowPopup", new object[] { "AssignProduct", null, null, true });
        }
        public void OnClose()
        {
            aja.SendMessage("OnSKUsClose");
            UIPopup.CloseMe();
        }
    }
}
