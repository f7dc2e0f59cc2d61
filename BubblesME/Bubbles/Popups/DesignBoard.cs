/*
 * Builds a floor's design board popup by grouping the current floor's smart icons by room. It
 * spawns one DesignBoardRoom per non-empty group, then a totals block with one info row per room,
 * and keeps the floor total in step when rooms report changed subtotals. Init reads the floor and
 * the node tables from UserData, and CreateRoomsWithSmartIcons then fills Rooms and creates
 * Totals, which UpdateTotals and ResetTotalInfoColors depend on. Export fetches a PDF from the
 * REST service and either saves it through a file dialog on desktop or writes and shares it on
 * mobile. While the export runs, DesignBoard_Sharing broadcasts lock and then unlock the cards.
 */
using Bubbles.Helpers;
using DG.Tweening;
using DraraVel.L10N;
using RestIntegration;
using RestService;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SFB;
using BubbleSubTypes = RestIntegration.SmartIconType;

namespace Bubbles.Popups
{
    public class DesignBoard : MyMonoBehaviour
    {
        /// <summary>
        /// Filled by CreateSmartIcons in creation order, with the unassigned group first; the
        /// per-room total rows and their alternating shading follow this order.
        /// </summary>
        [Header("CORE")]
        public List<DesignBoardRoom> Rooms;

        #region MEMBERS
        [Header("REFERENCES")]
        [SerializeField]
        private TextMeshProUGUI FloorHeader;
        [SerializeField]
        private TextMeshProUGUI FloorTotalCost;

        [Space]
        [SerializeField]
        private Transform ContainerRooms;
        [SerializeField]
        private Transform ContainerRoomInfoTiles;
        [SerializeField]
        private GameObject FloorTotalCostContainer;

        [Header("Buttons - Toggles")]
        [SerializeField]
        private Button[] Buttons;
        [SerializeField]
        private Toggle[] Toggles;

        [Header("PREFABS")]
        [SerializeField]
        private GameObject PrefabRoom;
        [SerializeField]
        private GameObject PrefabTotalCosts;
        [SerializeField]
        private GameObject PrefabRoomInfoTile;

        [SerializeField]
        private RectTransform Header;

        [Header("LINE ITEMS")]
        [SerializeField]
        private GameObject ShoppingButtons;
        [SerializeField]
        private LineItems LineItems;

        [Header("Sharing")]
        [SerializeField]
        private CanvasScaler CanvasScaler;
        [SerializeField]
        private ScrollRect RoomsScrollRect;
        [SerializeField]
        private RectTransform RoomsRectTransform;

        [SerializeField]
        private Scrollbar Scrollbar;

        [SerializeField]
        private ButtonPressManager ButtonPressManager;

        /// <summary>
        /// Node tables keyed by type and then by UuId, taken from UserData.MENodes in Init; every
        /// lookup below checks for the type key before indexing.
        /// </summary>
        private Dictionary<NodeType, Dictionary<string, NodeModel>> LocalMENodes;
        /// <summary>
        /// Totals block instantiated by CreateRoomsWithSmartIcons; UpdateTotals writes to it, so it
        /// stays null until the rooms are built.
        /// </summary>
        private DesignBoardTotalCosts Totals;

        public NodeModel AssociatedFloor { get; private set; }

        /// <summary>
        /// Every room node from the node table, including rooms that got no DesignBoardRoom because
        /// they have no icons; handed to LineItems.Init.
        /// </summary>
        public List<NodeModel> AssociatedFloorRooms { get; private set; }

        public List<NodeModel> SmartIcons { get; set; }
        #endregion

        #region LIFECYCLE
        //----------------------------------------------
        /// <summary>
        /// What happens when this is the first time the monobehavior has been called
        /// </summary>
        public override void Awake()
        {
            base.Awake();
        }

        //----------------------------------------------
        /// <summary>
        /// Monobehaviour's called method. Usually used to set initial values, especially if dependent on another monobehavior.
        /// </summary>
        private void Start() 
        {
            // Init repeats this check, so a board that starts inactive builds nothing here.
            if (gameObject.activeInHierarchy)
            {
                Init();
            }

            // On standalone builds the rooms list is bound to the separate Scrollbar when one is
            // assigned.
            if(DeviceHelper.IsStandalone && Scrollbar != null)
            {
                RoomsScrollRect.verticalScrollbar = Scrollbar;
            }
        }

