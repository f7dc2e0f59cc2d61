using System.Linq;
using Bubbles;
using DraraVel.Context;
using UnityEngine;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// The catalogue, the vendor cart, competitions and capture, from the start: each step is the handler its button calls.
    /// </summary>
    public class CatalogTests : IClassFixture<AppHost>
    {
        readonly AppHost m_App;

        public CatalogTests(AppHost app) { m_App = app; }

        static string[] Products(PopupCatalog catalog) =>
            catalog.GroupParent.GetComponentsInChildren<CatalogProduct>().Select(p => p.TMPName.text).ToArray();

        [Fact]
        public void TheCatalogueShowsItsGroupsAndAFilterNarrowsThemAndIsKeptForNextTime()
        {
            m_App.SignedIn();
            // What the golden bubble sends when tapped.
            BasicContext.SendMessage("ShowPopup", "Catalog");
            var catalog = Popup<PopupCatalog>();
            Host.Run(() => Products(catalog).Length == 6);
            Assert.Equal(new[] { "Furniture Sets", "Chairs", "Shop By" }, Enumerable.Range(0, catalog.FilterParent.childCount).Select(i => catalog.FilterParent.GetChild(i).name));
            Assert.Equal(new[] { "Living Room Set", "Dining Room Set", "Lund Side Chair", "Mora Dining Chair", "Ekby Armchair", "Solna Lounge Chair" }, Products(catalog));

            var chairs = catalog.FilterParent.Find("Chairs").GetComponent<Filter>();
            chairs.OnClick();
            chairs.GetComponentsInChildren<Filter>(true).Single(f => f.name == "Small Chairs").OnClick();
            Host.Run(() => Products(catalog).SequenceEqual(new[] { "Lund Side Chair", "Mora Dining Chair" }));
            Assert.Equal(69f.ToString("C"), catalog.GroupParent.GetComponentsInChildren<CatalogProduct>()[0].TMPPrice1.text);
            Assert.Equal("Small Chairs,Chair_Small,Type,Chairs", Prefs.GetStringPref("NORMETO_CatalogFlilter", false));

            catalog.Close();
            Host.Run(() => catalog == null);
            BasicContext.SendMessage("ShowPopup", "Catalog");
            catalog = Popup<PopupCatalog>();
            Host.Run(() => Products(catalog).Length == 2);
            Assert.Equal(new[] { "Lund Side Chair", "Mora Dining Chair" }, Products(catalog));

            // Closing the category goes back to all products and forgets the filter.
            catalog.FilterParent.Find("Chairs").GetComponent<Filter>().OnClick();
            Host.Run(() => Products(catalog).Length == 6);
            Assert.Equal(Prefs.Default, Prefs.GetStringPref("NORMETO_CatalogFlilter", false));
        }

        [Fact]
        public void ACartOfTheBubblesProductsIsMadeAtTheVendorAndItsCheckoutOpensUnpaid()
        {
            m_App.SignedIn();
            m_App.ClearRequests();
            // What CatalogManager.VendorPurchase sends for Buy Now: the vendor, then each product in the cart.
            BasicContext.SendMessage("PurchaseManagerCreateCart", "", "", "IXRIRIX,1001,1004");
            Host.Run(() => Application.OpenedURLs.Any(u => u.Contains("/vendor/ixririx/checkout/")));

            var post = m_App.Requests("POST", "/vendor/ixririx/carts").Single();
            Assert.Equal("6f1c2a9e-3b7d-4e15-9a0c-1d2e3f405162", (string)post["headers"]["x-site-region"]);
            var uuid = Application.OpenedURLs.Last().Split('/').Last();
            var cart = m_App.Get("/vendor/ixririx/carts/" + uuid);
            Assert.Equal(new[] { "1001", "1004" }, cart["items"]["active"].AsArray().Select(i => (string)i["product"]["sku"]));
            Assert.Equal("unpaid", (string)cart["status"]);
        }

        [Fact]
        public void BuyNowWithNothingInTheCartOpensNoCheckout()
        {
            m_App.SignedIn();
            m_App.ClearRequests();
            var opened = Application.OpenedURLs.Count;
            // Buy Now with no bubble's product in the cart: the vendor alone.
            BasicContext.SendMessage("PurchaseManagerCreateCart", "", "", "IXRIRIX");
            Host.Run(() => m_App.Requests("POST", "/vendor/ixririx/carts").Length == 1);
            Assert.Equal("{\"items\":[]}", (string)m_App.Requests("POST", "/vendor/ixririx/carts")[0]["body"]);
            // The vendor refuses an empty cart, and the app opens no checkout page.
            Assert.False(EngineLoop.RunUntil(() => Application.OpenedURLs.Count > opened, 2));
        }
    }
}
