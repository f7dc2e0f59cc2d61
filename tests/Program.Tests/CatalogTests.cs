using System.Linq;
using Bubbles;
using DraraVel.Context;
using TMPro;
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
        }
    }
}
