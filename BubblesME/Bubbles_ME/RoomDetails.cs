/*
 * Fills in and edits a room-details card for the room chosen in MEData, and scales the card to fit
 * the screen. Awake fills the room-type dropdown from the RoomsFactory.RoomType names. Start
 * records the prefab's own scale and shrinks the card to fit the current orientation, then re-fits
 * it on each ORIENTATION_CHANGE message. SetRoomDetailsCard and ClearRoomDetailsCard both write
 * the card through SetCardDetailsRaw. UpdateRoomName and UpdateRoomType write edits back to the
 * node. Coroutines slide the card and its arrow tab in and out.
 */
#define UNITY_ASSERTIONS
using Bubbles;
using Bubbles_ME_Data;
using RestIntegration;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME
{
    public class RoomDetails : MyMonoBehaviour
    {
        [SerializeField]
        private TMP_InputField RoomName;
        [SerializeField]
        private TMP_Dropdown RoomTypeDropdown;
        [SerializeField]
        private TextMeshProUGUI FloorAreaValue;

        [SerializeField]
        private TextMeshProUGUI RoomAreaValue;

        [SerializeField]
        private TextMeshProUGUI RoomVolumeValue;

        [SerializeField]
        private RectTransform CardDetailsContainer;

        [SerializeField]
        private RectTransform ShowCardContainer;

        /// <summary>
        /// Anchored x position that ShowRoomCard slides the card to when opening, with
        /// CardCloseXPosition used when closing.
        /// </summary>
        [SerializeField]
        private float CardOpenXPosition;

        [SerializeField]
        private float CardCloseXPosition;

        [SerializeField]
        private float SlideTime = 0.5f;

        private RoomController RoomController;

        private bool IsCardHidden;
        private bool IsDropDownMoving;

        /// <summary>
        /// Local scale the RectTransform had in Start; later fits never scale the card above this.
        /// </summary>
        private Vector3 inputScale;

        /// <summary>
        /// Null-safe path to the selected node, so callers only need one null check when no
        /// controller is set.
        /// </summary>
        private NodeModel RoomNode
        {
            get
            {
                if (RoomController == null)
                    return null;
                return RoomController.RoomNode;
            }
        }

        /// <summary>
        /// First divides out the parent's lossy scale, then multiplies by the largest factor that
        /// fits the card into 75% of each screen axis. The axes are swapped for portrait
        /// orientations. Example: a 1920x1080 screen in portrait gives rect (1080, 1920). A 800x600
        /// card then gets min(810/800, 1440/600) = 1.0125.
        /// </summary>
        private Vector3 CalculateNewScale(ScreenOrientation newOrientation)
        {
            RectTransform mRectTransform = GetComponent<RectTransform>();
            Vector3 newScale = mRectTransform.localScale;

            Vector3 parentScale = mRectTransform.lossyScale;

            //Inverse scaling by parent scale
            newScale.x /= parentScale.x;
            newScale.y /= parentScale.y;
            newScale.z /= parentScale.z;

            // Make whole layout fits in screen - to find scaling value first we have to find screen orientation
            int screenWidth = Mathf.Max(Screen.width, Screen.height);
            int screenHeight = Mathf.Min(Screen.width, Screen.height);

            Vector2 rect = new Vector2(screenWidth, screenHeight);

            if (newOrientation == ScreenOrientation.Portrait || newOrientation == ScreenOrientation.PortraitUpsideDown)
                rect = new Vector2(screenHeight, screenWidth);

            float fScale = Mathf.Min(rect.x * 0.75f / CardDetailsContainer.rect.width, rect.y * 0.75f / CardDetailsContainer.rect.height);
            newScale *= fScale;

            return newScale;
        }

        /// <summary>
        /// Picks the vector with the smaller length; on a tie the second one is returned.
        /// </summary>
        private Vector3 FindMinVector(Vector3 first, Vector3 second)
        {
            if (first.magnitude < second.magnitude)
            {
                return first;
            }
            return second;
        }

        private void Start()
        {

            RectTransform mRectTransform = GetComponent<RectTransform>();
            // Must be read before any rescale below, or the baseline would already be shrunk.
            inputScale = mRectTransform.localScale;

            AddMessageListener(OrientationChange, "ORIENTATION_CHANGE");

            Vector3 newScale = CalculateNewScale(BubblesAppManager.CurrentOrientation);
            // Taking the smaller of the fitted scale and the baseline lets the card shrink on
            // small screens but never grow past its authored size.
            GetComponent<RectTransform>().localScale = FindMinVector(newScale, inputScale);

            CardDetailsContainer.gameObject.SetActive(false);
        }

        public void LockOutControls(bool locked)
        {
            aja.SendMessage("CONTROL_LOCKOUT", locked);
        }

        /// <summary>
        /// The `this != null` check uses Unity's destroyed-object comparison, so a message arriving
        /// after destruction does nothing. Parameter 0 is read as an int and cast to
        /// ScreenOrientation.
        /// </summary>
        public void OrientationChange(string messageName, params object[] eventParams)
        {
            if (this != null)
            {
                ScreenOrientation currOrientation = (ScreenOrientation)aja.ParseParam<int>(eventParams, 0);
                Vector3 newScale = CalculateNewScale(currOrientation);
                GetComponent<RectTransform>().localScale = FindMinVector(newScale, inputScale);
            }
        }

        /// <summary>
        /// Runs before Start. Dropdown indices follow the order of the enum names, and both
        /// SetRoomDetailsCard and UpdateRoomType treat an index as the enum's integer value.
        /// </summary>
        private void Awake()
        {
            // Setup Room Type options in drop-down based on RoomsFactory.RoomType enum.
            RoomTypeDropdown.ClearOptions();
            List<string> dropdownOptions = new List<string>(
                System.Enum.GetNames(typeof(RoomsFactory.RoomType))
                );
            for (int i = 0; i < dropdownOptions.Count; ++i)
            {
                dropdownOptions[i] = dropdownOptions[i].Replace('_', ' ');
                // Every "or" substring becomes "/", so "A_or_B" turns into "A or B" and then "A /
                // B".
                dropdownOptions[i] = dropdownOptions[i].Replace("or", "/");
            }
            RoomTypeDropdown.AddOptions(dropdownOptions);

            BubblesAppManager.InitAllTextInputFields(GetComponentsInChildren<TMP_InputField>());
        }

        /// <summary>
        /// Takes the controller from MEData.CurrentRoomNodeController and stops without touching
        /// the card if the controller, node or its NodeSync is missing. Volume uses the shared
        /// default wall height rather than a per-room value. Example: 12 m² at 2.5 m gives 30 m³.
        /// </summary>
        public void SetRoomDetailsCard()
        {
            RoomController = MEData.CurrentRoomNodeController;

            if (RoomController == null
                || RoomNode == null
                || RoomNode.NodeSync == null)
            {
                return;
            }

            RoomName.interactable = true;
            RoomTypeDropdown.interactable = true;

            float roomArea = RoomNode.RoomData.GetRoomAreaInMeters();
            float wallHeight = MEData.DefaultWallHeightinMeter;
            float roomVolume = roomArea * wallHeight;

            float floorArea = MEData.GetFloorAreaInMeter();

            SetCardDetailsRaw(RoomNode.Title, (int)RoomNode.RoomType, roomArea, wallHeight, roomVolume, floorArea);
        }

        /// <summary>
        /// Clears the shared selection in MEData as well as the local one, so later edits return
        /// early through the RoomNode null check.
        /// </summary>
        public void ClearRoomDetailsCard()
        {
            MEData.CurrentRoomNodeController = null;
            RoomController = null;
            RoomName.interactable = false;
            RoomTypeDropdown.interactable = false;

            SetCardDetailsRaw("No Room Detected", 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// A zero area shows "- -" instead of a number, and type 0 selects the first dropdown
        /// option. Metres convert to feet at 3.28084, squared for areas and cubed for volume.
        /// Example: 10 m² shows as 107.64 ft², and 30 m³ as 1059.44 ft³.
        /// </summary>
        private void SetCardDetailsRaw(string title, int type, float roomArea, float wallHeight, float roomVolume, float floorArea)
        {
            RoomName.text = title;
            RoomTypeDropdown.value = type;

            if (floorArea == 0f)
            {
                FloorAreaValue.text = "- -";
            }
            else
            {
                FloorAreaValue.text = string.Format("{0:F2} ft<sup>2</sup> ",
                    floorArea * 3.28084f * 3.28084f) + string.Format("({0:F2} m<sup>2</sup>)", floorArea);
            }

            if (roomArea == 0f)
            {
                RoomAreaValue.text = "- -";
                RoomVolumeValue.text = "- -";
            }
            else
            {
                RoomAreaValue.text = (string.Format("{0:F2} ft<sup>2</sup> ", roomArea * 3.28084f * 3.28084f) +
                                   string.Format("({0:F2} m<sup>2</sup>)", roomArea));
                RoomVolumeValue.text = (string.Format("{0:F2} ft<sup>3</sup> ", roomVolume * 3.28084f * 3.28084f * 3.28084f) +
                                      string.Format("({0:F2} m<sup>3</sup>)", roomVolume));
            }
        }

        public void UpdateRoomName()
        {
            if (RoomNode == null)
            {
                return;
            }

            // The title is stored on the node even without NodeSync; the controller refresh and
            // the sync only run when NodeSync exists.
            RoomNode.Title = RoomName.text;
            if (RoomNode.NodeSync != null)
            {
                RoomController.UpdateTitle();
                RoomNode.NodeSync.UpdateNodeData();
            }
        }

        public void UpdateRoomType()
        {
            if (RoomNode == null)
            {
                return;
            }

            // The dropdown index is cast straight to the enum, relying on the ordering set up in
            // Awake.
            RoomNode.RoomType = (RoomsFactory.RoomType)RoomTypeDropdown.value;
            NodeSync.UpdateNodeData(RoomNode);
        }

        /// <summary>
        /// Only sets IsCardHidden; no animation starts here.
        /// </summary>
        public void HideCard()
        {
            IsCardHidden = true;
        }

        public void ShowCard()
        {
            IsCardHidden = false;
        }

        public void DisableCard()
        {
        }

        public void EnableCard()
        {
        }

        /// <summary>
        /// When showing, the card slides first and then the arrow; when hiding, the arrow moves
        /// first and then the card.
        /// </summary>
        private IEnumerator AnimateCard(bool cardStatus, bool arrowStatus)
        {
            if (arrowStatus == true)
            {
                yield return StartCoroutine(ShowRoomCard(cardStatus));
                yield return StartCoroutine(ShowArrow(arrowStatus));
            }
            else
            {
                yield return StartCoroutine(ShowArrow(arrowStatus));
                yield return StartCoroutine(ShowRoomCard(cardStatus));
            }
        }

        /// <summary>
        /// The object is switched on before an opening slide and off only after a closing slide, so
        /// it stays visible during motion. Progress is timer / SlideTime. With SlideTime 0.5 at
        /// about 60 fps the slide takes roughly 30 frames. A step at or past 1 snaps to the end
        /// position and stops.
        /// </summary>
        private IEnumerator ShowRoomCard(bool cardStatus)
        {
            Vector3 startPosition = CardDetailsContainer.anchoredPosition;
            Vector3 endPosition;
            if (cardStatus == true)
            {
                CardDetailsContainer.gameObject.SetActive(true);
                endPosition = new Vector3(CardOpenXPosition, startPosition.y, startPosition.z);
            }
            else
            {
                endPosition = new Vector3(CardCloseXPosition, startPosition.y, startPosition.z);
            }
            if (CardDetailsContainer.anchoredPosition == (Vector2)endPosition)
            {
                yield return null;
            }



            float timer = 0;

            while (true)
            {
                timer += Time.deltaTime;
                var lerpAmount = timer / SlideTime;

                if (lerpAmount >= 1)
                {
                    CardDetailsContainer.anchoredPosition = endPosition;
                    break;
                }

                CardDetailsContainer.anchoredPosition = Vector3.Lerp(startPosition, endPosition, lerpAmount);
                yield return new WaitForEndOfFrame();
            }

            if (cardStatus == false)
            {
                CardDetailsContainer.gameObject.SetActive(false);
            }
        }

        private IEnumerator ShowArrow(bool arrowStatus)
        {
            Vector3 startPosition = ShowCardContainer.anchoredPosition;
            Vector3 endPosition;
            if (arrowStatus == true)
            {
                ShowCardContainer.gameObject.SetActive(true);
                // The shown and hidden positions are minus and plus half the tab's width. For
                // example, a width of 100 gives x = -50 when shown and x = 50 when hidden.
                endPosition = new Vector3(-1 * ShowCardContainer.sizeDelta.x / 2, startPosition.y, startPosition.z);
            }
            else
            {
                endPosition = new Vector3(ShowCardContainer.sizeDelta.x / 2, startPosition.y, startPosition.z);
            }
            if (CardDetailsContainer.anchoredPosition == (Vector2)endPosition)
            {
                yield return null;
            }

            float timer = 0;
            // The arrow uses a fixed 0.1 s slide rather than the serialized SlideTime.
            float slideTime = 0.1f;

            while (true)
            {
                timer += Time.deltaTime;
                var lerpAmount = timer / slideTime;

                if (lerpAmount >= 1)
                {
                    ShowCardContainer.anchoredPosition = endPosition;
                    break;
                }

                ShowCardContainer.anchoredPosition = Vector3.Lerp(startPosition, endPosition, lerpAmount);
                yield return new WaitForEndOfFrame();
            }

            if (arrowStatus == false)
            {
                ShowCardContainer.gameObject.SetActive(false);
            }
        }
    }
}
