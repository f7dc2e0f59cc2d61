/*
 * Rebuilds the estimate settings list each time the object is enabled. It gathers the walls,
 * fetches the categories for ModeDataId and adds one dropdown per "Dropdown" category, giving each
 * dropdown the wall set before initialising it. After the rebuild, the first LateUpdate moves the
 * scrollbar back to value 1. Closing, either directly or through the ROOM_SETTINGS_ACTIVE message,
 * hides the EstimateConfig popup and the properties panel.
 */
using System.Collections.Generic;
using FendaTo.Framework;
using Estimates;
using UnityEngine;
using UnityEngine.UI;
using static Estimates.EstimateData;

namespace Properties
{
    public class WallEstimates : MyMonoBehaviour
    {
        [SerializeField]
        private Scrollbar Scrollbar;
        [SerializeField]
        private GameObject DropdownPrefab;
        [SerializeField]
        private GameObject TextInputPrefab;
        [SerializeField]
        private GameObject SummaryCategoryPrefab;
        [SerializeField]
        private Transform ModeCategoryContent;
        [SerializeField]
        private RectTransform ScrollViewRectTransform;
        [SerializeField]
        private string ModeDataId = "";

        private string ModePref = "FendaToEstimatesMode";

        private string NoRooms = "No rooms detected. Please create an enclosed space with walls.";

        private Dictionary<string, CategoryData> Catagories;
        private Dictionary<string, BaseNodeController> BaseNodeWalls;

        private RestIntegration.NodeModel Room;

        /// <summary>
        /// False from OnEnable until the next LateUpdate, so the scroll reset runs once each time
        /// the list is opened.
        /// </summary>
        private bool IsReady;

        private void Start()
        {
            aja.AddMessageListener(OnClose, "ROOM_SETTINGS_ACTIVE", "TOGGLE");
        }
        
        private void OnEnable()
        {
            IsReady = false;
            InitSelectedWalls();
        }

        private void LateUpdate()
        {
            // Setting the value again here, after the frame's updates, keeps the list at value 1
            // once the new entries have been added.
            if (!IsReady) {
                Scrollbar.value = 1;
            }

            IsReady = true;
        }

        private void InitSelectedWalls()
        {
            BaseNodeWalls = GetBaseNodeWalls();
            InitCategories();
        }

        private void InitCategories()
        {
            DeleteCategories();
            Catagories = GetModeCategoriesById(ModeDataId);
            foreach (KeyValuePair<string, CategoryData> item in Catagories)
            {
                // Categories of any other type add no entry; SetBaseNodeWalls must come before
                // Init on each dropdown.
                if (item.Value.type == "Dropdown") {
                    var config = Instantiate(DropdownPrefab, ModeCategoryContent).GetComponent<ConfigDropdown>();
                    config.SetBaseNodeWalls(BaseNodeWalls);
                    config.Init(item.Key, item.Value);
                }
                Scrollbar.value = 1;
            }
        }

        private void DeleteCategories()
        {
            // Destroy takes effect at the end of the frame, so the old entries still sit under
            // ModeCategoryContent while InitCategories instantiates the new ones.
            if (ModeCategoryContent.childCount > 0) {
                for (int i = ModeCategoryContent.childCount - 1; i >= 0; i--) {
                    Destroy(ModeCategoryContent.GetChild(i).gameObject);
                }
            }
        }

        public void OnClose(string filter, object[] p)
        {
            OnClose();
        }

        public void OnClose()
        {
            aja.SendMessage("HidePopup", "", "", new object[] { "EstimateConfig" });
            aja.SendMessage("OnHideProperties");
        }
    }
}