        //----------------------------------------------
        /// <summary>
        /// Monobehavior's called method. Used to update logic in main loop.
        /// </summary>
        private void Update()
        {
            // Escape closes the popup the same way the close button does.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnClose();
            }
        }
      
        #endregion

        #region CORE
        /// <summary>
        /// Steps are ordered so each reads what an earlier one set: AssociatedFloor and
        /// LocalMENodes first, room links refreshed, header and shopping buttons, then rooms, and
        /// finally LineItems, which needs AssociatedFloorRooms.
        /// </summary>
        private void Init()
        {
            if (!gameObject.activeInHierarchy) return;

            AssociatedFloor = UserData.CurrentFloorNode;
            LocalMENodes = UserData.MENodes;

            if (LocalMENodes != null && LocalMENodes.ContainsKey(NodeType.Room) && LocalMENodes[NodeType.Room] != null)
            {
                foreach (NodeModel room in LocalMENodes[NodeType.Room].Values)
                {
                    room.ConnectedAssets.Clear();
                }
            }

            // UserData.CurrentFloorNode must be set before Init, since its UuId and Title are read
            // here and again by SetFloorHeader.
            Debug.Log($"[Designboard] Init: Floor UUID [{AssociatedFloor.UuId}], Floor Title [{AssociatedFloor.Title}]");

            RoomAssigner.UpdateAllAssetsWithRooms();

            SetFloorHeader();

            if (ContainerRoomInfoTiles != null) ResetRoomInfoTiles();

            // Shopping buttons are shown only when LogManager reports shopping as allowed.
            bool allowShopping = LogManager.Instance.GetShopping();
            ShoppingButtons.SetActive(allowShopping);

            CreateRoomsWithSmartIcons();

            // Runs after room creation because AssociatedFloorRooms is assigned there.
            LineItems.Init(AssociatedFloorRooms);
        }

        /// <summary>
        /// Builds one section for icons with no room and one per room, skipping any group that ends
        /// up empty, then the totals block. Example: unassigned icons costing 40 plus a Kitchen
        /// with 100 and 250 give two sections and a floor total of 390.
        /// </summary>
        private void CreateRoomsWithSmartIcons()
        {
            if (!gameObject.activeInHierarchy || ContainerRooms == null) return;

            int totalCost = 0;

            List<NodeModel> smartIcons = new List<NodeModel>();

            // Unassigned group: icons under assets with no linked room, then icons placed directly
            // on the floor with no room link; both helpers skip icons already in the list.
            GetAssetSmartIcons(ref smartIcons, null);
            AddSmartIcons(ref smartIcons, null);

            AssociatedFloorRooms = new List<NodeModel>();

            if (smartIcons != null && smartIcons.Count > 0)
            {
                totalCost = CreateSmartIcons("No Room", smartIcons);
            }

            if (LocalMENodes.ContainsKey(NodeType.Room))
            {
                foreach (NodeModel room in LocalMENodes[NodeType.Room].Values.ToList())
                {
                    AssociatedFloorRooms.Add(room);
                    // A fresh list per room, so icons from one room never carry into the next
                    // group.
                    smartIcons = new List<NodeModel>();

                    // Per room: icons under assets linked to this room, then icons linked to the
                    // room directly.
                    GetAssetSmartIcons(ref smartIcons, room);
                    AddSmartIcons(ref smartIcons, room);

                    if (smartIcons != null && smartIcons.Count > 0)
                    {
                        totalCost += CreateSmartIcons(room.Title, smartIcons);
                    }
                }
            }
            
            // The totals prefab is added to ContainerRooms after every room section, so it sits
            // last in that container.
            DesignBoardTotalCosts totals = Instantiate(PrefabTotalCosts, ContainerRooms).GetComponent<DesignBoardTotalCosts>();
            Totals = totals;
            totals.SetTotalPrice(totalCost);
            // From here on ContainerRoomInfoTiles points into the totals block, which is where the
            // per-room rows below go.
            ContainerRoomInfoTiles = totals.GetContainer();

            int roomInfoTotal = 0;
            foreach (DesignBoardRoom room in Rooms)
            {
                NewDesignBoardRoomInfoTile info = Instantiate(PrefabRoomInfoTile, ContainerRoomInfoTiles).GetComponent<NewDesignBoardRoomInfoTile>();
                info.Init(room.GetRoomName(), room.TotalCost);
                // Alternate shading: rows 0, 2, 4 get the background, while rows 1, 3, 5 do not.
                info.SetBackground(roomInfoTotal % 2 == 0);
                roomInfoTotal += 1;
                // Each room keeps its row so later subtotal changes and hide events can update it.
                room.SetTotalRoomInfo(info);
            }

            Debug.Log($"[Designboard] Create Room: Totals Room Count [{Rooms.Count}], Total [{totalCost}]");

            aja.SendMessageImmediate("POSTLOGS", "", "", "Logs");
            // Resets the content offset so the board opens at the start of the list.
            ContainerRooms.localPosition = Vector3.zero;
        }
       
