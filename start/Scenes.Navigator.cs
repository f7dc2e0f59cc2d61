// The navigator's part of the scenes: the card grid under the breadcrumb, and the popups that create, edit, delete,
// copy, move and share the workspace's nodes.
using System.Collections.Generic;
using System.Linq;
using Common.Manager;
using FendaTo.Framework;
using Folders;
using RestIntegration;
using UnityEngine;

namespace Start
{
	public static partial class Scenes
	{
		static partial void Navigator(Area area)
		{
			area.Popups.AddRange(new[]
			{
				("NewFolder", typeof(PopupNewFolder)),
				("CreateProject_Project", typeof(PopupCreateProject_Project)),
				("NewFloor", typeof(PopupNewFloor)),
				("FolderSettings", typeof(Bubbles_UI.PopupEditFolder)),
				("EditProject", typeof(PopupEditProject)),
				("EditFloor", typeof(PopupEditFloor)),
				("DeleteNode", typeof(DeleteNode)),
				("FolderSettings_CannotDelete", typeof(CannotDeleteFolder)),
				("DuplicateNode", typeof(DuplicateNode)),
				("FloorCopyConfirm", typeof(PopupFloorCopyConfirm)),
				("MoveNode", typeof(MoveNode.MoveNode)),
				("InviteFromWorkspace", typeof(InviteFromWorkspace)),
				("ProWorkspace", typeof(Workspaces.ProInstructions)),
				("CreateProWorkspace", typeof(Workspaces.CreateProWorkspace)),
				("WorkspacesMenu", typeof(WorkspacesMenu)),
				("TransferOwnership", typeof(TransferOwnershipPopup)),
				("RemoveAccess", typeof(RemoveAccessPopup)),
				("ManageAccess", typeof(ManageAccessPopup)),
				("EditImage", typeof(PopupEditImage)),
				("CropUI", typeof(CropUI)),
				("ImageURL", typeof(PopupImageUrl)),
				("NodeSelect", typeof(NodeSelect)),
				// The notice that a node or workspace is gone, or that a move failed.
				("CommonMessage", typeof(CommonMessage)),
			});

			area.Main += () =>
			{
				// Opens the project a scanned QR code or a deep link names.
				Create<QRManager>("QRManager");
				// The main camera, whose camera screen takes a node's picture for the uploader that opens it.
				Create<Camera>("Main Camera", c =>
				{
					c.tag = "MainCamera";
					var open = c.gameObject.AddComponent<OpenCamera_Original>();
					Wire(open, 0);
					// Its screens show while a camera is open.
					foreach (var screen in new[] { "_mobileCameraCanvas", "_tabletCameraCanvas", "_mobilePhotoPreviewWindow", "_tabletPhotoPreviewWindow" })
						Hidden(open.transform.Find(screen));
					Object.DestroyImmediate(open.transform.Find("UploadImage").gameObject);
					Set(open, "UploadImage", null);
				});
				// The Pro workspace's buy button is coloured through its image.
				foreach (var buy in PopupScripts<Workspaces.CreateProWorkspace>("CreateProWorkspace"))
				{
					var button = Child(buy, "BuyButton").gameObject.AddComponent<UnityEngine.UI.Button>();
					button.image = button.gameObject.AddComponent<UnityEngine.UI.Image>();
					Set(buy, "Button", button);
				}
				// The workspaces menu holds the list of workspaces to switch to, one row per workspace.
				var row = Prefab<Bubbles.Popups.Settings.PopupWorkspaceSettingsItem>("WorkspaceItem");
				foreach (var menu in PopupScripts<WorkspacesMenu>("WorkspacesMenu"))
				{
					var list = Child(menu, "WorkspaceSettings").gameObject.AddComponent<Bubbles.Popups.Settings.PopupWorkspaceSettings>();
					Set(list, "WorkspaceItemPrefab", row.gameObject);
					Wire(list, 0);
				}
				// The roles the workspace invite and a member's access offer, a row each, picked by a touch.
				var role = Prefab<RoleSelection>("RoleSelection");
				role.gameObject.AddComponent<UnityEngine.UI.Button>();
				PopupScript<InviteFromWorkspace>("InviteFromWorkspace", invite => Set(invite, "roleDropDownPrefab", role.gameObject));
				PopupScript<ManageAccessPopup>("ManageAccess", access => Set(access, "roleDropDownPrefab", role.gameObject));
				// The cropper: the picked image over its zoom bar, and an uploader of its own that takes the crop.
				PopupScript<CropUI>("CropUI", crop =>
				{
					var frame = Child(crop, "Frame (Background)");
					var layer = Child(Child(frame, "[] Image Container"), "ScalingLayer");
					Child(layer, "Image").gameObject.AddComponent<UnityEngine.UI.Image>().gameObject.AddComponent<AspectRatioHelper>();
					Child(Child(layer, "Selection"), "InvertedMask").gameObject.AddComponent<UnityEngine.UI.AspectRatioFitter>();
					Child(Child(Child(frame, "[] Footer"), "Zoom"), "ScrollBar").gameObject.AddComponent<UnityEngine.UI.Scrollbar>();
					var upload = crop.gameObject.AddComponent<Bubbles_UI.UploadImage>();
					Set(upload, "UseUpdateNodeImage", true);
					Wire(upload, 0);
				});
				// The project image pages' two overlays, which a picked image hides.
				PopupScript<PopupEditProject>("EditProject", p => Set(p, "DropdownBackgroundButtonOverlays", new[] { Child(p, "Overlay0").gameObject, Child(p, "Overlay1").gameObject }));
				PopupScript<PopupCreateProject_Project>("CreateProject_Project", p => Set(p, "DropdownBackgroundButtonOverlays", new[] { Child(p, "Overlay0").gameObject, Child(p, "Overlay1").gameObject }));
				// The node picker: a dropdown and the id it picked for each level, workspace to smart icon.
				PopupScript<NodeSelect>("NodeSelect", select =>
				{
					Set(select, "Dropdowns", Many<TMPro.TMP_Dropdown>(select, "Dropdown", 5));
					Set(select, "SelectedNodeIds", Many<TMPro.TextMeshProUGUI>(select, "SelectedNodeId", 5));
				});
				// The create buttons the new folder and floor popups turn off while the name is empty.
				foreach (var folder in PopupScripts<PopupNewFolder>("NewFolder")) Set(FieldOf(folder, "CreateButton").GetValue(folder), "CanBeTurnedOff", true);
				foreach (var floor in PopupScripts<PopupNewFloor>("NewFloor"))
					foreach (var button in new[] { "CreateFloorButton", "CreateEmptyFloorButton", "UploadImageButton", "ARButton", "RoomPlanButton" }) Set(FieldOf(floor, button).GetValue(floor), "CanBeTurnedOff", true);
				foreach (var (popup, _) in area.Popups) PopupButtonCores(popup);
				// The move popup's rows: the selected path, the breadcrumb and the tree, whose row shows one icon per node type.
				var tree = Prefab<MoveNode.TreeNode>("TreeNode");
				Set(tree, "Images", System.Enum.GetValues(typeof(NodeType)).Cast<NodeType>().Skip(1).Select(t => Child(tree, t.ToString()).gameObject).ToArray());
				foreach (var move in PopupScripts<MoveNode.MoveNode>("MoveNode"))
				{
					Set(move, "NodePathPrefab", Prefab<MoveNode.SelectedPathNode>("SelectedPathNode").gameObject);
					Set(move, "BreadcrumbNodePrefab", Prefab<MoveNode.BreadcrumbNode>("BreadcrumbNode").gameObject);
					Set(move, "TreeNodePrefab", tree.gameObject);
				}
			};

			area.UI += canvas =>
			{
				// The breadcrumb's dropdown: its delete button shows to who may delete the node, its sharing button only in a Pro workspace.
				var crumb = (NavUIButton)typeof(NavUI).GetField("ButtonPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(canvas.GetComponentInChildren<NavUI>());
				// A touch on a crumb goes back to its node.
				Set(crumb, "NavButton", true);
				Restricted(crumb, "DeleteButton", false, BubblesPermissions.Action.ActionType.FolderDelete, BubblesPermissions.Action.ActionType.ProjectDelete);
				Restricted(crumb, "SharingButton", true, BubblesPermissions.Action.ActionType.FolderOpenSharing, BubblesPermissions.Action.ActionType.ProjectOpenSharing);
				// The card grid: one prefab per node type, built into the grid's content by the factory.
				var view = Create<CardView>("CardView", v => { v.transform.SetParent(canvas, false); v.gameObject.AddComponent<UnityEngine.UI.Image>(); });
				Create<EmptyCardViewController>("EmptyCardView", e => e.transform.SetParent(canvas, false));
				Create<SearchFiltering>("SearchFiltering", s =>
				{
					s.transform.SetParent(canvas, false);
					// The type filter, in a container of its own that a project's view hides; its options in the order its handler reads them.
					var types = Child(Child(s, "TypeFilter"), "TypeDropdownWorkspace").gameObject.AddComponent<TMPro.TMP_Dropdown>();
					types.options.AddRange(new[] { "All", "Folders", "Projects", "Floors" }.Select(o => new TMPro.TMP_Dropdown.OptionData(o)));
					Set(s, "TypeDropdownWorkspace", types);
				});
				Create<CardFactory>("CardFactory", f =>
				{
					f.transform.SetParent(canvas, false);
					Set(f, "CardView", view);
					// The global create menu is the canvas's own.
					Set(f, "GlobalButtonFrame", canvas.GetComponentInChildren<Bubbles.GlobalButtonFrame>(true));
					Set(f, "ProjectCardPrefab", Prefab<ProjectCard>("ProjectCard").gameObject);
					Set(f, "FolderCardPrefab", Prefab<FolderCard>("FolderCard").gameObject);
					Set(f, "FloorCardPrefab", Prefab<FloorCard>("FloorCard").gameObject);
				});
			};
		}

		static void Restricted(NavUIButton crumb, string name, bool proOnly, params BubblesPermissions.Action.ActionType[] actions)
		{
			var button = Child(crumb.transform.Find("DropDown"), name).gameObject;
			button.AddComponent<UnityEngine.UI.Button>();
			button.AddComponent<UnityEngine.UI.Image>();
			var restricted = button.AddComponent<BubblesPermissions.PermissionRestrictedButton>();
			Set(restricted, "ProWorkspaceOnly", proOnly);
			Set(restricted, "StateRestrictions", new List<BubblesPermissions.PermissionRestrictedButton.PermissionRestrictedState> { new() { action = BubblesPermissions.PermissionRestrictedButton.PermissionRestrictedState.RestrictedStateType.IsVisible, permissionRequirements = actions.ToList() } });
		}
	}
}
