/*
 * Popup that creates a chosen number of runs of one run type on the path named by popup parameter
 * 1. Start reads that path, subscribes to run type creation and deletion so the type dropdown
 * stays current, and turns off PopupManager's PropertiesEnabled and AllowInputOverUI until CloseMe
 * turns them back on. The colour swatch follows the dropdown selection, and OnAddNewRun reads the
 * dropdown and the count field to create the runs.
 */
using FendaTo.Framework;
using DraraVel.Eventing;

using System.Collections.Generic;
using System.Linq;

using TMPro;
using DraraVel;

using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Wiring
{
    public class AddRuns : MyMonoBehaviour
    {
        [SerializeField] TMP_Dropdown RunTypeDropdown;
        [SerializeField] TMP_InputField NoOfRunsTextInput;
        [SerializeField] Image ColorImage;
        [SerializeField] Button AddToPathButton;

        private string PathName;

        UIPopup UIPopup;

        // Start is called before the first frame update
        void Start()
        {
            UIPopup = gameObject.GetComponent<UIPopup>();
            // ShowPopup messages in this code put the popup name at index 0 of their parameters;
            // the path name is taken from index 1.
            PathName = UIPopup.PopupBase.GetPopupParameter<string>(1);

            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeCreated");
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeDeleted");

            PopupManager.PropertiesEnabled = false;
            PopupManager.AllowInputOverUI = false;

            UpdateRunTypes();
        }

        /// <summary>
        /// The parameters match the Messenger listener signature, so the method can be registered
        /// as a listener and also called directly; their values are ignored.
        /// </summary>
        void UpdateRunTypes(string filter = "", object[] p = null)
        {
            List<RunType> runTypes = WiringData.GetAllRunTypes();
            List<RunTypeDropdownData> options = new List<RunTypeDropdownData>();
            if (runTypes != null)
            {
                foreach (RunType runType in runTypes)
                {
                    options.Add(new RunTypeDropdownData(runType));
                }
            }

            // Types are sorted by name and the default type is then put first, e.g. Water, Air
            // becomes Default, Air, Water; DropdownItemManager builds the same order to colour the
            // rows.
            var sortedRunTypes = options.OrderBy(item => item.RunType.name).ToList();

            sortedRunTypes.Insert(0, new RunTypeDropdownData(WiringData.DefaultRunType));

            string runTypeId = WiringData.DefaultRunType.id;
            // The default was just inserted at position 0, so this finds index 0, and the swatch
            // below is reset to the default colour to match.
            int defaultIndex = sortedRunTypes.FindIndex(roleLevel => roleLevel.RunType.id == runTypeId);

            RunTypeDropdown.ClearOptions();
            RunTypeDropdown.options.AddRange(sortedRunTypes);
            RunTypeDropdown.value = defaultIndex;
            RunTypeDropdown.RefreshShownValue();

            if (ColorImage != null)
            {
                var selectedOption = WiringData.DefaultRunType;
                Color imgColor = ColoredStringHelper.ParseHexToColor(selectedOption.color, 1);
                ColorImage.color = imgColor;
            }
        }

        public void OnRunTypeChange()
        {
            if (RunTypeDropdown == null)
            {
                return;
            }

            var typeData = RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData;
            var selectedOption = typeData?.RunType;
            if (selectedOption == null)
            {
                return;
            }

            if (ColorImage != null)
            {
                Color imgColor = ColoredStringHelper.ParseHexToColor(selectedOption.color, 1);
                ColorImage.color = imgColor;
            }
        }

        public void OnAddNewRun()
        {
            AddToPathButton.interactable = false;

            var typeData = RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData;
            var selectedRunType = typeData?.RunType;

            int quantity;
            // Empty or non-numeric text makes TryParse give 0, so no runs are created; "3" creates
            // three runs named "<type name> - Run" on PathName.
            int.TryParse(NoOfRunsTextInput.text, out quantity);
            for (int index = 1; index <= quantity; ++index)
            {
                Run.CreateRun(selectedRunType.name + " - Run", selectedRunType.id, PathName);
            }

            AddToPathButton.interactable = true;
        }

        public void OnAddNewRunType()
        {
            Messenger.SendMessage("ShowPopup", new object[] { "CreateRunType" });
        }

        public void CloseMe()
        {
            PopupManager.PropertiesEnabled = true;
            PopupManager.AllowInputOverUI = true;

            UIPopup.CloseMe();
        }
    }
}
