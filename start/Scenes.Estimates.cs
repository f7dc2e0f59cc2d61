// The start: what the estimates, design board and products popups and the editor's product service hold.
using System;
using System.Linq;
using Bubbles.Popups;
using Bubbles_ME.Products;
using Estimates;
using FendaTo.Framework;
using QuavoLio.Products;
using TMPro;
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
				("ProductSetCreate", typeof(ProductSetCreate)),
				("AssignProduct", typeof(AssignProduct)),
				("AssignProductSet", typeof(AssignProductSet)),
				("ProductAssignedEdit", typeof(ProductAssignedEdit)),
				("GenericMessagePopup", typeof(GenericMessagePopup)),
				("CopyProductSet", typeof(CopyProductSet)),
				("NodeProducts", typeof(NodeProducts)),
				("ProductsReport", typeof(ProductsReport)),
				("Materials", typeof(EstimateMaterials)),
				("EstimationsSummaryOptionSetting", typeof(EstimateSummarySetting)),
				("BillOfMaterials", typeof(EstimateBillOfMaterials)),
				("DesignBoard", typeof(DesignBoard)),
			});
			// The popups' rows are prefabs; the catalogue popup holds a products tab beside its product sets.
			area.Main += () =>
			{
				if (s_Filled == s_Prefabs) return;
				s_Filled = s_Prefabs;
				// A product's row, with its quantity where the row is part of a set or an assignment; a product set's row.
				var product = Prefab<ProductItem>("ProductItem");
				Wire(product.gameObject.AddComponent<QtyCounter>(), 0);
				var set = Prefab<ProductSetItem>("ProductSetItem");
				PopupScript<ProductSetListCatalog>("ProductsListCatalogs", s =>
				{
					Set(s, "ProductSetItemPrefab", set.gameObject);
					var tab = Child(s, "Products").gameObject.AddComponent<ProductListCatalogs>();
					Wire(tab, 0);
					Set(tab, "ProductPrefab", product.gameObject);
				});
				PopupScript<ProductSetCreate>("ProductSetCreate", s => Set(s, "ProductItemPrefab", product.gameObject));
				PopupScript<AssignProduct>("AssignProduct", s => Set(s, "ProductPrefab", product.gameObject));
				PopupScript<AssignProductSet>("AssignProductSet", s => Set(s, "ProductSetPrefab", set.gameObject));
				PopupScript<CopyProductSet>("CopyProductSet", s => { Set(s, "ProductSetItemPrefab", set.gameObject); Set(s, "ProductItemPrefab", product.gameObject); });
				// An asset's assignments stand alone here, outside the properties panel.
				var header = Prefab<ProductAssetHeaderItem>("ProductAssetHeaderItem");
				PopupScript<NodeProducts>("NodeProducts", s =>
				{
					UnityEngine.Object.DestroyImmediate(s.transform.Find("assetProperties").gameObject);
					Set(s, "assetProperties", null);
					Set(s, "ProductItemPrefab", product.gameObject);
					Set(s, "ProductSetItemPrefab", set.gameObject);
					Set(s, "AssetHeaderPrefab", header.gameObject);
				});
				var option = Prefab<ConfigDropdown>("ConfigDropdown");
				var configInput = Prefab<ConfigInput>("ConfigInput");
				// The properties panel's old assignments: the node's server-side records, to be migrated into its attributes.
				PopupScript<Properties.Properties>("Properties", p =>
				{
					var old = Child(p, "OldProductAssignments").gameObject.AddComponent<NodeProducts>();
					Set(old, "assetProperties", p);
					Set(old, "useOldAssignments", true);
					Set(old, "ProductItemPrefab", product.gameObject);
					Set(old, "ProductSetItemPrefab", set.gameObject);
					Set(old, "AssetHeaderPrefab", header.gameObject);
					Wire(old, 0);
					// The wall and room options: a dropdown row per option category of the walls' or the room's mode (ids of the estimate metadata).
					foreach (var (frame, mode) in new[] { (typeof(Properties.WallEstimates), "20747d4e-5846-4c48-a0a2-b4fac40867ca"), (typeof(RoomEstimates), "7bdaa990-b65c-4b02-bfd1-79db245b2f44") })
					{
						var options = Child(p, frame.Name).gameObject.AddComponent(frame);
						Set(options, "ModeDataId", mode);
						Set(options, "DropdownPrefab", option.gameObject);
						Set(options, "TextInputPrefab", configInput.gameObject);
						Wire(options, 0);
						UIFrame(p, options);
					}
				});
				PopupScript<ProductsReport>("ProductsReport", s => Set(s, "ProductReportItemPrefab", product.gameObject));
				PopupScript<ProductsCategories>("ProductsCategories", s => Set(s, "CategoryPrefab", Prefab<ProductCategory>("ProductCategory").gameObject));

				// The estimate summary: a block per category with a row per option, its columns indexed by the summary's attributes.
				var item = Prefab<MaterialGroupItem>("MaterialGroupItem");
				Set(item, "TextFields", Enumerable.Range(0, 5).Select(i => (TMP_Text)Text(item, "TextField" + i)).ToArray());
				var group = Prefab<MaterialGroup>("MaterialGroup");
				Set(group, "ItemPrefab", item.gameObject);
				PopupScript<EstimateMaterials>("Materials", s => Set(s, "MaterialGroup", group.gameObject));

				// An option's settings: a row per setting group, a cell per setting item.
				var settings = Prefab<ConfigSettingsGroup>("ConfigSettingsGroup");
				var cell = Prefab<RectTransform>("GroupItemInputField");
				var text = Prefab<TextMeshProUGUI>("GroupItemText");
				var dropdown = Prefab<TMP_Dropdown>("GroupItemDropdown");
				foreach (var laidOut in new Component[] { settings, text, dropdown }) laidOut.gameObject.AddComponent<RectTransform>();
				var input = Child(cell, "InputField").gameObject.AddComponent<TMP_InputField>();
				input.textComponent = Text(input, "Text");
				Hidden(Text(cell, "UnitsText").transform);
				Set(settings, "GroupItemInputFieldPrefab", cell.gameObject);
				Set(settings, "GroupItemTextPrefab", text.gameObject);
				Set(settings, "GroupItemDropdownPrefab", dropdown.gameObject);
				PopupScript<EstimateSummarySetting>("EstimationsSummaryOptionSetting", s => { Set(s, "ConfigSettingsGroupPrefab", settings.gameObject); Set(s, "BasePopup", s.GetComponent<UIPopup>()); });

				// The bill of materials: a row per SKU.
				// The design board: a section per room with a card per smart icon, and the totals with a tile per room.
				var room = Prefab<DesignBoardRoom>("DesignBoardRoom");
				Set(room, "PrefabCard", Prefab<DesignBoardCard>("DesignBoardCard").gameObject);
				Set(room, "PrefabCardInfoTile", Prefab<DesignBoardCardInfoTile>("DesignBoardCardInfoTile").gameObject);
				var totals = Prefab<DesignBoardTotalCosts>("DesignBoardTotalCosts");
				var tile = Prefab<NewDesignBoardRoomInfoTile>("DesignBoardRoomInfoTile");
				PopupScript<DesignBoard>("DesignBoard", s => { Set(s, "PrefabRoom", room.gameObject); Set(s, "PrefabTotalCosts", totals.gameObject); Set(s, "PrefabRoomInfoTile", tile.gameObject); });

				var row = Prefab<BillOfMatsGroup>("BillOfMatsGroup");
				PopupScript<EstimateBillOfMaterials>("BillOfMaterials", s => { Set(s, "guiGroupPrefab", row.gameObject); Set(s, "BasePopup", s.GetComponent<UIPopup>()); });
			};
			area.ME += () => Create<ProductService>("ProductService");
		}

		static Transform s_Filled;

		static TextMeshProUGUI Text(Component owner, string name) => Child(owner, name).gameObject.AddComponent<TextMeshProUGUI>();
	}
}
