// The start: what the catalogue and shopping parts of the app add to the scenes (the catalogue popup, the catalogue and purchase managers).
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Catalog(Area area)
		{
			// The golden bubble opens the catalogue popup by name.
			area.Popups.Add(("Catalog", typeof(PopupCatalog)));
			area.Main += () =>
			{
				CatalogPopup();
				// The vendors' cart service: a setting names it (VendorURL), else the local server's /vendor routes.
				var vendor = BuildData.GetData("VendorURL");
				if (string.IsNullOrEmpty(vendor)) vendor = BuildData.GetData("CAPIBaseURL") + "/vendor";
				Create<CatalogManager>("CatalogManager", m =>
				{
					m.CatalogFile = "Products";
					m.PreloadProductImagesCount = 5;
					m.TestColors = new[] { new Color(1f, 0.85f, 0.3f), new Color(0.6f, 0.8f, 1f), new Color(0.9f, 0.9f, 0.9f) };
					m.VendorStore = new List<string> { vendor + "/ixririx/store", vendor + "/evvovel/store" };
				});
				Create<PurchaseManager>("PurchaseManager", p =>
				{
					p.IxririxEndpoint = vendor + "/ixririx/carts";
					p.IxririxUUID = "6f1c2a9e-3b7d-4e15-9a0c-1d2e3f405162";
					p.IxririxCheckOutUrl = vendor + "/ixririx/checkout/";
					p.EvvovelEndpoint = vendor + "/evvovel/carts";
					p.EvvovelUUID = "0b9e8d7c-6a5f-4e3d-8c2b-1a0f9e8d7c6b";
					p.EvvovelCheckOutUrl = vendor + "/evvovel/checkout/";
				});
			};
		}

		/// <summary>The catalogue popup's prefabs: a group of product cards, and the filter tree (a category and its leaves).</summary>
		static void CatalogPopup()
		{
			var product = Prefab<CatalogProduct>("CatalogProduct");
			product.gameObject.AddComponent<RectTransform>();
			product.Stars = Enumerable.Range(0, 5).Select(i =>
			{
				var star = Child(product, "Star" + i).gameObject.AddComponent<Star>();
				foreach (var image in new[] { "Background", "Empty", "Full" }) Child(star, image).gameObject.AddComponent<Image>();
				return star;
			}).ToArray();
			var group = Prefab<CatalogGroup>("CatalogGroup");
			group.gameObject.AddComponent<RectTransform>();
			group.ProductPrefab = product.gameObject;
			var leaf = Prefab<Filter>("Filter");
			var category = Prefab<Filter>("FilterCategory");
			Set(category, "FilterPrefab", leaf.gameObject);

			var popup = PopupManager.GetPopup("Catalog");
			foreach (var catalog in popup.PhonePrefab.GetComponentsInChildren<PopupCatalog>(true))
			{
				catalog.GroupPrefab = group.gameObject;
				catalog.FilterPrefab = category.gameObject;
				catalog.VendorName = "Ixririx";
			}
		}
	}
}
