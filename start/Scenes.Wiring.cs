// Wiring, cameras, sensors and IoT: their popups, and the editor scene's toolbars, panels and managers.
using System;
using System.Linq;
using Bubbles_ME.Wiring;
using EvnoTra.SecuritySystems;
using EvnoTra.SecuritySystems.VLC;
using FendaTo.Framework;
using FendaTo.Wiring;
using TMPro;
using UnityEngine;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Wiring(Area area)
		{
			area.Popups.Add(("CreateRunType", typeof(PopupCreateRunType)));
			area.Popups.Add(("CreatePath", typeof(PopupCreatePath)));
			area.Popups.Add(("CreateRun", typeof(PopupCreateRun)));
			area.Popups.Add(("EditRun", typeof(PopupEditRun)));
			area.Popups.Add(("WiringReport", typeof(Reports)));
			area.Popups.Add(("FullScreenCameraPopup", typeof(FullScreenCameraFeedPopup)));
			area.Main += () =>
			{
				// What the popups' inspectors hold beyond plain references: the report's row prefab and frames, the feed's player.
				var row = Prefab<ReportItem>("ReportItem");
				Set(row, "Attributes", Enumerable.Range(0, 4).Select(i => Child(row, "Attribute" + i).gameObject.AddComponent<TextMeshProUGUI>()).ToArray());
				InPopup<Reports>("WiringReport", r =>
				{
					Set(r, "RunTypeItemPrefab", row.gameObject);
					Set(r, "RunItemPrefab", row.gameObject);
					Set(r, "Frames", new[] { Child(r, "RunTypesFrame").gameObject, Child(r, "RunsFrame").gameObject });
				});
				// Their UIPopup reference is the popup's own.
				InPopup<PopupCreatePath>("CreatePath", p => Set(p, "UIPopup", p.GetComponent<UIPopup>()));
				InPopup<PopupCreateRun>("CreateRun", p => Set(p, "UIPopup", p.GetComponent<UIPopup>()));
				InPopup<PopupEditRun>("EditRun", p => Set(p, "UIPopup", p.GetComponent<UIPopup>()));
				InPopup<FullScreenCameraFeedPopup>("FullScreenCameraPopup", p => Set(p, "_vlcStream", Stream<CanvasVLCStream>(p)));
			};
			area.ME += () =>
			{
				Create<SecuritySystemManager>("SecuritySystemManager");
				Create<WiringToolbar>("WiringToolbar", t => Set(t, "SubUITransform", Enumerable.Range(0, 5).Select(i => Child(t, "SubUI" + i).GetComponent<RectTransform>()).ToArray()));
				Create<PathToolbar>("PathToolbar");
			};
		}

		/// <summary>Sets up the script of a popup's prefab, in each of its layouts.</summary>
		static void InPopup<T>(string popup, Action<T> setup) where T : Component
		{
			foreach (var script in PopupManager.GetPopup(popup).PhonePrefab.GetComponentsInChildren<T>(true)) setup(script);
		}

		/// <summary>A video player object under the owner, with its loading icon.</summary>
		static T Stream<T>(Component owner) where T : BaseVLCStream
		{
			var stream = Child(owner, typeof(T).Name).gameObject.AddComponent<T>();
			Wire(stream, 1);
			return stream;
		}
	}
}
