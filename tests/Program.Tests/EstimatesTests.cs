/*
 * Drives the editor's product, estimate and design-board popups end to end against the local
 * server that AppHost runs, and checks both what the screens show and what the server stores. Most
 * tests start from a shared floor that Captured makes by placing corners through the AR capture,
 * and Floor caches it in a static field. Products, categories, sets and assignments are often
 * created straight on the server with the access token taken from the app's own requests, and the
 * app's caches are then refreshed. Tests that add products remove them afterwards so that the
 * class's other tests see only their own. Waits go through Host.Run, which is given a condition
 * the popups' asynchronous work must reach.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Bubbles;
using Bubbles.Popups;
using Bubbles_ME;
using Bubbles_ME.Products;
using DraraVel.Context;
using FendaTo.Framework;
using QuavoLio.Products;
using Estimates;
using RestIntegration;
using TMPro;
using UnityEngine;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// The products hub, estimates and the design board, through the editor's popups against the local server.
    /// </summary>
    public class EstimatesTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// The shared host: it records the app's HTTP requests, answers direct
        /// Get/Post/Patch/Delete calls from the tests and owns the data folder used for exported
        /// files.
        /// </summary>
        readonly AppHost m_App;

        public EstimatesTests(AppHost app) { m_App = app; }

        static NodeModel s_Floor;

        /// <summary>The class's floor, open in the editor: made once for a new user, as the editor's tests make one.</summary>
        NodeModel Floor() => s_Floor != null && BubblesAppManager.IsMEActive && UserData.CurrentFloorNode == s_Floor ? s_Floor : s_Floor = Captured(m_App);

        /// <summary>A new floor captured in AR with walls 4 m and 3 m long, or through the corners given (the NewFloor popup as the editor's tests show it), open in the editor.</summary>
        static NodeModel Captured(AppHost app, string name = "Captured", params Vector3[] corners)
        {
            // The NewFloor popup (from EditorTests) names the floor; LoadAR starts the capture
            // that the handler below runs.
            var popup = EditorTests.NewFloorPopup(app, name);
            popup.LoadAR();
            ExperienceHandler capture = null;
            // The capture handler exists only once AR has loaded, so it is assigned inside the
            // condition that is waited on.
            Host.Run(() => (capture = Object.FindObjectOfType<ExperienceHandler>()) != null);
            var anchor = Object.FindObjectOfType<AnchorPoint>();
            // With no corners given, three points make two walls: (0,0,0) to (4,0,0) is 4 m and
            // (4,0,0) to (4,0,3) is 3 m.
            foreach (var corner in corners.Length > 0 ? corners : new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3) })
            {
                // The scene's anchor point is moved to each corner before AddCorner is called, so
                // corners are added in the order listed.
                anchor.transform.position = corner;
                capture.AddCorner();
            }
            // ARDone ends the capture, and the floor is then loaded under the given name.
            capture.ARDone(true);
            // The wall count expected is one less than the corners given, and at least 2: five
            // corners (a closed 4×3 rectangle) give 4 walls, four give 3, and the default gives 2.
            // The 30 passed here is a longer limit for the wait.
            Host.Run(() => FloorManager.FloorLoadedAndReady && FloorManager.Instance?.Ready == true && UserData.CurrentFloorNode?.Title == name && BaseNodeController.BaseNodes.Count(n => n.TemplateName == "Wall") == System.Math.Max(2, corners.Length - 1), 30);
            return UserData.CurrentFloorNode;
        }

        /// <summary>A product picked by its model name in the assign popup, its quantity counted up to 2, and added.</summary>
        static void AddInAssignPopup(string model)
        {
            // Popup<T> is the open popup of that type; the products are listed asynchronously, so
            // the row is waited for by its model name.
            var assign = Popup<AssignProduct>();
            ProductItem row = null;
            Host.Run(() => (row = assign.GetComponentsInChildren<ProductItem>().FirstOrDefault(r => Field<TMP_Text>(r, "ModelName").text == model)) != null);
            // ThisItemToggle is a private field reached by reflection; the toggle is switched on
            // and then passed to OnSelected explicitly, which is the handler that registers the
            // pick.
            var toggle = Field<UnityEngine.UI.Toggle>(row, "ThisItemToggle");
            toggle.isOn = true;
            row.OnSelected(toggle);
            // The add button becomes interactable only once a product is selected, so quantity and
            // add wait on it.
            Host.Run(() => Field<UnityEngine.UI.Button>(assign, "ButtonAddProduct").interactable);
            // One OnQtyAdd takes the quantity from 1 to 2, which is why later tests expect an
            // assigned quantity of 2.
            assign.OnQtyAdd();
            assign.OnAddProduct();
            // Closed, so that the next test's assign popup is not this one.
            Host.Run(() => assign == null);
        }

        [Fact]
        public void ProductsAndCategoriesAreCreatedEditedAndDeleted()
        {
            // Only the floor's editor context is needed here, not its walls.
            Floor();
            // The menu bar's products toggle.
            var skus = new GameObject("SKUs").AddComponent<UnityEngine.UI.Toggle>();
            skus.isOn = true;
            Object.FindObjectOfType<MenuBar>().OnToggleSKUs(skus);
            var explorer = Popup<ProductExplorer>();
            explorer.OnOpenProductSetsCatalog();
            // The catalogue popup stays open while the category and product popups open on top of
            // it; its ProductContent child holds one row per product.
            var list = Popup<ProductListCatalogs>();

            list.OnCatagories();
            var categories = Popup<ProductsCategories>();
            categories.OnCreateCategory();
            var category = Popup<ProductsCategoryEdit>();
            // Type (from AppHost) enters text into the named input field and returns it, so the
            // change handler gets the same string the field holds.
            category.OnNameChange(Type(category, "CategoryName", "Lighting"));
            category.OnCreateCategory();
            // GetAllProductCategories can be null before the first load, hence the
            // null-conditional comparison with true.
            Host.Run(() => ProductData.GetAllProductCategories()?.Any(c => c.name == "Lighting") == true);

            list.OnNewProduct();
            var create = Popup<ProductsCreate>();
            Host.Run(() => Field<TMP_Dropdown>(create, "Category").options.Count == 2);
            create.OnBrandNameChange(Type(create, "BrandName", "Acme"));
            create.OnBrandCodeChange(Type(create, "BrandCode", "AC"));
            create.OnModelNameChange(Type(create, "ModelName", "Lamp"));
            create.OnModelNumberChange(Type(create, "ModelNumber", "L-1"));
            var dropdown = Field<TMP_Dropdown>(create, "Category");
            dropdown.value = 1;
            create.OnCategoryChange(dropdown);
            create.OnCreateProduct();
            // One row in ProductContent shows the product was saved and the list rebuilt.
            Host.Run(() => list.transform.Find("ProductContent").childCount == 1);
            var product = ProductData.GetAllProducts().Single();
            Assert.Equal(ProductData.GetAllProductCategories().Single().id, product.productCategoryId);
            // A product is owned by the workspace node, not by the project or the floor.
            Assert.Equal(UserData.CurrentWorkspaceNode.id, product.nodeId);

            // Edited from its row, then deleted after the confirmation.
            list.transform.Find("ProductContent").GetChild(0).GetComponent<ProductItem>().OnEdit();
            var edit = Popup<ProductsCreate>();
            // The edit popup is a second ProductsCreate filled from the row's product.
            Assert.Equal("Lamp", Field<TMP_InputField>(edit, "ModelName").text);
            edit.OnModelNameChange(Type(edit, "ModelName", "Floor lamp"));
            edit.OnSaveProduct();
            // The save is confirmed both on the cached product and by the edit popup closing.
            Host.Run(() => ProductData.GetAllProducts()?.Single().modelName == "Floor lamp" && Object.FindObjectOfType<ProductsCreate>() == null);
            list.transform.Find("ProductContent").GetChild(0).GetComponent<ProductItem>().OnEdit();
            Popup<ProductsCreate>().OnDeleteProduct();
            // Deleting asks for confirmation first; OnYes is the confirming choice.
            Popup<MessageWithOptions>().OnYes();
            // Once the last product is gone, GetAllProducts returns null rather than an empty
            // list, and the catalogue shows no rows.
            Host.Run(() => ProductData.GetAllProducts() == null && list.transform.Find("ProductContent").childCount == 0);
            categories.OnClose();
            list.OnClose();
            explorer.OnClose();
            // Popups are checked by the names PopupManager knows them by, which need not match
            // their class names.
            Host.Run(() => !PopupManager.IsPopupVisible("ProductExplorer") && !PopupManager.IsPopupVisible("ProductsListCatalogs"));
        }

        [Fact]
        public void TheEstimateSummaryListsEachOptionAndSavesAnOptionsPricesOnTheFloor()
        {
            // A floor of its own: the other tests pick other options for the class floor's walls.
            var floor = s_Floor = Captured(m_App);
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowEstimateMaterials();
            var summary = Popup<EstimateMaterials>();
            MaterialGroupItem[] rows = null;
            // The summary's rows are built asynchronously; the wait ends only once all five exist
            // and the first has its quantity. By the same feet-per-metre figure as the drawn-plan
            // test, 7 m of wall is 22.97 feet.
            Host.Run(() => (rows = summary.GetComponentsInChildren<MaterialGroupItem>()).Length == 5 && Field<TMP_Text>(rows[0], "TextField1").text == "22.97 lf");
            // Row order is fixed: three lumber sizes, then two drywall thicknesses, so index 3
            // elsewhere is the 1/2 in drywall.
            Assert.Equal(new[] { "2x4", "2x6", "2x8", "1/2 in", "5/8 in" }, rows.Select(r => Field<TMP_Text>(r, "ItemName").text));

            // The 2x4's settings: a labour price typed and saved on the floor.
            rows[0].OpenItemSettingsPopup();
            var settings = Popup<EstimateSummarySetting>();
            // The settings' input fields in hierarchy order: the first is the distribution share
            // (100 by default) and the last is the labour price.
            var prices = settings.GetComponentsInChildren<TMP_InputField>();
            // The row's quantity, shared out by the distribution through the option's formula.
            var linearFeet = settings.GetComponentsInChildren<ConfigCustomFormula>().First().GetComponent<TMP_Text>();
            Assert.Equal("22.97 lf", linearFeet.text);
            Assert.Equal("100", prices[0].text);
            prices[0].text = "50";
            // Setting the share from 100 to 50 halves the quantity shown, 22.97 lf to 11.49 lf,
            // and the formula text updates on its own.
            Host.Run(() => linearFeet.text == "11.49 lf");
            prices.Last().text = "12.5";
            settings.SaveOptionSettings();
            // The access token is cut from the cookie of the app's latest GET of its own user,
            // recorded by the host; the same line recurs wherever a test calls the server
            // directly.
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            // The option settings are saved into the floor's attributesString on the server; ?? ""
            // covers a floor whose attributes are not yet set.
            Host.Run(() => ((string)m_App.Get($"/floors/{floor.UuId}", token)["floors"][0]["attributesString"] ?? "").Contains("12.5"));
            // LoadOptionSettings reads the settings back: SummaryConfig is keyed by option id, and
            // the 2x4 entry holds one dictionary keyed by setting id.
            var saved = EstimateSummarySetting.LoadOptionSettings().SummaryConfig[EstimateData.GetOptionId(EstimateData.eEstimateOption._2x4)];
            Assert.Equal("12.5", saved.Values.Single()[EstimateData.GetOptionSettingId(EstimateData.eEstimateOptionSetting.Labor_Price)]);
            Host.Run(() => !PopupManager.IsPopupVisible("EstimationsSummaryOptionSetting"));
            // The summary, refreshed: half the 2x4's quantity at the labour price.
            Host.Run(() => Field<TMP_Text>(summary.GetComponentsInChildren<MaterialGroupItem>()[0], "TextField3").text == 143.54f.ToString("C"));
            summary.OnClose();
            Host.Run(() => Object.FindObjectOfType<EstimateMaterials>() == null);
        }

        [Fact]
        public void TheEstimateOfAFloorFromADrawnPlanCountsTheExtrudedWalls()
        {
            // The floor is opened from EditorTests' drawn plan instead of an AR capture.
            EditorTests.OpenNewFloor(m_App, "Drawn", EditorTests.Plan());
            // The drawing's five walls, 320 pixels (metres) together, are 1049.87 feet of 2x4.
            Host.Run(() => BaseNodeController.BaseNodes.Count(n => n.TemplateName == "Wall") == 5);
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowEstimateMaterials();
            var summary = Popup<EstimateMaterials>();
            // The pattern "is { } row" both null-checks the first row and names it within the
            // condition; "N2" with " lf" matches the summary's quantity format.
            Host.Run(() => summary.GetComponentsInChildren<MaterialGroupItem>().FirstOrDefault() is { } row && Field<TMP_Text>(row, "ItemName").text == "2x4" && Field<TMP_Text>(row, "TextField1").text == 1049.87f.ToString("N2") + " lf");
            summary.OnClose();
            Host.Run(() => Object.FindObjectOfType<EstimateMaterials>() == null);
        }

        [Fact]
        public void TheDesignBoardShowsTheFloorAndSavesItsPdfFromTheServer()
        {
            // The class floor, as Floor caches it; the board's header must show its title.
            var floor = Floor();
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().Popup_DesignBoard();
            var board = Popup<DesignBoard>();
            Assert.Equal(floor.Title, Field<TMP_Text>(board, "FloorHeader").text);
            // The floor has no priced bubbles yet, so the total is zero in currency format.
            Assert.Equal(0f.ToString("C2"), board.GetComponentInChildren<DesignBoardTotalCosts>().transform.Find("TotalPrice").GetComponent<TMP_Text>().text);
            var folder = Path.Combine(m_App.Data, "saved");
            Directory.CreateDirectory(folder);
            // PROGRAM_SAVE_FOLDER sends the export into the host's data folder and is cleared once
            // the file exists, so later exports are not redirected here.
            System.Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", folder);
            board.OnShare();
            // The file name is the floor's title followed directly by "DesignBoard.pdf".
            var pdf = Path.Combine(folder, floor.Title + "DesignBoard.pdf");
            Host.Run(() => File.Exists(pdf));
            System.Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", null);
            // The raw PDF is read as text and the title is searched for as a parenthesised PDF
            // string.
            Assert.Contains($"(Design board: {floor.Title})", File.ReadAllText(pdf));
            board.OnClose();
            // The board is closed and destroyed so that a fresh one opens once the bubbles are
            // placed.
            Host.Run(() => board == null);

            // A bubble priced in its popup and one with no price entered (kept as -1): the total is the one price.
            NodeModel Place(float x) => BubbleFactory.Instance.Create((GameObject)null, new Point3(x, 0, 1), Quaternion.identity, Vector3.one).GetComponent<BubbleMarker>().Node;
            var priced = Place(1);
            // A cost of -1 stands for no price entered; the total below shows it is left out and
            // not subtracted.
            Place(2).Cost = -1;
            // The bubble's controller is found through the node its sync component holds, so the
            // popup opens for the priced bubble.
            var icon = Object.FindObjectsOfType<BaseBubbleNodeController>().Single(c => c.NodeSyncComponent?.Node == priced);
            icon.EditMarker();
            var bubble = Popup<PopupCreateBubble>();
            Type(bubble, "InputBudgetPrice", "120");
            // SetBudget stores 120 from the field typed into; Exit closes the popup.
            bubble.SetBudget();
            bubble.Exit();
            Host.Run(() => bubble == null);
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().Popup_DesignBoard();
            board = Popup<DesignBoard>();
            var total = board.GetComponentInChildren<DesignBoardTotalCosts>().transform.Find("TotalPrice").GetComponent<TMP_Text>();
            // Only the priced bubble counts: 120, not 120 + (-1).
            Assert.Equal(120f.ToString("C2"), total.text);
            // The priced bubble deleted from its popup: its price leaves the total.
            icon.EditMarker();
            Popup<PopupCreateBubble>().ShowPopup_DeleteBubble();
            Popup<DeleteNode>().OnClickDeleteNode();
            // The open board's total is read through the same text object and updates after the
            // delete without reopening.
            Host.Run(() => total.text == 0f.ToString("C2"));
            board.OnClose();
        }

        /// <summary>Removes a test's product from the server and the app, so the class's other tests see only their own.</summary>
        void RemoveProduct(string id)
        {
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            // The server delete alone leaves the app's cache stale; the refresh after it removes
            // the product locally too.
            m_App.Delete("/products/" + id, token);
            var fetch = ProductData.UpdateProducts();
            // UpdateProducts returns a task, and its completion is waited for while the app keeps
            // running.
            Host.Run(() => fetch.IsCompleted);
        }

        /// <summary>A product of the workspace, made on the server.</summary>
        string NewProduct(string model)
        {
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            // The body is built by string interpolation; nodeTypeId must be the workspace's type
            // id to match nodeId. The description repeats the model, which the products report's
            // CSV shows. The new product's id is returned from the response.
            return (string)m_App.Post("/products", $"{{\"nodeId\":\"{UserData.CurrentWorkspaceNode.id}\",\"nodeTypeId\":\"{RoleData.GetNodeTypeIdByName("Workspace")}\",\"brandName\":\"Acme\",\"brandCode\":\"AC\",\"modelName\":\"{model}\",\"modelNumber\":\"M-1\",\"description\":\"{model}\"}}", token)["id"];
        }

        [Fact]
        public void AProductSetIsMadeWithAProductThenCopiedIntoTheProject()
        {
            Floor();
            var lamp = NewProduct("Lamp");
            // Two screens refreshing the products at once (as the set's popup and its assign popup do) both get them.
            var both = System.Threading.Tasks.Task.WhenAll(ProductData.UpdateProducts(), ProductData.UpdateProducts());
            Host.Run(() => both.IsCompleted);
            // IsCompletedSuccessfully is false when either task faulted or was cancelled, so both
            // refreshes must have succeeded.
            Assert.True(both.IsCompletedSuccessfully && ProductData.GetAllProducts().Any(p => p.id == lamp));
            // The product explorer is opened by message, not through the menu bar as in the first
            // test.
            BasicContext.SendMessage("ShowPopup", new object[] { "ProductExplorer" });
            Popup<ProductExplorer>().OnOpenProductSetsCatalog();
            var catalog = Popup<ProductSetListCatalog>();
            catalog.OnNewProductSet();
            var create = Popup<ProductSetCreate>();
            Type(create, "ProductSetNameInputField", "Kitchen");
            // The name is entered, and UpdateProductSetName then applies it to the set being made.
            create.UpdateProductSetName();

            create.OnAddProductToSet();
            AddInAssignPopup("Lamp");
            // One counter row in the set shows the lamp was added to it.
            Host.Run(() => create.GetComponentsInChildren<QtyCounter>().Length == 1);
            create.OnCreateProductSet();
            Host.Run(() => catalog.GetComponentsInChildren<ProductSetItem>().Length == 1);
            var set = ProductData.GetAllProductSets().Single();
            // Unlike products, a set is owned by the project node.
            Assert.Equal(("Kitchen", UserData.CurrentProjectNode.id), (set.name, set.nodeId));
            // The quantity is 2 because AddInAssignPopup counts it up once.
            Assert.Equal((lamp, 2), (set.productSetContents.Single().productId, set.productSetContents.Single().quantity));

            catalog.OnCopyProductSet();
            var copy = Popup<CopyProductSet>();
            ProductSetItem source = null;
            // The copy popup lists existing sets; with only "Kitchen" made, the first row is that
            // set.
            Host.Run(() => (source = copy.GetComponentsInChildren<ProductSetItem>().FirstOrDefault()) != null);
            var pick = Field<UnityEngine.UI.Toggle>(source, "Toggle");
            pick.isOn = true;
            source.OnSelected(pick);
            // The copy button becomes interactable once a source is selected.
            Host.Run(() => Field<UnityEngine.UI.Button>(copy, "CopyProductSetButton").interactable);
            copy.OnCopyProductSet();
            Host.Run(() => catalog.GetComponentsInChildren<ProductSetItem>().Length == 2);
            // After the copy there are two sets, and each one holds only the lamp.
            Assert.All(ProductData.GetAllProductSets(), s => Assert.Equal(lamp, s.productSetContents.Single().productId));
            catalog.OnClose();
        }

        [Fact]
        public void TheBillOfMaterialsListsTheSheetsOfTheSkuChosenForAnOption()
        {
            Floor();
            Object.FindObjectOfType<Bubbles_ME_UI.UIManager>().ShowEstimateMaterials();
            var summary = Popup<EstimateMaterials>();
            // A non-empty total shows the summary has finished computing.
            Host.Run(() => Field<TMP_Text>(summary, "TotalCostGUI").text != "");
            // Index 3 is the 1/2 in drywall, in the row order checked by the summary test.
            var halfInch = summary.GetComponentsInChildren<MaterialGroupItem>()[3];
            Assert.Equal("206.69 sqft", Field<TMP_Text>(halfInch, "TextField1").text);

            // The 1/2 in drywall's SKU picked from the setting group's SKUs: its cost is the materials price.
            halfInch.OpenItemSettingsPopup();
            var settings = Popup<EstimateSummarySetting>();
            var sku = settings.GetComponentInChildren<TMP_Dropdown>();
            // The first option is "custom"; the rest are the SKUs of the setting group.
            Assert.Equal(new[] { "custom", "Stud 2x4x8" }, sku.options.Select(o => o.text));
            sku.value = 1;
            // Picking the SKU fills the second input field with the SKU's price, 4.25.
            Host.Run(() => settings.GetComponentsInChildren<TMP_InputField>()[1].text == "4.25");
            settings.SaveOptionSettings();

            summary.OpenBillOfMaterials();
            var bill = Popup<EstimateBillOfMaterials>();
            BillOfMatsGroup row = null;
            Host.Run(() => (row = bill.GetComponentInChildren<BillOfMatsGroup>()) != null);
            // The quantity is in whole sheets: 206.69 sqft is shown as 207. The floor name is
            // "Captured", the default name that Floor's floor takes.
            Assert.Equal(("Captured", "ST-248", "207", "sheets"), (Field<TMP_Text>(bill, "floorNameTextField").text, Field<TMP_Text>(row, "SKU").text, Field<TextWithUnits>(row, "Qty").valueField.text, Field<TextWithUnits>(row, "Qty").unitsField.text));
            // The materials cost is the sheet count times the SKU's price: 207 × 4.25 = 879.75, in
            // "N2" format.
            Assert.Equal((207 * 4.25f).ToString("N2"), Field<TextWithUnits>(row, "MaterialCost").valueField.text);
            summary.OnClose();
            Host.Run(() => Object.FindObjectOfType<EstimateMaterials>() == null);
        }

        /// <summary>Whether the server marks the product a favourite in the project, as the app fetches it.</summary>
        static bool Favourite(string product)
        {
            // The cache is refreshed first so that isFavorite reflects what the server holds now,
            // not an earlier fetch.
            var fetch = ProductData.UpdateProducts();
            Host.Run(() => fetch.IsCompleted);
            return ProductData.GetProductById(product).isFavorite;
        }

        [Fact]
        public void AProductIsFavouredAndUnfavouredInTheProject()
        {
            Floor();
            // This test removes the products it files under categories, but not the chair.
            var chair = NewProduct("Chair");
            // Two categories, each with a subcategory that holds a product.
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            // An empty parent makes a top-level category; a parent id makes a subcategory of it.
            // The new category's id is returned.
            string Category(string name, string parent) => (string)m_App.Post("/product-categories", $"{{\"nodeId\":\"{UserData.CurrentWorkspaceNode.id}\",\"nodeTypeId\":\"{RoleData.GetNodeTypeIdByName("Workspace")}\",\"name\":\"{name}\",\"parentProductCategoryId\":\"{parent}\"}}", token)["id"];
            var categories = new[] { Category("Lights", ""), Category("Seating", "") };
            var subcategories = new[] { Category("Pendants", categories[0]), Category("Stools", categories[1]) };
            var products = new[] { NewProduct("Pendant"), NewProduct("Stool") };
            // Each product is filed under the matching subcategory: Pendant under Pendants, Stool
            // under Stools.
            for (int i = 0; i < 2; i++) m_App.Patch("/products/" + products[i], $"{{\"productCategoryId\":\"{subcategories[i]}\"}}", token);
            BasicContext.SendMessage("ShowPopup", new object[] { "ProductExplorer" });
            var explorer = Popup<ProductExplorer>();
            // The favourites view is an AssignProduct popup, with a star toggle on each row.
            explorer.OnOpenProductFavorites();
            var favourites = Popup<AssignProduct>();
            ProductItem row = null;
            Host.Run(() => (row = favourites.GetComponentsInChildren<ProductItem>().FirstOrDefault(r => Field<TMP_Text>(r, "ModelName").text == "Chair")) != null);
            var star = Field<UnityEngine.UI.Toggle>(row, "FavoriteToggle");
            // The star must be usable before it is switched.
            Assert.True(star.interactable);

            star.isOn = true;
            // OnEditFavorite sends the toggle's state; the test waits for the star to be
            // interactable again before asking the server.
            row.OnEditFavorite();
            Host.Run(() => star.interactable);
            Assert.True(Favourite(chair));
            star.isOn = false;
            row.OnEditFavorite();
            Host.Run(() => star.interactable);
            Assert.False(Favourite(chair));

            // Lights and its subcategory, then Seating: Seating's product is listed, under all its subcategories.
            var category = Field<TMP_Dropdown>(favourites, "filterCategoryDropdown");
            var subcategory = Field<TMP_Dropdown>(favourites, "filterSubCategoryDropdown");
            // The model names of the rows now listed, in order, read each time it is called.
            string[] Listed() => favourites.GetComponentsInChildren<ProductItem>().Select(r => Field<TMP_Text>(r, "ModelName").text).ToArray();
            // Options are found by their text, so the test does not depend on their order in the
            // dropdown.
            category.value = category.options.FindIndex(o => o.text == "Lights");
            subcategory.value = subcategory.options.FindIndex(o => o.text == "Pendants");
            Host.Run(() => Listed().SequenceEqual(new[] { "Pendant" }));
            category.value = category.options.FindIndex(o => o.text == "Seating");
            // Switching the category resets the subcategory to "All", so the Seating product shows
            // without a subcategory being picked.
            Host.Run(() => Listed().SequenceEqual(new[] { "Stool" }) && subcategory.options[subcategory.value].text == "All");
            favourites.OnClose();
            explorer.OnClose();
            Host.Run(() => favourites == null);
            foreach (var product in products) RemoveProduct(product);
            // Categories are deleted only after their products, and the app's category cache is
            // then refreshed.
            foreach (var id in categories.Concat(subcategories)) m_App.Delete("/product-categories/" + id, token);
            var fetch = ProductData.UpdateProductCategories();
            Host.Run(() => fetch.IsCompleted);
        }

        [Fact]
        public void AProductAssignedToAWallIsCountedInTheProductsReportAndItsCsv()
        {
            Floor();
            var bulb = NewProduct("Bulb");
            // The first wall of the class floor; other tests use the last wall or the same one
            // with other products.
            var wall = BaseNodeController.BaseNodes.First(n => n.TemplateName == "Wall");
            // The wall's products, as its properties panel opens them.
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "NodeProducts", wall });
            var products = Popup<NodeProducts>();
            products.OnAddProduct();
            AddInAssignPopup("Bulb");
            // Assignments are kept per node and keyed by product id; the null-conditional covers a
            // wall with none yet.
            Host.Run(() => ProductService.GetAllProductAssignments(wall)?.ContainsKey(bulb) == true);
            Assert.Equal(2, ProductService.GetAllProductAssignments(wall)[bulb].quantity);

            BasicContext.SendMessage("ShowPopup", new object[] { "ProductExplorer" });
            Popup<ProductExplorer>().OnOpenProductsReport();
            var report = Popup<ProductsReport>();
            Host.Run(() => report.GetComponentsInChildren<ProductItem>().Any(r => Field<TMP_Text>(r, "ModelName").text == "Bulb"));
            var folder = Path.Combine(m_App.Data, "report");
            Directory.CreateDirectory(folder);
            System.Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", folder);
            report.ExportToCSV();
            System.Environment.SetEnvironmentVariable("PROGRAM_SAVE_FOLDER", null);
            // NewProduct gives modelName and description both as "Bulb" and modelNumber "M-1",
            // which identifies the line. The line must start with the assigned quantity, 2.
            Assert.StartsWith("2,", File.ReadAllLines(Path.Combine(folder, "assigned-products.csv")).Single(l => l.EndsWith(",Bulb,Bulb,M-1")));
        }

        [Fact]
        public void AProductAssignedToAWallReachesTheServerThoughItsFirstSendingWaitsOnALostConnection()
        {
            Floor();
            var lamp = NewProduct("Desk lamp");
            // The last wall, so this assignment does not share a wall with the report test's bulb.
            var wall = BaseNodeController.BaseNodes.Last(n => n.TemplateName == "Wall");
            // The service's private lost-connection popup, read by reflection, so its visibility
            // can be watched and its retry started.
            var lost = Field<PopupLostConnection>(DesignWithBubblesService.Instance, "LostConnectionPopup");
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "NodeProducts", wall });
            var products = Popup<NodeProducts>();
            products.OnAddProduct();
            AddInAssignPopup("Desk lamp");
            // The server out of reach as the wall is sent (a second later); the timed save runs while its popup waits.
            m_App.Post("/test-admin/unavailable?on=true");
            Host.Run(() => lost.gameObject.activeSelf);
            var saved = false;
            // The listener only records that a "SaveAllNodes" message was sent while the
            // lost-connection popup was showing.
            BasicContext.AddMessageListener((f, p) => saved = true, "SaveAllNodes");
            Host.Run(() => saved);
            m_App.Post("/test-admin/unavailable?on=false");
            // With the server back, the retry is started directly instead of through the popup's
            // button.
            lost.RunRetryTask();

            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            // OnServerSoon retries the check for a while, since the wall's save is delayed;
            // Attributes reads the wall's attributes from the server.
            ToolsTests.OnServerSoon(() => ToolsTests.Attributes(m_App, token, wall).Contains(lamp));
            products.OnClose();
            // The popup must have closed once the retry succeeded.
            Host.Run(() => Object.FindObjectOfType<NodeProducts>() == null && !lost.gameObject.activeSelf);
            RemoveProduct(lamp);
        }

        [Fact]
        public void AProductSetIsAssignedToAWall()
        {
            Floor();
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            // The set is made on the server under the project, with the project's node type id,
            // and its id is returned.
            var bath = (string)m_App.Post("/product-sets", $"{{\"nodeId\":\"{UserData.CurrentProjectNode.id}\",\"nodeTypeId\":\"{RoleData.GetNodeTypeIdByName("Project")}\",\"name\":\"Bath\"}}", token)["id"];
            var wall = BaseNodeController.BaseNodes.Last(n => n.TemplateName == "Wall");
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "NodeProducts", wall });
            var products = Popup<NodeProducts>();
            products.OnAddProductSet();
            var assign = Popup<AssignProductSet>();
            ProductSetItem row = null;
            // The first row is taken because this set is the only one the class leaves in place.
            Host.Run(() => (row = assign.GetComponentsInChildren<ProductSetItem>().FirstOrDefault()) != null);
            var toggle = Field<UnityEngine.UI.Toggle>(row, "Toggle");
            toggle.isOn = true;
            row.OnSelected(toggle);
            Host.Run(() => Field<UnityEngine.UI.Button>(assign, "ButtonAddProductSet").interactable);
            assign.OnQtyAdd();
            assign.OnAddProductSet();
            // The quantity is checked at once, without a wait: 1 counted up once is 2.
            Assert.Equal(2, ProductService.GetAllProductSetAssignments(wall)[bath].quantity);
            Host.Run(() => !PopupManager.IsPopupVisible("AssignProductSet"));
            products.OnClose();
            // The set goes, so the class's other tests see only their own.
            m_App.Delete("/product-sets/" + bath, token);
            var fetch = ProductData.UpdateProductSets();
            Host.Run(() => fetch.IsCompleted);
        }

        [Fact]
        public void AWallsAssignmentIsCountedUpEditedAndRemoved()
        {
            Floor();
            var fan = NewProduct("Fan");
            // The cache is refreshed so that the wall's products popup can name the new product.
            var fetch = ProductData.UpdateProducts();
            Host.Run(() => fetch.IsCompleted);
            var wall = BaseNodeController.BaseNodes.First(n => n.TemplateName == "Wall");
            // The assignment is made through the service with quantity 1, skipping the popups.
            ProductService.CreateProductAssignment(wall, new TruncatedProductAssignment { productId = fan, quantity = 1 });
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "NodeProducts", wall });
            var products = Popup<NodeProducts>();
            ProductItem row = null;
            Host.Run(() => (row = products.GetComponentsInChildren<ProductItem>().FirstOrDefault(r => Field<TMP_Text>(r, "ModelName").text == "Fan")) != null);
            // The row's counter, one up.
            row.GetComponent<QtyCounter>().IncreaseQty();
            Host.Run(() => ProductService.GetAllProductAssignments(wall)[fan].quantity == 2);

            // The assignment's edit popup, as an assigned product's row opens it: notes typed and saved.
            BasicContext.SendMessage("ShowPopup", "", "", new object[] { "ProductAssignedEdit", ProductData.GetProductById(fan), ProductService.GetAllProductAssignments(wall)[fan], wall });
            var edit = Popup<ProductAssignedEdit>();
            Host.Run(() => Field<TMP_InputField>(edit, "Qty").text == "2");
            // The quantity field starts at 2, and OnAddQty makes it 3.
            edit.OnAddQty();
            edit.OnNotesChange(Type(edit, "Notes", "By the door"));
            edit.OnSave();
            Host.Run(() => !PopupManager.IsPopupVisible("ProductAssignedEdit"));
            var saved = ProductService.GetAllProductAssignments(wall)[fan];
            Assert.Equal((3, "By the door"), (saved.quantity, saved.notes));

            // The row is looked up again by its model name instead of reusing the earlier
            // reference.
            Host.Run(() => (row = products.GetComponentsInChildren<ProductItem>().FirstOrDefault(r => Field<TMP_Text>(r, "ModelName").text == "Fan")) != null);
            row.OnDeleteProductAssignment();
            // OnRight confirms the removal in the generic message popup.
            Popup<GenericMessagePopup>().OnRight();
            Host.Run(() => !ProductService.GetAllProductAssignments(wall).ContainsKey(fan));
            products.OnClose();
            Host.Run(() => Object.FindObjectOfType<NodeProducts>() == null);
            RemoveProduct(fan);
        }

        [Fact]
        public void AWallsOldAssignmentsAreMigratedIntoItsAttributes()
        {
            Floor();
            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            var shelf = NewProduct("Shelf");
            var wall = BaseNodeController.BaseNodes.Last(n => n.TemplateName == "Wall");
            // An assignment in the older form, a server record tied to the wall's node, with
            // quantity 4 and notes "Old".
            var old = (string)m_App.Post("/product-assignments", $"{{\"nodeId\":\"{wall.NodeSyncComponent.Node.UuId}\",\"productId\":\"{shelf}\",\"quantity\":4,\"notes\":\"Old\"}}", token)["id"];
            // The wall's properties panel, as its bubble opens it.
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", "", "Properties", "AllowInput", wall);
            // The products list inside the properties panel is the one that offers migration.
            var migrate = Popup<Properties.Properties>().GetComponentInChildren<NodeProducts>();
            // The old assignment must be listed before migrating.
            Host.Run(() => migrate.GetComponentsInChildren<ProductItem>().Any(r => Field<TMP_Text>(r, "ModelName").text == "Shelf"));
            migrate.OnMigrateAssignments();
            Popup<MessageWithOptions>().OnYes();
            // The migration is complete once the assignment is in the wall's own data and the old
            // record has been deleted exactly once.
            Host.Run(() => ProductService.GetAllProductAssignments(wall).ContainsKey(shelf) && m_App.Requests("DELETE", "/product-assignments/" + old).Length == 1);
            // Quantity and notes carry over unchanged from the old record.
            Assert.Equal((4, "Old"), (ProductService.GetAllProductAssignments(wall)[shelf].quantity, ProductService.GetAllProductAssignments(wall)[shelf].notes));
            // The server's list of old-form assignments for the wall, looked up by its node type
            // and id, must now be empty.
            Assert.Empty(m_App.Get($"/product-assignments/by-node/{RoleData.GetNodeTypeIdByName(wall.NodeSyncComponent.Node.Type.ToString())}/{wall.NodeSyncComponent.Node.UuId}", token)["productAssignments"].AsArray());
            Popup<Properties.Properties>().OnClose();
            Host.Run(() => !PopupManager.IsPopupVisible("Properties"));
            RemoveProduct(shelf);
        }

        [Fact]
        public void AProductWithoutItsModelNumberCannotBeCreated()
        {
            Floor();
            // The create popup opened on its own, with no product catalogue behind it.
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProductsCreate");
            var create = Popup<ProductsCreate>();
            create.OnBrandNameChange(Type(create, "BrandName", "Acme"));
            create.OnBrandCodeChange(Type(create, "BrandCode", "AC"));
            create.OnModelNameChange(Type(create, "ModelName", "Fan"));
            var button = Field<UnityEngine.UI.Button>(create, "ButtonCreateProduct");
            // Waits until this is the open create popup and its categories have loaded.
            Host.Run(() => Object.FindObjectOfType<ProductsCreate>() == create && Field<TMP_Dropdown>(create, "Category").options.Count > 0);
            // With no model number entered, creating is not allowed.
            Assert.False(button.interactable);
            create.OnModelNumberChange(Type(create, "ModelNumber", "F-1"));
            // The button is enabled at once after the model number change handler runs, with no
            // wait.
            Assert.True(button.interactable);
            create.OnClose();
        }

        /// <summary>The properties panel's option row of a category, once it shows, and its dropdown.</summary>
        static (ConfigDropdown Row, TMP_Dropdown Dropdown) OptionRow(string category)
        {
            ConfigDropdown row = null;
            // Properties rows are built asynchronously; the row is matched by its label text.
            Host.Run(() => (row = Popup<Properties.Properties>().GetComponentsInChildren<ConfigDropdown>().FirstOrDefault(r => Field<TMP_Text>(r, "Name").text == category)) != null);
            return (row, Field<TMP_Dropdown>(row, "Dropdown"));
        }

        /// <summary>The option row of a category, its dropdown set to an option (shown with its units) and changed.</summary>
        static void PickOption(string category, string option)
        {
            var (row, dropdown) = OptionRow(category);
            // Options show their units after the name, so they are matched by prefix.
            dropdown.value = dropdown.options.FindIndex(o => o.text.StartsWith(option));
            // OnDropdownChange is called with the new index, which applies the option to the
            // selected node.
            row.OnDropdownChange(dropdown.value);
        }

        [Fact]
        public void AWallsLumberPickedInThePropertiesPanelIsStoredOnTheWall()
        {
            Floor();
            var wall = BaseNodeController.BaseNodes.First(n => n.TemplateName == "Wall");
            // A tap on the wall selects it for the estimate; its properties panel, as its bubble opens it.
            ToolsTests.Touch(wall);
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", "", "Properties", "AllowInput", wall);

            var token = Cookie(m_App.Requests("GET", "/users/" + UserData.User.id).Last()).Substring("accessToken=".Length);
            PickOption("Lumber", "2x6");
            // The chosen option's id is kept in the wall's "Settings" property, read with "" as
            // its default.
            Assert.Contains(EstimateData.GetOptionId(EstimateData.eEstimateOption._2x6), wall.GetObjectProperty("Settings", ""));
            // The wall's attributes reach the server later, so the check is retried.
            ToolsTests.OnServerSoon(() => ToolsTests.Attributes(m_App, token, wall).Contains(EstimateData.GetOptionId(EstimateData.eEstimateOption._2x6)));
            Popup<Properties.Properties>().OnClose();
            Host.Run(() => Object.FindObjectOfType<Properties.Properties>() == null);
        }

        [Fact]
        public void ARoomsDrywallPickedInThePropertiesPanelIsStoredOnTheRoomAndShownWhenTheFloorOpensAgain()
        {
            // Five corners that end where they start close a 4 × 3 m rectangle, giving 4 walls and
            // a room.
            Captured(m_App, "Flat", new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3), new Vector3(0, 0, 3), new Vector3(0, 0, 0));
            // The menu bar's rooms toggle, and what the touch manager sends for a touch on the room found.
            RoomController Room()
            {
                var menu = Object.FindObjectOfType<MenuBar>();
                // The rooms toggle is switched on and its handler is called, so the rooms are
                // shown.
                Field<UnityEngine.UI.Toggle>(menu, "RoomsToggle").isOn = true;
                menu.OnRoomsToggle();
                RoomController room = null;
                // Waits up to 20 for a room whose node is not local; SELECT_OBJECT is then sent
                // with the room's id and object as the touch manager sends them, and the
                // properties are shown for it.
                Host.Run(() => (room = Object.FindObjectOfType<RoomController>()) != null && !room.RoomNode.IsLocal, 20);
                BasicContext.SendMessageImmediate("SELECT_OBJECT", room.UniqueId, "TouchManager", "", "Untagged", room.gameObject, room.transform.position, Vector2.zero);
                Bubbles_ME_UI.UIManager.Instance.ShowProperties();
                return room;
            }
            var room = Room();
            var batch = $"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/batch";
            // The number of batch PATCHes so far, so that only the ones after the pick are
            // searched.
            var patches = m_App.Requests("PATCH", batch).Length;

            const string fiveEighths = "c61d72bb-d34d-5567-b688-e9153b2d69c9";
            PickOption("Drywall", "5/8 in");
            Assert.Contains(fiveEighths, room.GetObjectProperty("Settings", ""));
            // The room's PATCH holds it in its attributes.
            ToolsTests.OnServerSoon(() => m_App.Requests("PATCH", batch).Skip(patches).Any(r => ((string)r["body"]).Contains(room.RoomNode.UuId) && ((string)r["body"]).Contains(fiveEighths)));
            Popup<Properties.Properties>().OnClose();
            Host.Run(() => Object.FindObjectOfType<Properties.Properties>() == null);

            // The floor closed and opened again from its card: the room's panel shows the option.
            EditorTests.CloseFloor();
            FloorCard card = null;
            Host.Run(() => (card = Object.FindObjectsOfType<FloorCard>().FirstOrDefault(c => c.Node?.Title == "Flat")) != null);
            // CheckNodeExists is the card's open action; the wait covers the floor loading for up
            // to 30.
            card.CheckNodeExists();
            Host.Run(() => FloorManager.FloorLoadedAndReady && FloorManager.Instance?.Ready == true && BubblesAppManager.IsMEActive && UserData.CurrentFloorNode?.Title == "Flat", 30);
            // Rooms are shown and the room selected again, because closing the floor cleared them.
            Room();
            var dropdown = OptionRow("Drywall").Dropdown;
            // The option picked before the reopen must still be the dropdown's current value.
            Assert.StartsWith("5/8 in", dropdown.options[dropdown.value].text);
            Popup<Properties.Properties>().OnClose();
            Host.Run(() => Object.FindObjectOfType<Properties.Properties>() == null);
        }

        [Fact]
        public void TwoWallsWithDifferentLumberSelectedTogetherBothTakeTheOptionPicked()
        {
            // A floor of its own, as the walls keep the drywall each is given.
            Captured(m_App, "Three walls", new Vector3(0, 0, 3), new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 3));
            var walls = BaseNodeController.BaseNodes.Where(n => n.TemplateName == "Wall").Take(3).ToArray();
            // Each wall alone gets its lumber and drywall (a tap on the floor clears the selection), then both together ("Multiple") their lumber.
            foreach (var (wall, category, option) in new[] { (walls[0], "Lumber", "2x4"), (walls[1], "Lumber", "2x6"), (walls[0], "Drywall", "1/2 in"), (walls[1], "Drywall", "5/8 in"), (walls[0], "Lumber", "2x8") })
            {
                // SELECT_OBJECT_UP on "Floor", with a ray cast from 10 m above straight down, acts
                // as a tap on the floor.
                BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", "Floor", "TouchManager", new Ray(Vector3.up * 10, Vector3.down), Vector3.zero, false, Quaternion.identity, null);
                ToolsTests.Touch(wall);
                // For the 2x8 step the second wall is added to the selection, so the pick applies
                // to both.
                if (option == "2x8") ToolsTests.Touch(walls[1]);
                BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", "", "Properties", "AllowInput", wall);
                PickOption(category, option);
                Popup<Properties.Properties>().OnClose();
                Host.Run(() => Object.FindObjectOfType<Properties.Properties>() == null);
            }
            // Both walls, which had 2x4 and 2x6, now carry the 2x8 id.
            Assert.All(walls.Take(2), w => Assert.Contains(EstimateData.GetOptionId(EstimateData.eEstimateOption._2x8), w.GetObjectProperty("Settings", "")));
            // Each keeps its own drywall.
            Assert.Contains("222c06a7-125c-5ec0-aed6-c42bb885d4e8", walls[0].GetObjectProperty("Settings", ""));
            Assert.Contains("c61d72bb-d34d-5567-b688-e9153b2d69c9", walls[1].GetObjectProperty("Settings", ""));

            // A wall with its own lumber, then one never given any (the default): the lumber row shows "Multiple".
            BasicContext.SendMessageImmediate("SELECT_OBJECT_UP", "Floor", "TouchManager", new Ray(Vector3.up * 10, Vector3.down), Vector3.zero, false, Quaternion.identity, null);
            // A wall with 2x8 and the untouched wall are selected together, so their lumber
            // differs.
            ToolsTests.Touch(walls[1]);
            ToolsTests.Touch(walls[2]);
            BasicContext.SendMessage("ShowPopup", "DoNotForceDeselect", "", "Properties", "AllowInput", walls[1]);
            var dropdown = OptionRow("Lumber").Dropdown;
            // When the selected walls differ, the dropdown's current option is "Multiple" instead
            // of one of the lumber sizes.
            Assert.Equal("Multiple", dropdown.options[dropdown.value].text);
            Popup<Properties.Properties>().OnClose();
            Host.Run(() => Object.FindObjectOfType<Properties.Properties>() == null);
        }
    }
}
