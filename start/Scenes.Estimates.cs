// The start: what the estimates, design board and products popups and the editor's product service hold.
using System;
using System.Linq;
using Bubbles_ME.Products;
using FendaTo.Framework;
using QuavoLio.Products;
using UnityEngine;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Estimates(Area area)
		{
			area.Popups.AddRange(new (string, Type)[]
			{
				("ProductExplorer", typeof(ProductExplorer)),
				("ProductsListCatalogs", typeof(ProductSetListCatalog)),
				("ProductsCreate", typeof(ProductsCreate)),
				("ProductsCategories", typeof(ProductsCategories)),
				("ProductsCategory", typeof(ProductsCategoryEdit)),
				("MessageWithOptions", typeof(MessageWithOptions)),
			});
			// The popups' rows are prefabs; the catalogue popup holds a products tab beside its product sets.
			area.Main += () =>
			{
				if (s_Filled == s_Prefabs) return;
				s_Filled = s_Prefabs;
				PopupScript<ProductSetListCatalog>("ProductsListCatalogs", s =>
				{
					Set(s, "ProductSetItemPrefab", Prefab<ProductSetItem>("ProductSetItem").gameObject);
					var tab = Child(s, "Products").gameObject.AddComponent<ProductListCatalogs>();
					Wire(tab, 0);
					Set(tab, "ProductPrefab", Prefab<ProductItem>("ProductItem").gameObject);
				});
				PopupScript<ProductsCategories>("ProductsCategories", s => Set(s, "CategoryPrefab", Prefab<ProductCategory>("ProductCategory").gameObject));
			};
			area.ME += () => Create<ProductService>("ProductService");
		}

		static Transform s_Filled;

		/// <summary>Fills a popup prefab's script in each of its layouts.</summary>
		static void PopupScript<T>(string popup, Action<T> setup) where T : Component
		{
			foreach (var script in PopupManager.GetPopup(popup).PhonePrefab.GetComponentsInChildren<T>(true))
				setup(script);
		}
	}
}
