using System.Linq;
using Bubbles_ME.Products;
using DraraVel.Context;
using FendaTo.Framework;
using QuavoLio.Products;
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
        readonly AppHost m_App;

        public EstimatesTests(AppHost app) { m_App = app; }

        [Fact]
        public void ProductsAndCategoriesAreCreatedEditedAndDeleted()
        {
            EditorTests.OpenNewFloor(m_App);
            // The menu bar's products toggle.
            BasicContext.SendMessage("ShowPopup", new object[] { "ProductExplorer" });
            var explorer = Popup<ProductExplorer>();
            explorer.OnOpenProductSetsCatalog();
            var list = Popup<ProductListCatalogs>();

            list.OnCatagories();
            var categories = Popup<ProductsCategories>();
            categories.OnCreateCategory();
            var category = Popup<ProductsCategoryEdit>();
            category.OnNameChange(Type(category, "CategoryName", "Lighting"));
            category.OnCreateCategory();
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
            Host.Run(() => list.transform.Find("ProductContent").childCount == 1);
            var product = ProductData.GetAllProducts().Single();
            Assert.Equal(ProductData.GetAllProductCategories().Single().id, product.productCategoryId);
            Assert.Equal(UserData.CurrentWorkspaceNode.id, product.nodeId);

            // Edited from its row, then deleted after the confirmation.
            list.transform.Find("ProductContent").GetChild(0).GetComponent<ProductItem>().OnEdit();
            var edit = Popup<ProductsCreate>();
            Assert.Equal("Lamp", Field<TMP_InputField>(edit, "ModelName").text);
            edit.OnModelNameChange(Type(edit, "ModelName", "Floor lamp"));
            edit.OnSaveProduct();
            Host.Run(() => ProductData.GetAllProducts()?.Single().modelName == "Floor lamp");
            list.transform.Find("ProductContent").GetChild(0).GetComponent<ProductItem>().OnEdit();
            Popup<ProductsCreate>().OnDeleteProduct();
            Popup<MessageWithOptions>().OnYes();
            Host.Run(() => ProductData.GetAllProducts() == null && list.transform.Find("ProductContent").childCount == 0);
        }
    }
}
