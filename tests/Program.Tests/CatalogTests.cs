using System.Linq;
using System.Reflection;
using Bubbles.Popups;
using Bubbles;
using RestIntegration;
using TMPro;
using UnityEngine.UI;
using DraraVel.Context;
using FendaTo.Framework;
using Bubbles.Popups.Navigation;
using Bubbles_ME;
using UnityEngine;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// The catalogue and the vendor cart, from the start: each step is the handler its button (or the message it sends) calls.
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

        /// <summary>The golden bubble's catalogue, and a product's See It Now button: the chair placed.</summary>
        static NodeModel SeeItNow(string product)
        {
            // What the golden bubble sends when tapped in the editor.
            BasicContext.SendMessage("ShowPopup", "Catalog");
            var catalog = Popup<PopupCatalog>();
            CatalogProduct card = null;
            Host.Run(() => (card = catalog.GroupParent.GetComponentsInChildren<CatalogProduct>().FirstOrDefault(p => p.Product.Id == product)) != null);
            card.SeeItNowClick();
            NodeModel chair = null;
            Host.Run(() => (chair = UserData.MENodes[NodeType.Asset].Values.FirstOrDefault(n => n.PrefabName == card.Product.Type)) != null && catalog == null);
            return chair;
        }

        /// <summary>A placed asset's advice bubble (the smart icon whose parent it is).</summary>
        static NodeModel Bubble(NodeModel asset) => UserData.MENodes[NodeType.SmartIcon].Values.SingleOrDefault(b => b.ParentUuId == asset.UuId);

        [Fact]
        public void SeeItNowPlacesTheProductAtTheGoldenBubbleWithItsBubbleCarryingTheProduct()
        {
            EditorTests.OpenNewFloor(m_App);
            var chair = SeeItNow("1001");
            Assert.Equal(BubbleFactory.Instance.GoldenBubble.transform.position, chair.NodeSync.transform.position);
            // Priced at the sale price; its advice bubble carries the product, in the cart.
            Assert.Equal(69, chair.Budget);
            var bubble = Bubble(chair);
            Assert.Equal("1001", bubble.CatalogProduct.Id);
            Assert.True(bubble.CatalogProduct.AddedToCart);
            EditorTests.CloseFloor();
        }

        [Fact]
        public void TheDesignBoardListsTheBubblesAtTheirPricesAndItsBuyNowMakesTheirCartWhoseCheckoutOpensUnpaid()
        {
            // A floor captured as one room: its board has the total and Buy Now, and no rows yet.
            typeof(EditorTests).GetMethod("Capture", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { m_App, "Flat", new[] { Vector3.zero, new Vector3(4, 0, 0), new Vector3(4, 0, 3), new Vector3(0, 0, 3), Vector3.zero } });
            var ui = Object.FindObjectOfType<Bubbles_ME_UI.UIManager>();
            ui.Popup_DesignBoard();
            var board = Popup<DesignBoard>();
            Assert.Empty(board.GetComponentsInChildren<LineItem>());
            Assert.Equal(0f.ToString("C2"), board.GetComponentInChildren<ProjectedTotal>().TMPTotal.text);
            board.OnClose();
            Host.Run(() => board == null);

            // Two chairs seen in it, and saved: a row for each one's bubble at its price (the sale price for the one on sale), and their total.
            var chairs = new[] { SeeItNow("1001"), SeeItNow("1003") };
            Host.Run(() => chairs.All(c => !c.IsLocal && !Bubble(c).IsLocal), 20);
            ui.Popup_DesignBoard();
            board = Popup<DesignBoard>();
            Assert.Equal(new[] { ("Chair_Small_Bubble", 69f.ToString("C2")), ("Chair_Medium_Bubble", 349f.ToString("C2")) }, board.GetComponentsInChildren<LineItem>().Select(r => (r.TMPName.text, r.TMPPrice.text)));
            Assert.Equal(418f.ToString("C2"), board.GetComponentInChildren<ProjectedTotal>().TMPTotal.text);

            // Buy Now: the vendor's cart holds both, and its checkout page opens, unpaid.
            m_App.ClearRequests();
            board.GetComponentInChildren<BuyNow>().OnClick();
            Host.Run(() => Application.OpenedURLs.Any(u => u.Contains("/vendor/ixririx/checkout/")));
            Assert.Equal("6f1c2a9e-3b7d-4e15-9a0c-1d2e3f405162", (string)m_App.Requests("POST", "/vendor/ixririx/carts").Single()["headers"]["x-site-region"]);
            var cart = m_App.Get("/vendor/ixririx/carts/" + Application.OpenedURLs.Last().Split('/').Last());
            Assert.Equal(new[] { "1001", "1003" }, cart["items"]["active"].AsArray().Select(i => (string)i["product"]["sku"]).OrderBy(x => x));
            Assert.Equal("unpaid", (string)cart["status"]);
            board.OnClose();
            EditorTests.CloseFloor();
        }

        [Fact]
        public void SeeItNowForAFurnitureSetPlacesItsItemsBesideTheGoldenBubble()
        {
            EditorTests.OpenNewFloor(m_App);
            BasicContext.SendMessage("ShowPopup", "Catalog");
            var catalog = Popup<PopupCatalog>();
            CatalogProduct card = null;
            Host.Run(() => (card = catalog.GroupParent.GetComponentsInChildren<CatalogProduct>().FirstOrDefault(p => p.Product.Id == "SofaSet")) != null);
            card.SeeItNowClick();
            NodeModel[] items = null;
            Host.Run(() => (items = UserData.MENodes[NodeType.Asset].Values.Where(n => n.PrefabName.StartsWith("Chair_")).ToArray()).Length == 3 && items.All(i => Bubble(i)?.CatalogProduct != null) && catalog == null);
            // Each of the set's chairs, side by side from the golden bubble, its bubble carrying its product at its price.
            var golden = BubbleFactory.Instance.GoldenBubble.transform;
            Assert.Equal(new[] { "Chair_Large", "Chair_Medium", "Chair_Small" }, items.Select(i => i.PrefabName));
            Assert.Equal(new[] { "Solna Lounge Chair", "Ekby Armchair", "Lund Side Chair" }, items.Select(i => Bubble(i).CatalogProduct.Name));
            Assert.Equal(new[] { 549, 349, 69 }, items.Select(i => Bubble(i).Budget));
            Assert.Equal(new[] { 0f, 1f, 2f }, items.Select(i => (float)System.Math.Round(golden.InverseTransformPoint(i.NodeSync.transform.position).x, 3)));
            EditorTests.CloseFloor();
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

    /// <summary>
    /// Design competitions, from the start: the workspace's grid shows each competition's card; joining, opening the
    /// entry in the editor and submitting it, each through the handler its button calls.
    /// </summary>
    public class CompetitionTests : IClassFixture<AppHost>
    {
        readonly AppHost m_App;

        public CompetitionTests(AppHost app) { m_App = app; }

        static CompetitionCard Card(string id) =>
            Object.FindObjectsOfType<CompetitionCard>().FirstOrDefault(c => c.isActiveAndEnabled && c.GetComponent<NodeSync>().Node?.UuId == id);

        /// <summary>A competition made on the server, with its headline and description; its id.</summary>
        string NewCompetition(string name, string headline)
        {
            var attributes = "{\\\"competitionData\\\":[{\\\"type\\\":\\\"HeadLine\\\",\\\"text\\\":\\\"" + headline + "\\\"},{\\\"type\\\":\\\"Description\\\",\\\"title\\\":\\\"About\\\",\\\"text\\\":\\\"Bright and small\\\"}]}";
            return (string)m_App.Post("/test-admin/competitions", "{\"name\":\"" + name + "\",\"terms\":\"Play fair\",\"attributesString\":\"" + attributes + "\"}")["id"];
        }

        /// <summary>The user's entry in a competition, as the server keeps it.</summary>
        System.Text.Json.Nodes.JsonNode Entry(string token, string id) => m_App.Get("/competitions", token).AsArray().Single(c => (string)c["id"] == id)["entry"];

        [Fact]
        public void ACompetitionIsListedJoinedOpenedInTheEditorAndSubmitted()
        {
            var id = NewCompetition("Kitchen Challenge", "Design a kitchen");
            // A named account (as account setup leaves it), logged in through the app.
            var email = m_App.NewAccount();
            var session = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            CollaborationTests.Named(m_App, (string)session["user_id"], (string)session["access_token"], "Ada", "Lovelace");
            LogIn(email, Password);
            Host.Run(() => Loaded(email) && !PopupManager.IsPopupVisible("ProgressBar"), 20);
            CompetitionCard card = null;
            Host.Run(() => (card = Card(id)) != null);
            Assert.Equal("Kitchen Challenge", Field<TextMeshProUGUI>(card, "CompetitionTitle").text);
            Assert.Equal("Design a kitchen", Field<TextMeshProUGUI>(card, "CompetitionHeadline").text);
            Assert.True(Shown(card, "JoinCompetitionsButton"));

            // Tapping a card not yet joined shows the join popup; the rules toggle enables Agree and Join.
            card.OnClick();
            var join = Popup<JoinCompetitionPopup>();
            Host.Run(() => Field<TextMeshProUGUI>(join, "TMP_DescriptionBody").text == "Bright and small");
            Assert.Equal("Play fair", Field<TextMeshProUGUI>(join, "TMP_Terms").text);
            var toggle = new GameObject("Rules").AddComponent<Toggle>();
            toggle.isOn = true;
            join.ContestRulesToggle(toggle);
            join.AgreeAndJoinButton();
            Host.Run(() => Shown(card, "JoinedCompetitionsBanner") && join == null);
            var entry = Entry((string)session["access_token"], id);
            Assert.False((bool)entry["submitted"]);
            Assert.Equal((string)entry["projectId"], UserData.CurrentCompetitionNode.CompetitonProjectId);

            // Tapping the joined card opens the entry's floor (a copy of the template's) in the editor.
            card.OnClick();
            Host.Run(() => FloorManager.Instance != null && FloorManager.Instance.Ready && UserData.CurrentFloorNode?.ParentUuId == (string)entry["projectId"], 30);
            Assert.True(UserData.CurrentWorkspaceNode.IsCompetition);
            // The competition's help shows as the entry opens; each Return steps one page, and closes it on the last.
            Host.Run(() => PopupManager.IsPopupVisible("CompetitionFTUX"));
            var help = Popup<CompetitionFTUX>();
            foreach (var page in new[] { "Page2", "Page3" })
            {
                Input.PressKey(KeyCode.Return);
                Host.Run(() => OnlyPageShown(help, page));
            }
            Input.PressKey(KeyCode.Return);
            Host.Run(() => !PopupManager.IsPopupVisible("CompetitionFTUX"));

            // The editor's submit button: a card per bubble of the entry, which opens the bubble's popup.
            var placed = BubbleFactory.Instance.Create((GameObject)null, new Point3(2, 0, 6), Quaternion.identity, Vector3.one).GetComponent<BubbleMarker>().Node;
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().PopupSubmitYourEntry();
            var submit = Popup<CompetitionSubmitYourEntry>();
            submit.GetComponentsInChildren<CompetitionBubbleCard>().Single(c => c.Node == placed).OpenBubbleButton();
            var bubble = Popup<PopupCreateBubble>();
            Host.Run(() => Field<TextMeshProUGUI>(bubble, "BubbleTitle").text == placed.Title);
            bubble.Exit();
            Host.Run(() => bubble == null);

            // The entry goes only with both names and a valid phone number.
            Type(submit, "FirstName", "Ada");
            Type(submit, "LastName", "Lovelace");
            Type(submit, "PhoneNumber", "555");
            submit.ConditionalSubmitButtonCheck();
            Assert.False(Field<PopupButton>(submit, "SubmitButton").IsActivated);
            Type(submit, "PhoneNumber", "+1 201 555 0123");
            submit.ConditionalSubmitButtonCheck();
            Assert.True(Field<PopupButton>(submit, "SubmitButton").IsActivated);
            submit.SubmitYouEntryButton();
            Host.Run(() => Shown(submit, "Page2"));
            var submitted = Entry((string)session["access_token"], id);
            Assert.True((bool)submitted["submitted"]);
            Assert.Equal(("Ada", "Lovelace", "+12015550123"), ((string)submitted["given_name"], (string)submitted["family_name"], (string)submitted["phone_number"]));

            // Closing leaves the editor.
            submit.ClosePopupButton();
            Host.Run(() => FloorManager.Instance == null && !BubblesAppManager.IsMEActive);
        }
    }
}
