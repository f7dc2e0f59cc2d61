// The start: what the task tracker, the project chat and the realtime connection add to the scenes.
using System.Linq;
using FendaTo.Framework;
using Networking;
using UnityEngine;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Tasks(Area area)
		{
			area.Popups.Add(("NavigatorChat", typeof(NavigatorChat)));
			area.Main += () =>
			{
				// One chat channel object per Pro workspace, made from a prefab under the networking manager.
				var networking = Object.FindObjectOfType<NetworkingManager>();
				Set(networking, "ChatChannelPrefab", Prefab<ChatChannelSubscriber>("ChatChannel").gameObject);
				Set(networking, "ChatChannelParent", networking.transform);
				// The chat pane inside the navigator's chat popup, with its message prefab.
				var message = Prefab<ChatMessage>("ChatMessage").gameObject;
				foreach (var view in PopupManager.GetPopup("NavigatorChat").PhonePrefab.GetComponent<PopupBase>().Views.Where(v => v.GetComponent<ChatPopup>() == null))
				{
					var chat = view.gameObject.AddComponent<ChatPopup>();
					Set(chat, "MessagePrefab", message);
					Set(chat, "HistoryMaxLimit", 50);
					Wire(chat, 0);
				}
			};
		}
	}
}
