// The start: what the shell, the account, the settings and the diagnostics add to the scenes.
using System.Linq;
using Bubbles.Popups.Navigation;
using Common.Manager;
using Bubbles;
using FendaTo.Framework;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;
using static Bubbles.Enums;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Shell(Area area)
		{
			area.Popups.AddRange(new (string, System.Type)[]
			{
				("AppUpdate", typeof(AppUpdate)),
				("Log", typeof(PopupLog)),
				("Settings", typeof(PopupSettings)),
				("SettingsList", typeof(PopupSettingsList)),
				("AccountSetup", typeof(CreateWorkspace)),
				("AccountSettings", typeof(AccountSettings)),
				("AccountSettings_EditProfile", typeof(PopupProfileInfo)),
				("AccountSettings_EditPassword", typeof(PopupNewPassword)),
				("AccountSettings_EditEmail", typeof(PopupEmail)),
				("AccountSettings_ReadTerms", typeof(PopupPrivacy)),
				("About", typeof(PopupAbout)),
				("DeleteMyAccount", typeof(DeleteMyAccountPopup)),
				(PopupName.DeactivateAccount, typeof(PopupDeactivateAccount)),
				("UserImage", typeof(PopupUserImage)),
				("GetHelp", typeof(PopupGetHelp)),
				("Terms", typeof(PopupTerms)),
				("Notifications", typeof(PopupNotifications)),
				("MessageCenter", typeof(PopupMessageCenter)),
				("SomethingWentWrong", typeof(PopupSomethingWentWrong)),
				// The help: before the editor (after account setup), the editor's pages, and the other product's editor help.
				("PreMeFTUX", typeof(FTUX)),
				("MeFTUX", typeof(MeFTUX)),
				("MeFTUXCS3D", typeof(FTUX)),
			});

			area.Main += () =>
			{
				PopupScript<CreateWorkspace>("AccountSetup", setup =>
				{
					// Four page buttons and the two overlays of the image page.
					Set(setup, "NavButtons", ((PopupButton[])ShellField(setup, "NavButtons")).Concat(Enumerable.Range(1, 3).Select(i => Wired<PopupButton>(Child(setup, "NavButtons" + i)))).ToArray());
					// Its Next buttons turn off while a name is empty, and Finish while no role is picked.
					foreach (var button in ((PopupButton[])ShellField(setup, "NavButtons")).Take(2).Append((PopupButton)ShellField(setup, "FinishButton"))) Set(button, "CanBeTurnedOff", true);
					Set(setup, "Page3BackgroundButtonOverlays", new[] { Child(setup, "Overlay0").gameObject, Child(setup, "Overlay1").gameObject });
					// The about-me roles are a page of the account setup, a row per role (one of them with a text field).
					Wired<AboutMe>(Child(setup, "AboutMe"), a =>
					{
						var row = Prefab<MultiToggleItem>("MultiToggleItem");
						row.gameObject.AddComponent<RectTransform>();
						var input = (TMPro.TMP_InputField)ShellField(row, "AdditoinalInputField");
						input.placeholder = Child(input, "Placeholder").gameObject.AddComponent<TMPro.TextMeshProUGUI>();
						Set(a, "MultiToggleItemPrefab", row.gameObject);
					});
				});
				// The image pages' buttons too.
				foreach (var popup in new[] { "AccountSetup", "UserImage" }) PopupButtonCores(popup);
				// The progress bar shows the service's loading message or the editor's progress.
				foreach (var view in PopupManager.GetPopup(PopupName.ProgressBar).TabletPrefab.GetComponent<PopupBase>().Views)
					if (view.GetComponent<PopupProgressBar>() == null) Wired<PopupProgressBar>(view);
				// The message center makes its rows, attachments and compose form from prefabs.
				PopupScript<PopupMessageCenter>("MessageCenter", center =>
				{
					center.MessageSelectPrefab = Prefab<MessageSelect>("MessageSelect").gameObject;
					center.MessageImagePrefab = Prefab<MessageImage>("MessageImage").gameObject;
					center.ComposeMessagePrefab = Prefab<ComposeMessageCenterPopup>("ComposeMessage").gameObject;
				});
				// A log entry's row holds its header, time, detail and stack lines.
				PopupScript<PopupLog>("Log", log =>
				{
					var row = Prefab<ButtonLog>("ButtonLog");
					foreach (var line in new[] { "Header", "Time", "Detail", "Stack" }) Child(row, line).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
					Set(log, "ButtonLogPrefab", row);
				});
				Create<DeviceInfoManager>("DeviceInfoManager");
				// The lost-connection popup waits hidden until a request finds no server.
				Hidden(((Component)ShellField(DesignWithBubblesService.Instance, "LostConnectionPopup")).transform);
			};

			area.UI += canvas =>
			{
				Create<StatusBarManager>("StatusBar", s => s.transform.SetParent(canvas, false));
				// The global create menu: its buttons sit in a container that opens over an overlay.
				Create<GlobalButtonFrame>("GlobalButtonFrame", f =>
				{
					f.transform.SetParent(canvas, false);
					var container = Hidden(Child(f, "PopupContainer"));
					Set(f, "PopupContainer", container);
					Set(f, "BackgroundOverlay", Hidden(Child(f, "BackgroundOverlay")));
					// The plus shows once the user's role may create in the current node.
					Set(f, "GlobalFrame", Hidden(Child(f, "GlobalFrame")).AddComponent<Image>());
					Set(f, "GlobalButtons", new[] { eGlobalButtonType.NEW_PROJECT, eGlobalButtonType.NEW_FOLDER, eGlobalButtonType.NEW_FLOOR, eGlobalButtonType.ACCOUNT_SETTINGS, eGlobalButtonType.MESSAGE_CENTER }
						.Select(type =>
						{
							var button = Child(container.GetComponent<RectTransform>(), "GlobalButton - " + type);
							button.gameObject.AddComponent<Button>();
							var global = button.gameObject.AddComponent<GlobalButton>();
							global.Type = type;
							return global;
						}).ToList());
				});
			};
		}

		/// <summary>A script added to an object of a prefab, its references filled as the prefab's data would.</summary>
		static T Wired<T>(Component owner, System.Action<T> setup = null) where T : Component
		{
			var c = owner.gameObject.AddComponent<T>();
			setup?.Invoke(c);
			Wire(c, 0);
			return c;
		}

		static object ShellField(object target, string field) => FieldOf(target, field).GetValue(target);
	}
}
