/*
 * Drives one row in a run list: it shows a run's name, path and run type, and lets the user
 * rename, retype, select, delete or edit the run, or attach it to or detach it from the selected
 * path. Init subscribes to messenger events and fills the widgets through UpdateRunItem, which
 * also rebuilds the run-type dropdown. Edits are written into the shared RunModel and pushed with
 * Run.UpdateRun, while RunUpdated and selection messages refresh the row. Most widget references
 * are null-checked, so one prefab can leave out sections it does not use.
 */
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using FendaTo.Framework.Input;
using DG.Tweening;
using DraraVel;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Bubbles_ME.Wiring
{
    public class RunItem : ODD_Behaviour
    {
        [SerializeField] private Toggle SelectToggle;
        [SerializeField] private Image SelectToggleImage;
        [SerializeField] private TMP_InputField RunName;
        [SerializeField] private TMP_Dropdown RunTypeDropdown;
        [SerializeField] private Image ColorImage;
        [SerializeField] private Button RemoveButton;
        [SerializeField] private Button DeleteButton;

        [SerializeField] private GameObject SelectSection;
        [SerializeField] private GameObject AddSection;
        [SerializeField] private GameObject RemoveSection;
        [SerializeField] private GameObject DeleteSection;
        [SerializeField] private GameObject EditSection;
        [SerializeField] private GameObject PathSection;

        [SerializeField] private TMP_Text PathName;

        /// <summary>
        /// The run this row shows; UpdateRunItem replaces it, and the edit handlers change it in
        /// place before sending it to Run.UpdateRun.
        /// </summary>
        private Run.RunModel RunModel;

        /// <summary>
        /// Call this once per row before use. The RunUpdated listener is filtered by run.id, so
        /// only updates for this run reach OnRunUpdated, while selection and run-type messages
        /// reach every row.
        /// </summary>
        public void Init(Run.RunModel run, int index, bool showAdd = false, bool showDelete = false, bool showEdit = false,
            bool showSelect = false, bool showRemove = false, bool showPath = false)
        {
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeCreated");
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeDeleted");

            Messenger.AddMessageListener(OnRunSelected, "RunItemSelected");
            Messenger.AddMessageListener(OnRunSelected, "RunSelected");
            Messenger.AddMessageListener(OnRunUpdated, "RunUpdated", run.id);

            UpdateRunItem(run);
            if (AddSection != null)
            {
                AddSection.SetActive(showAdd);
            }

            if (SelectSection != null)
            {
                SelectSection.SetActive(showSelect);
            }

            if (DeleteSection != null)
            {
                DeleteSection.SetActive(showDelete);
            }

            if (EditSection != null)
            {
                EditSection.SetActive(showEdit);
            }

            // The separate colour swatch is hidden in select mode, where SelectToggleImage carries
            // the run type's colour instead.
            if (ColorImage != null)
            {
                ColorImage.gameObject.SetActive(!showSelect);
            }

            if (RemoveSection != null)
            {
                RemoveSection.SetActive(showRemove);
            }

            if (PathSection != null)
            {
                PathSection.SetActive(showPath);
            }
        }

        private void OnRunUpdated(string eventFilter, object[] p)
        {
            Run.RunModel run = Messenger.ParseParam<Run.RunModel>(p, 0);
            UpdateRunItem(run);
        }

        private void UpdateRunItem(Run.RunModel run)
        {
            RunModel = run;

            if (PathName != null)
            {
                PathName.overflowMode = TextOverflowModes.Ellipsis;
                PathName.text = RunModel.PrettyPathName;
            }

            if (RunName != null)
            {
                RunName.text = run.name;
            }

            UpdateRunTypes(run.typeId);

            if (SelectToggleImage != null)
            {
                RunType runType = WiringData.GetRunTypeById(run.typeId);
                if (runType != null)
                {
                    SelectToggleImage.color = ColoredStringHelper.ParseHexToColor(runType.color);
                }

                // This sets isOn through the property, which raises the toggle's value-changed
                // event. The method only ever turns the toggle on; clearing the other rows is left
                // to OnRunSelected.
                if (Run.SelectedRun != null && Run.SelectedRun.id == run.id)
                {
                    SelectToggle.isOn = true;
                }
            }
        }

        /// <summary>
        /// Handler for run types being created or deleted: it rebuilds the dropdown around the
        /// run's current type.
        /// </summary>
        private void UpdateRunTypes(string eventFilter, object[] p)
        {
            UpdateRunTypes(RunModel.typeId);
        }

        /// <summary>
        /// Matches this row's toggle to a selection made elsewhere. SetIsOnWithoutNotify keeps the
        /// value-changed event from firing, so the change is not broadcast again. A null run makes
        /// run?.id null, which unchecks every row that has an id.
        /// </summary>
        private void OnRunSelected(string eventFilter, object[] p)
        {
            Run.RunModel run = Messenger.ParseParam<Run.RunModel>(p, 0);
            if (RunModel.id == run?.id)
            {
                if (!SelectToggle.isOn)
                {
                    SelectToggle.SetIsOnWithoutNotify(true);
                }
            }
            else
            {
                if (SelectToggle.isOn)
                {
                    SelectToggle.SetIsOnWithoutNotify(false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the dropdown and the colour swatch for runTypeID, where an empty id means the
        /// default type. The options are the cached types sorted by name, with DefaultRunType
        /// inserted first after sorting. With cached types Zeta and Alpha, the list becomes None,
        /// Alpha, Zeta, and a runTypeID of Zeta selects index 2.
        /// </summary>
        private void UpdateRunTypes(string runTypeID = "")
        {
            runTypeID = string.IsNullOrEmpty(runTypeID) ? WiringData.DefaultRunType.id : runTypeID;
            List<RunType> runTypes = WiringData.GetAllRunTypes();

            RunType selectedRunType = WiringData.GetRunTypeById(runTypeID);
            if (selectedRunType == null)
            {
                selectedRunType = WiringData.DefaultRunType;
            }

            if (RunTypeDropdown != null)
            {
                List<RunTypeDropdownData> dropDownRunTypes = new List<RunTypeDropdownData>();
                if (runTypes != null)
                {
                    foreach (RunType runType in runTypes)
                    {
                        dropDownRunTypes.Add(new RunTypeDropdownData(runType));
                    }
                }

                List<RunTypeDropdownData>
                    sortedRunTypes = dropDownRunTypes.OrderBy(item => item.RunType.name).ToList();

                sortedRunTypes.Insert(0, new RunTypeDropdownData(WiringData.DefaultRunType));

                int selectedRunTypeIndex =
                    sortedRunTypes.FindIndex(roleLevel => roleLevel.RunType.id == runTypeID);

                RunTypeDropdown.ClearOptions();
                RunTypeDropdown.options.AddRange(sortedRunTypes);
                // SetValueWithoutNotify raises no value-changed event, so rebuilding the options
                // is not taken as a user choice.
                RunTypeDropdown.SetValueWithoutNotify(selectedRunTypeIndex);
                RunTypeDropdown.RefreshShownValue();
            }

            if (ColorImage != null && selectedRunType != null)
            {
                ColorImage.color = ColoredStringHelper.ParseHexToColor(selectedRunType.color);
            }
        }

        /// <summary>
        /// Turning the toggle on broadcasts RunItemSelected, filtered by the run id, before the run
        /// is selected; turning it off clears the selection with an empty id.
        /// </summary>
        public void OnToggleSelect()
        {
            if (SelectToggle.isOn)
            {

                Messenger.SendMessageImmediate("RunItemSelected", RunModel.id, RunModel);
                Run.SelectRun(RunModel.id, false, true);
            }
            else
            {

                Run.SelectRun("", false, true);
            }
        }

        /// <summary>
        /// Paired with OnInputDeselected: input over UI is blocked while the field has focus and
        /// allowed again once it loses focus.
        /// </summary>
        public void OnInputSelect()
        {
            PopupManager.AllowInputOverUI = false;
        }

        public void OnInputDeselected()
        {
            PopupManager.AllowInputOverUI = true;
        }

        /// <summary>
        /// Reads the chosen option back as RunTypeDropdownData to get its RunType and recolours
        /// both swatches. It saves only if the type actually changed.
        /// </summary>
        public void OnRunTypeChange()
        {
            if (RunTypeDropdown == null)
            {
                return;
            }

            RunType runType = ((RunTypeDropdownData)RunTypeDropdown.options[RunTypeDropdown.value])?.RunType;

            if (runType == null)
            {
                return;
            }

            if (ColorImage != null)
            {
                ColorImage.color = ColoredStringHelper.ParseHexToColor(runType.color);
            }

            if (SelectToggleImage != null)
            {
                SelectToggleImage.color = ColoredStringHelper.ParseHexToColor(runType.color);
            }

            if (RunModel.typeId != runType.id)
            {
                // This test runs before typeId is reassigned, so it compares the list filter
                // against the run's state before the edit.
                if (Run.SelectedRun == RunModel && ListRuns.FilterRunType == RunModel.RunType)
                {
                    SelectToggle.isOn = false;
                }

                RunModel.typeId = runType.id;
                Run.UpdateRun(RunModel);
            }
        }

        /// <summary>
        /// Sends an update only when the text differs from the model, so leaving the field
        /// unchanged makes no call.
        /// </summary>
        public void OnRunNameChange()
        {
            if (RunModel.name != RunName.text)
            {
                RunModel.name = RunName.text;
                Run.UpdateRun(RunModel);
            }
        }

        public void OnDeleteRun()
        {
            Run.DeleteRun(RunModel);
        }

        public void OnEditRun()
        {
            Messenger.SendMessage("ShowPopup", "", "", "EditRun", RunModel);
        }

        public void OnAddRunToPath()
        {
            RunModel.pathName = BasePathSegmentNodeController.SelectedPath;
            Run.UpdateRun(RunModel);
        }

        /// <summary>
        /// Disables the button, then detaches the run by setting pathName to an empty string before
        /// saving.
        /// </summary>
        public void OnRemoveRunFromPath()
        {
            RemoveButton.interactable = false;
            RunModel.pathName = "";
            Run.UpdateRun(RunModel);
        }
    }
}