        /// <summary>
        /// A null room selects assets with no LinkedRoomUUID; otherwise it selects assets whose
        /// LinkedRoomUUID equals the room's UuId. Icons under the matching assets are appended to
        /// smartIcons.
        /// </summary>
        private void GetAssetSmartIcons(ref List<NodeModel> smartIcons, NodeModel room)
        {
            if (!LocalMENodes.ContainsKey(NodeType.Asset)) return;
            List<NodeModel> assetNodes = LocalMENodes[NodeType.Asset].Values.ToList();

            if (assetNodes == null) return;
            foreach (NodeModel assetNode in assetNodes)
            {
                if (room == null)
                {
                    if (string.IsNullOrEmpty(assetNode.LinkedRoomUUID))
                    {
                        GetSmartIcons(ref smartIcons, assetNode, true);
                    }
                }
                else
                {
                    if (assetNode.LinkedRoomUUID == room.UuId) GetSmartIcons(ref smartIcons, assetNode, false);
                }
            }
        }

        /// <summary>
        /// Appends icons whose bubble type is not None and whose parent is the given asset. In
        /// no-room mode the asset must also have a Floor parent; otherwise the icon's parent UuId
        /// is compared with the node's UuId, or with an empty string when node is null.
        /// </summary>
        private void GetSmartIcons(ref List<NodeModel> roomSmartIcons, NodeModel node, bool noRoom)
        {
            string value = node == null ? "" : node.UuId;
            if (!LocalMENodes.ContainsKey(NodeType.SmartIcon)) return;

            List<NodeModel> smartiConNodes = LocalMENodes[NodeType.SmartIcon].Values.ToList();
            if (smartiConNodes == null) return;
            foreach (NodeModel smartIcon in smartiConNodes)
            {
                if (smartIcon.MyBubbleType != BubbleSubTypes.None)
                {
                    if (noRoom)
                    {
                        if (node.ParentType == NodeType.Floor)
                        {
                            if (smartIcon.ParentUuId == node.UuId)
                            {
                                if (!roomSmartIcons.Contains(smartIcon)) roomSmartIcons.Add(smartIcon);
                            }
                        }
                    }
                    else
                    {
                        if (smartIcon.ParentUuId == value)
                        {
                            if (!roomSmartIcons.Contains(smartIcon)) roomSmartIcons.Add(smartIcon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds icons tied to a room directly rather than through an asset. With node null these
        /// are icons with no room link whose parent is the floor; otherwise they are icons whose
        /// LinkedRoomUUID equals the room's UuId. Icons already added by GetSmartIcons are skipped
        /// by the Contains check.
        /// </summary>
        private void AddSmartIcons(ref List<NodeModel> roomSmartIcons, NodeModel node)
        {
            string value = node == null ? "" : node.UuId;
            if (!LocalMENodes.ContainsKey(NodeType.SmartIcon)) return;

            List<NodeModel> smartiConNodes = LocalMENodes[NodeType.SmartIcon].Values.ToList();
            if (smartiConNodes == null) return;
            foreach (NodeModel smartIcon in smartiConNodes)
            {
                if (smartIcon.MyBubbleType != BubbleSubTypes.None)
                {
                    if (node == null)
                    {
                        if (string.IsNullOrEmpty(smartIcon.LinkedRoomUUID))
                        {
                            if (smartIcon.ParentType == NodeType.Floor)
                            {
                                if (!roomSmartIcons.Contains(smartIcon)) roomSmartIcons.Add(smartIcon);
                            }
                        }
                    }
                    else
                    {
                        if (smartIcon.LinkedRoomUUID == value)
                        {
                            if (!roomSmartIcons.Contains(smartIcon)) roomSmartIcons.Add(smartIcon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns one section, lets it build its cards, and returns the cost it reports, which the
        /// caller adds into the floor total.
        /// </summary>
        private int CreateSmartIcons(string roomName, List<NodeModel> smartIcons)
        {
            DesignBoardRoom newRoom = Instantiate(PrefabRoom, ContainerRooms).GetComponent<DesignBoardRoom>();
            int cost = newRoom.Init(this, roomName, smartIcons);
            Rooms.Add(newRoom);

            return cost;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so childCount does not change during the
        /// loop and every child is reached by index.
        /// </summary>
        private void ResetRoomInfoTiles()
        {
            if (ContainerRoomInfoTiles.childCount > 0)
            {
                for (int i = 0; i < ContainerRoomInfoTiles.childCount; i++)
                {
                    Destroy(ContainerRoomInfoTiles.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Recomputes the floor total from each room's live card list instead of adjusting the old
        /// value; rooms whose cards were all deleted add 0. Totals must already exist.
        /// </summary>
        public void UpdateTotals()
        {
            float cost = 0;

            foreach (DesignBoardRoom room in Rooms)
            {
                cost += room.CalculateSubtotal();
            }

            Totals.SetTotalPrice(cost);
        }

        /// <summary>
        /// Reshades the per-room rows over visible rooms only, so hiding an emptied room keeps the
        /// stripes alternating; the first visible room gets the background.
        /// </summary>
        public void ResetTotalInfoColors()
        {
            int total = 0;
            foreach (DesignBoardRoom room in Rooms)
            {
                if(room.gameObject.activeInHierarchy)
                {
                    room.SetTotalRoomInfoBackgroundColor(total % 2 == 0);
                    total += 1;
                }
            }
        }

        #endregion

        #region UPDATE MENU HEADER
        /// <summary>
        /// A null title shows an empty header.
        /// </summary>
        private void SetFloorHeader()
        {
            FloorHeader.text = AssociatedFloor.Title == null ? "" : AssociatedFloor.Title;
         }
        #endregion

        #region DISMISSAL
        public void OnShare()
        {
            GetDesignBoardExport();
        }

        /// <summary>
        /// async void, so exceptions after the await are not observed by callers; the progress
        /// popup is shown before the request and hidden on the save or share path or on failure.
        /// </summary>
        public async void GetDesignBoardExport()
        {
            string floorUUID = UserData.CurrentFloorNode.UuId;

            aja.SendMessage("ShowPopup", "ProgressBar");
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Exporting Design Board";

            // Broadcasting false makes each card's Sharing handler set its button non-interactable
            // until true is sent back.
            aja.SendMessage("DesignBoard_Sharing", "", false);
            SimpleWebResult result = await REST.GetExportDesignBoard(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, floorUUID);

            // Only a successful response with a non-empty body goes on to saving; an empty PDF is
            // handled like a failure.
            if (result.isSuccess && result.RawData != null && result.RawData.Length > 0)
            {
                RequestSaveAndShare(result.RawData);
            }
            else
            {
                // On failure the progress popup is hidden and card buttons are re-enabled.
                Debug.Log($"Export Design Board Sharing Failed [{result.Code}:{result.Message}]");
                aja.SendMessage("HidePopup", "ProgressBar");
                aja.SendMessage("DesignBoard_Sharing", "", true);
            }
        }

        public void OnClose()
        {
            aja.SendMessage("HidePopup");
        }
        #endregion

        #region SHARE
        /// <summary>
        /// Saves the bytes as fileName.extension into the DesignWithBubbles album. If read
        /// permission is not granted, it requests it and returns without saving, so nothing is
        /// saved in that call.
        /// </summary>
        public void RequestGallery(string fileName, string extension, byte[] bytes)
        {
            NativeGallery.Permission permission = NativeGallery.Permission.Denied;
            permission = NativeGallery.CheckPermission(NativeGallery.PermissionType.Read);

            if (permission != NativeGallery.Permission.Granted)
            {
                Debug.LogWarning("Permission to gallery not granted!");

                permission = NativeGallery.RequestPermission(NativeGallery.PermissionType.Read);
                Debug.LogWarning("Asking for Permission to Gallery!");
                return;
            }

            string nameOfImage = $"{fileName}." + extension;
            NativeGallery.SaveImageToGallery(bytes, "DesignWithBubbles", nameOfImage, new NativeGallery.MediaSaveCallback(SaveImageCallback));
        }

        /// <summary>
        /// Re-enables every button and toggle regardless of the success flag.
        /// </summary>
        private void SaveImageCallback(bool success, string path)
        {
            foreach (Button button in Buttons)
            {
                button.interactable = true;
            }
            foreach (Toggle toggle in Toggles)
            {
                toggle.interactable = true;
            }
        }

        /// <summary>
        /// Desktop and the Windows editor use a save dialog, and other platforms go through the
        /// share sheet; both paths hide the progress popup and send DesignBoard_Sharing true. The
        /// default name is the floor title followed by DesignBoard, for example Level1DesignBoard.
        /// </summary>
        public void RequestSaveAndShare(byte[] bytes)
        {
            string nameOfPDF = $"{UserData.CurrentFloorNode.Title}DesignBoard";
            if (DeviceHelper.IsStandalone || Application.platform == RuntimePlatform.WindowsEditor)
            {
                var paths = "";
                paths = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

                var extensions = new[] {
                    new ExtensionFilter("Document (PDF)", "pdf" ),
                    new ExtensionFilter("All Files", "*" ),
                };

                var path = StandaloneFileBrowser.SaveFilePanel("Save Design Board", paths, nameOfPDF, extensions);
                // A chosen path without .pdf gets it appended, so Docs/Level1DesignBoard becomes
                // Docs/Level1DesignBoard.pdf; an empty path from a cancelled dialog is left
                // unchanged.
                if (!string.IsNullOrEmpty(path) && !path.Contains(".pdf"))
                {
                    path = path + ".pdf";
                }

                
                // Nothing is written for a cancelled dialog, but the popup is still hidden and the
                // cards unlocked below.
                if (path.Length > 0)
                {
                    FileHelper.WriteFile(path, bytes);
                }
                
                aja.SendMessage("HidePopup", "ProgressBar");

                aja.SendMessage("DesignBoard_Sharing", "", true);
            }
            else
            {
                StartCoroutine(SharePDF_iOS_Android(nameOfPDF, bytes));
            }
        }

        /// <summary>
        /// Waits for the end of the frame, writes the PDF through FileHelper.Write, and opens the
        /// native share sheet with it. The progress popup is hidden right after Share is called,
        /// not when ShareResultCallback reports the outcome.
        /// </summary>
        private System.Collections.IEnumerator SharePDF_iOS_Android(string file, byte[] bytes)
        {
            yield return new WaitForEndOfFrame();

            string path = FileHelper.Write(file, ".pdf", bytes);
            Debug.Log("Share PDF - " + path);

            NativeShare newShare = new NativeShare();

            newShare.AddFile(path);
            newShare.SetCallback(ShareResultCallback);
            newShare.Share();

            aja.SendMessage("HidePopup", "ProgressBar");

            aja.SendMessage("DesignBoard_Sharing", "", true);
        }

        /// <summary>
        /// Only logs the outcome and the target; no UI state depends on it.
        /// </summary>
        private void ShareResultCallback(NativeShare.ShareResult result, string shareTarget)
        {
            Debug.Log($"Share Result [{result}]");
            Debug.Log("Share Target [" + shareTarget + "]");
        }
        #endregion
    }
}
