// The start: what the catalogue, shopping and competition parts of the app add to the scenes (the catalogue popup, the catalogue and purchase managers, the chairs and furniture sets "see it now" places, the design board's line items, the competition cards, panel and popups).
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
			// A competition card's join button, and the editor's submit button, open these by name.
			area.Popups.Add(("JoinCompetitionPopup", typeof(JoinCompetitionPopup)));
			area.Popups.Add(("CompetitionSubmitYourEntry", typeof(CompetitionSubmitYourEntry)));
			// The competition floor's help pages, shown as an entry opens in the editor (the shell's help popups may hold it).
			if (!area.Popups.Any(p => p.name == "CompetitionFTUX")) area.Popups.Add(("CompetitionFTUX", typeof(CompetitionFTUX)));
			area.UI += canvas =>
			{
				// The workspace's card grid shows a card per competition.
				var card = Prefab<CompetitionCard>("CompetitionCard");
				card.gameObject.AddComponent<RestIntegration.NodeSync>();
				Set(Object.FindObjectOfType<CardFactory>(), "CompetitionCardPrefab", card.gameObject);
				// The nav bar's competitions panel: a card per competition, shown when its button opens the panel.
				Create<CompetitionsCardView>("CompetitionsCardView", v =>
				{
					v.transform.SetParent(canvas, false);
					v.CompetitionCardPrefab = card.gameObject;
					var view = Hidden(Child(v, "CardView"));
					Set(v, "CardView", view);
					v.CompetitionsCardPrefabParent = Child(view.transform, "Cards");
				});
			};
			area.ME += () =>
			{
				// The chairs "see it now" places by the product's type, each holding the advice bubble that carries the product.
				foreach (var type in new[] { "Chair_Small", "Chair_Medium", "Chair_Large" })
				{
					var chair = Furnishing(type);
					chair.GetComponent<Bubbles_ME.CollisionEffects>().StaticBubbles = new[] { Part<Bubbles_ME.BubbleMarker>(chair.transform, "Bubble", b => b.gameObject.AddComponent<RestIntegration.NodeSync>()) };
					FurnishingFactory.Instance.Furnishings.Add(chair);
				}
				// The furniture sets "see it now" places, each named by its set's id: a group of those chairs, side by side.
				foreach (var (set, items) in new[] { ("SofaSet", new[] { "Chair_Large", "Chair_Medium", "Chair_Small" }), ("DiningSet", new[] { "Chair_Small", "Chair_Small", "Chair_Small", "Chair_Small" }) })
					FurnishingFactory.Instance.Furnishings.Add(Part<FurnishingGroup>(null, set, g => g.Items = items.Select((item, i) => new Bubbles_ME.FurnishingGroupItemModel { Name = item, Position = new Vector3(i, 0, 0), Rotation = Quaternion.identity }).ToList()).gameObject);
			};
			area.Main += () =>
			{
				CatalogPopup();
				// The submit popup lists a card per bubble.
				foreach (var submit in PopupManager.GetPopup("CompetitionSubmitYourEntry").PhonePrefab.GetComponentsInChildren<CompetitionSubmitYourEntry>(true))
				{
					Set(submit, "CompetitionCardPrefab", Prefab<CompetitionBubbleCard>("CompetitionBubbleCard").gameObject);
					// Submit waits for the names and phone number, as Agree and Join waits for the rules toggle.
					submit.transform.Find("SubmitButton").GetComponent<Bubbles.Popups.Navigation.PopupButton>().isConditional = true;
					// Its second page (the entry sent) shows once the server took it.
					Hidden(submit.transform.Find("Page2"));
				}
				// The help pages (the competition's, and the editor's) start on the first; the help buttons close them.
				foreach (var view in new[] { "CompetitionFTUX", "MeFTUX" }.SelectMany(p => PopupManager.GetPopup(p).PhonePrefab.GetComponent<PopupBase>().Views))
				{
					if (view.GetComponent<FTUX>() == null) Wire(view.gameObject.AddComponent<FTUX>(), 0);
					foreach (var page in new[] { "Page2", "Page3" }) Hidden(view.transform.Find(page));
				}
				foreach (var join in PopupManager.GetPopup("JoinCompetitionPopup").PhonePrefab.GetComponentsInChildren<JoinCompetitionPopup>(true))
				{
					var agree = join.transform.Find("AgreeButton").GetComponent<Bubbles.Popups.Navigation.PopupButton>();
					agree.isConditional = true;
					// Off until the rules are ticked.
					((Bubbles.Popups.Navigation.PopupButtonCore)FieldOf(agree, "core").GetValue(agree)).isInteractableByDefault = false;
				}
				// The design board's line items: a row per smart icon, the projected total and the Buy Now button.
				var line = Prefab<LineItem>("LineItem");
				line.AddedButtons = new[] { Child(line, "Add").gameObject, Child(line, "Added").gameObject };
				var total = Prefab<ProjectedTotal>("ProjectedTotal");
				var buy = Prefab<BuyNow>("BuyNow");
				buy.gameObject.AddComponent<Button>();
				PopupScript<LineItems>("DesignBoard", l => { Set(l, "LineItemPrefab", line.gameObject); Set(l, "TotalPrefab", total.gameObject); Set(l, "BuyNow", buy.gameObject); });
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
