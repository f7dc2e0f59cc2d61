/*
 * Runs a wiring toolbar with three linked dropdowns (run types, paths and runs) and a set of
 * panels that slide in and out with DOTween. After the run types load, the run-type list is
 * filled; once the system is ready, Messenger listeners are registered and the path and run lists
 * are built. Later create, update and delete events rebuild the matching dropdown. When the user
 * picks an entry, the choice goes to Run or BasePathSegmentNodeController, and the other dropdowns
 * are reset. The "ListWiringData" popup is opened, or switched to another frame if it is already
 * open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using FendaTo.Framework;
using DraraVel;
using TMPro;
using DG.Tweening;
using Layers;
using System.Linq;
using System.Threading.Tasks;

namespace Bubbles_ME.Wiring
{
    public class WiringToolbar : ODD_Behaviour
    {
        [SerializeField] private RectTransform Frame;
        [SerializeField] private RectTransform SubFrame;
        [SerializeField] private float TabletYPos;

        /// <summary>
        /// Panels by index, going by the Hide methods: 0 paths, 1 runs, 2 extend, 3 add-path, 4
        /// connect-path. ShowSubUI and HideSubUI(eSubUI) cast eSubUI values straight to indices, so
        /// the enum's values must follow this order.
        /// </summary>
        [SerializeField] private RectTransform[] SubUITransform;

        /// <summary>
        /// Vertical slide distance. Showing moves a panel down by this amount and hiding moves it
        /// up by the same amount, so one show followed by one hide puts the panel back where it
        /// started.
        /// </summary>
        [SerializeField] private float SubUIShowDeltaY;
        /// <summary>
        /// Duration of every slide tween.
        /// </summary>
        [SerializeField] private float StepTime;

        [SerializeField] private Image RunTypeColor;
        [SerializeField] private Image PathColor;
        [SerializeField] private TMP_Dropdown RunTypeDropdown;
        [SerializeField] private Image DropdownImage;

        /// <summary>
        /// Shared with HideCurrentSubUI. WiringShowSubUI leaves it pointing at the panel being
        /// hidden, and the tween's completion callback deactivates whatever panel it points to when
        /// the tween ends.
        /// </summary>
        private RectTransform CurrentSubUI;

        [SerializeField] private SlidingToggle ShowPathSegmentToggle;
        [SerializeField] private TMP_Dropdown PathDropdown;

        [SerializeField] private TMP_Dropdown RunsDropdown;
        [SerializeField] private Toggle ShowRunTypeToggle;
        [SerializeField] private Toggle ShowRunToggle;

        private bool SelectPathOnChange;
        private int SelectedRunTypeIndex;

        /// <summary>
        /// This is async void, so the caller does not wait for it. The run-type dropdown is filled
        /// only after WiringData has finished loading run types.
        /// </summary>
        protected override async void SharedInit()
        {
            base.SharedInit();

            await InitiateRunTypes();

            UpdateRunTypes();
        }

        protected override void SystemInitComplete()
        {
            base.SystemInitComplete();

            Messenger.AddMessageListener(WiringShowSubUI, "WiringShowSubUI");

            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeCreated");
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeDeleted");

            Messenger.AddMessageListener(UpdatePaths, "PathCreated");
            Messenger.AddMessageListener(UpdatePaths, "PathExtended");
            Messenger.AddMessageListener(UpdatePaths, "PathDeleted");
            Messenger.AddMessageListener(UpdatePaths, "PathUpdated");

            Messenger.AddMessageListener(OnPathSelected, "PathSelected");

            Messenger.AddMessageListener(UpdateRuns, "RunCreated");
            Messenger.AddMessageListener(UpdateRuns, "RunDeleted");
            Messenger.AddMessageListener(UpdateRuns, "RunUpdated");

            Messenger.AddMessageListener(OnRunSelected, "RunSelected");

            Messenger.AddMessageListener(OnShowPathSegments, "ShowPathSegments");
            Messenger.AddMessageListener(OnRunListClosed, "RunListClosed");

            // Listens for ShowNodes events for BasePathSegmentNodeController.DefaultControllerType
            // and mirrors their on/off value into the path-segment toggle.
            Messenger.AddMessageListener(OnShowPathSegmentNodes, "ShowNodes", BasePathSegmentNodeController.DefaultControllerType);

            // The toggle starts in step with whether the "PathSegment" layer is currently visible.
            if (ShowPathSegmentToggle != null)
            {
                ShowPathSegmentToggle.SetToggle(!Layer.IsLayerHidden("PathSegment"));
            }

            BasePathSegmentNodeController.SelectPath();
            UpdatePaths();

            UpdateRuns();
        }

        private void OnShowPathSegmentNodes(string eventFilter, params object[] p)
        {
            bool on = Messenger.ParseParam<bool>(p, 0);

            ShowPathSegmentToggle.SetToggle(on);
        }
        /// <summary>
        /// Re-enables the run-type toggle, which SelectList and OnRunList disable while the Runs
        /// list is shown.
        /// </summary>
        private void OnRunListClosed(string eventFilter, params object[] p)
        {
            if (ShowRunTypeToggle != null)
            {
                ShowRunTypeToggle.enabled = true;
            }
        }
        /// <summary>
        /// The selection-clearing calls sit inside a catch-all, so a failure there still lets
        /// OnWiringClose be sent and base.Destroy run.
        /// </summary>
        protected override void Destroy()
        {
            try
            {
                BasePathSegmentNodeController.SelectPath();
                Run.SelectRun("", false, false);
            }
            catch (Exception)
            {

            }

            Messenger.SendMessageImmediate("OnWiringClose");

            base.Destroy();
        }

        /// <summary>
        /// Shows or hides every BasePathSegmentNodeController node, based on the event's first
        /// parameter as a bool.
        /// </summary>
        private void OnShowPathSegments(string eventFilter, params object[] p)
        {
            Messenger.ParseEventType(eventFilter);

            bool on = Messenger.ParseParam<bool>(p, 0);
            BaseNodeController.ShowNodes<BasePathSegmentNodeController>(on);
        }

        /// <summary>
        /// The selected path id travels in the type part of the event filter. It is matched against
        /// each option's data and that option is selected. An empty id selects "None" at index 0;
        /// an id with no match leaves the selection as it is. The cast relies on UpdatePaths
        /// filling the list only with TMP_Helper.DropdownOption.
        /// </summary>
        private void OnPathSelected(string eventFilter, params object[] p)
        {
            if (PathDropdown != null)
            {
                string data = Messenger.ParseEventType(eventFilter);
                if (!string.IsNullOrEmpty(data))
                {
                    int index = 0;
                    foreach (TMP_Dropdown.OptionData op in PathDropdown.options)
                    {
                        if (((TMP_Helper.DropdownOption)op).data == data)
                        {
                            PathDropdown.value = index;
                            break;
                        }
                        index++;
                    }
                }
                else
                {
                    PathDropdown.value = 0;
                }
            }
        }
        /// <summary>
        /// Ignored while ToggleRun has the runs dropdown disabled. A null run selects "None".
        /// Otherwise options are matched by run id; the "None" entry has a null run, so the ?.
        /// gives null and it does not match a run with an id.
        /// </summary>
        private void OnRunSelected(string eventFilter, params object[] p)
        {
            if (RunsDropdown != null && RunsDropdown.enabled)
            {
                Run.RunModel param = Messenger.ParseParam<Run.RunModel>(p, 0);
                if (param != null)
                {
                    int index = 0;
                    foreach (TMP_Dropdown.OptionData op in RunsDropdown.options)
                    {
                        if (((Run.RunDropdownOption)op).run?.id == param.id)
                        {
                            RunsDropdown.value = index;
                            break;
                        }
                        index++;
                    }
                }
                else
                {
                    RunsDropdown.value = 0;
                }
            }
        }
        /// <summary>
        /// If the list popup is closed, it opens on listName only when openIfClosed is true, and
        /// the selected run type is passed along (null if the option is not RunTypeDropdownData).
        /// If the popup is open, it just switches frame. For "Runs", the run toggle is turned on
        /// and the run-type toggle is locked until RunListClosed arrives.
        /// </summary>
        private void SelectList(string listName, bool openIfClosed = true)
        {
            PopupView wireList = PopupManager.GetPopup("ListWiringData");
            if (wireList == null || wireList.InstantiatedGameObject == null)
            {
                if (openIfClosed)
                {
                    RunType type = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;
                    Messenger.SendMessage("ShowPopup", new object[] { "ListWiringData", listName, type });
                }
            }
            else
            {
                Messenger.SendMessage("ShowFrame", listName);

                if (listName == "Runs")
                {
                    if (ShowRunToggle != null)
                    {
                        ShowRunToggle.isOn = true;
                    }

                    if (ShowRunTypeToggle != null)
                    {
                        ShowRunTypeToggle.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Parameters are p[0] the panel to show, p[1] the panel to hide and p[2] the list name.
        /// All three dropdowns are reset first. The extend and add-path panels are also slid away.
        /// </summary>
        public void WiringShowSubUI(string filter, params object[] p)
        {
            ResetRunTypeSelection();
            ResetPathSelection();
            ResetRunSelection();

            int hideUIIndex = Messenger.ParseParam<int>(p, 1);
            int showUIIndex = Messenger.ParseParam<int>(p, 0);
            string showListName = Messenger.ParseParam<string>(p, 2);

            // The shown panel is moved to the sibling end so it draws above the others.
            CurrentSubUI = SubUITransform[showUIIndex];
            CurrentSubUI.SetAsLastSibling();

            // yPos stays 0 here, so the shown panel slides to the absolute y of -SubUIShowDeltaY
            // rather than moving relative to where it is. This only happens if the panel was
            // inactive.
            float yPos = 0;

            if (!CurrentSubUI.gameObject.activeInHierarchy)
            {
                CurrentSubUI.gameObject.SetActive(true);
                CurrentSubUI.DOLocalMoveY(yPos - SubUIShowDeltaY, StepTime, true);
            }

            // Reassigned to the panel being hidden, so HideCurrentSubUI deactivates that panel,
            // not the one just shown.
            CurrentSubUI = SubUITransform[hideUIIndex];
            if (CurrentSubUI.gameObject.activeInHierarchy)
            {
                yPos = CurrentSubUI.localPosition.y;

                CurrentSubUI.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = HideCurrentSubUI;
            }

            RectTransform extendTransform = SubUITransform[2];
            yPos = extendTransform.localPosition.y;
            if (extendTransform.gameObject.activeInHierarchy)
            {
                extendTransform.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = HideExtend;
            }

            RectTransform AddPathTransform = SubUITransform[3];
            yPos = AddPathTransform.localPosition.y;
            if (AddPathTransform.gameObject.activeInHierarchy)
            {
                AddPathTransform.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = HideAddPath;
            }
            
            RunType type = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;
            // openIfClosed is false, so this only switches the frame of a list that is already
            // open; it never opens the popup.
            SelectList(showListName, false);
        }

        public void HideCurrentSubUI()
        {
            CurrentSubUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the dropdowns, slides each active panel from 0 to 3 up by SubUIShowDeltaY and
        /// deactivates it when its tween ends, then closes the list popup. The connect-path panel
        /// at index 4 is not touched here.
        /// </summary>
        public void HideSubUI()
        {
            ResetRunTypeSelection();
            ResetPathSelection();
            ResetRunSelection();

            RectTransform subUI = SubUITransform[0];
            float yPos = subUI.localPosition.y;
            if (subUI.gameObject.activeInHierarchy)
            {
                subUI.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = HidePaths;
            }

            subUI = SubUITransform[1];
            yPos = SubUITransform[1].localPosition.y;
            if (subUI.gameObject.activeInHierarchy)
            {
                subUI.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = HideRuns;
            }

            subUI = SubUITransform[2];
            yPos = subUI.localPosition.y;
            if (subUI.gameObject.activeInHierarchy)
            {
                subUI.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = HideExtend;
            }

            subUI = SubUITransform[3];
            yPos = subUI.localPosition.y;
            if (subUI.gameObject.activeInHierarchy)
            {
                subUI.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = HideAddPath;
            }

            Messenger.SendMessage("HidePopup", "ListWiringData");
        }

        public void HidePaths()
        {
            SubUITransform[0].gameObject.SetActive(false);
        }

        /// <summary>
        /// The path dropdown is locked while the extend panel is open and unlocked when it closes;
        /// ShowConnectPath and ShowAddPath do the same for their panels.
        /// </summary>
        public void ShowExtend(bool show)
        {
            PathDropdown.interactable = !show;
            ShowSubUI(show, eSubUI.Extend, HideExtend);
        }
        public void ShowConnectPath(bool show)
        {
            PathDropdown.interactable = !show;
            ShowSubUI(show, eSubUI.ConnectPath, HideConnectPath);
        }
        public void ShowAddPath(bool show)
        {
            PathDropdown.interactable = !show;
            ShowSubUI(show, eSubUI.AddPath, HideAddPath);
        }

        /// <summary>
        /// Moves are relative to the current y. For example, with y=100 and a delta of 40, showing
        /// tweens to 60 and hiding tweens back to 100, then runs the callback. Showing twice
        /// without hiding in between moves the panel down twice.
        /// </summary>
        public void ShowSubUI(bool show, eSubUI ui, TweenCallback callback)
        {
            RectTransform subUI = SubUITransform[(int)ui];
            subUI.SetAsLastSibling();

            float yPos = subUI.localPosition.y;
            if (show)
            {
                subUI.gameObject.SetActive(true);
                subUI.DOLocalMoveY(yPos - SubUIShowDeltaY, StepTime, true);
            }
            else
            {
                subUI.DOLocalMoveY(yPos + SubUIShowDeltaY, StepTime, true).SetEase(Ease.InBack).onComplete = callback;
            }
        }

        /// <summary>
        /// Deactivates the panel at once, with no tween.
        /// </summary>
        public void HideSubUI(eSubUI ui)
        {
            SubUITransform[(int)ui].gameObject.SetActive(false);
        }

        public void HideAddPath()
        {
            SubUITransform[3].gameObject.SetActive(false);
        }

        public void HideExtend()
        {
            SubUITransform[2].gameObject.SetActive(false);
        }

        public void HideConnectPath()
        {
            SubUITransform[4].gameObject.SetActive(false);
        }

        public void OnSearchPath()
        {

        }

        public void OnDeletePath()
        {

        }

        /// <summary>
        /// Opens the list popup on its Paths frame, or switches an open popup to that frame.
        /// </summary>
        public void ShowPathList(bool show)
        {
            SelectList("Paths");
        }

        #region Run Type

        private async Task InitiateRunTypes()
        {
            await WiringData.UpdateRunTypes();
        }

        /// <summary>
        /// Option order is All, then Default, then every other run type sorted by label, because
        /// each Insert(0) pushes the earlier entry down. The previous index is kept, not the item
        /// itself, and is reset to 0 if it is now out of range. For example, index 4 with only 4
        /// entries left becomes 0 (All).
        /// </summary>
        private void UpdateRunTypes(string filter = "", params object[] p)
        {
            List<RunType> types = WiringData.GetAllRunTypes();

            List<RunTypeDropdownData> dataList = new List<RunTypeDropdownData>();
            RunTypeDropdownData data;
            // Read before ClearOptions, because ClearOptions resets the dropdown's value to 0.
            int current = RunTypeDropdown.value;

            RunTypeDropdown.ClearOptions();

            if (types.Count > 0)
            {
                foreach (RunType type in types)
                {
                    data = new RunTypeDropdownData(type);
                    dataList.Add(data);
                }

                dataList = dataList.OrderBy((item) => item.text).ToList();

                // When any run types exist, the dropdown and the swatch take the default run
                // type's colour.
                DropdownImage.color = ColoredStringHelper.ParseHexToColor(WiringData.DefaultRunType.color, 1f);
                RunTypeColor.color = DropdownImage.color;
            }

            dataList.Insert(0, new RunTypeDropdownData(WiringData.DefaultRunType));
            dataList.Insert(0, new RunTypeDropdownData(WiringData.AllRunTypes));

            RunTypeDropdown.options.AddRange(dataList);

            if (current >= dataList.Count)
            {
                current = 0;
            }
            // Set without notify so that rebuilding the list does not fire the dropdown's
            // value-changed handlers.
            RunTypeDropdown.SetValueWithoutNotify(current);
            RunTypeDropdown.RefreshShownValue();
        }

        #endregion Run Type

        #region Paths

        /// <summary>
        /// The type part of the event filter names the path to reselect after the rebuild. Options
        /// are the path names sorted by their display name, with "None" (empty data) at index 0. If
        /// nothing matches, the value stays at 0, where ClearOptions left it.
        /// </summary>
        private void UpdatePaths(string filter = "", params object[] p)
        {
            if (PathDropdown != null)
            {
                Messenger.ParseEventName(filter);
                string data = Messenger.ParseEventType(filter);

                List<string> paths = BasePathSegmentNodeController.GetAllPaths(false);
                List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();

                PathDropdown.ClearOptions();

                TMP_Helper.DropdownOption opData;
                foreach (string path in paths)
                {
                    opData = new TMP_Helper.DropdownOption(BasePathSegmentNodeController.GetPrettyPathName(path), path);
                    list.Add(opData);
                }

                list = list.OrderBy((item) => item.text).ToList();
                opData = new TMP_Helper.DropdownOption("None", "");
                list.Insert(0, opData);
                PathDropdown.AddOptions(list);

                for (int index = 0; index < PathDropdown.options.Count; index++)
                {
                    if (((TMP_Helper.DropdownOption)PathDropdown.options[index]).data == data)
                    {
                        PathDropdown.value = index;
                        break;
                    }
                }
            }
        }
        #endregion Paths

        #region Runs
        /// <summary>
        /// Lists runs for the selected run type. All and Default both show every run; any other
        /// type lists its runs by id. If the selected option is not RunTypeDropdownData, Default is
        /// used. The list is sorted by label with "None" at index 0. The old selection is not
        /// restored, so the dropdown shows "None" after ClearOptions.
        /// </summary>
        private void UpdateRuns(string filter = "", params object[] p)
        {
            if (RunsDropdown != null)
            {

                List<Run.RunModel> runs = null;

                RunType type = WiringData.DefaultRunType;

                if (RunTypeDropdown.options[RunTypeDropdown.value] is RunTypeDropdownData)
                {
                    type = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;

                }

                if (type == WiringData.DefaultRunType || type == WiringData.AllRunTypes)
                {
                    runs = Run.GetAllRuns();
                }
                else
                {
                    runs = Run.GetRunsByType(type.id, true);
                }

                RunsDropdown.ClearOptions();
                List<Run.RunDropdownOption> list = new List<Run.RunDropdownOption>();
                if (runs != null && runs.Count > 0)
                {
                    List<Run.RunDropdownOption> dataList = new List<Run.RunDropdownOption>();
                    Run.RunDropdownOption data;

                    foreach (Run.RunModel run in runs)
                    {
                        data = new Run.RunDropdownOption(run);
                        dataList.Add(data);
                    }

                    list = dataList.OrderBy((item) => item.text).ToList();
                }
                list.Insert(0, new Run.RunDropdownOption("None"));

                RunsDropdown.options.AddRange(list);
                RunsDropdown.RefreshShownValue();
            }
        }

        public void HideRuns()
        {
            SubUITransform[1].gameObject.SetActive(false);
        }

        /// <summary>
        /// Turning the toggle on resets the runs dropdown to "None" and the run-type dropdown to
        /// All.
        /// </summary>
        public void ToggleType(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RunsDropdown.value = 0;
                RunTypeDropdown.value = 0;
            }
        }

        /// <summary>
        /// The runs dropdown is usable only while the toggle is on. Disabling it also makes
        /// OnRunSelected ignore events. The current entry is then sent to Run again.
        /// </summary>
        public void ToggleRun(Toggle toggle)
        {
            RunsDropdown.interactable = toggle.isOn;
            RunsDropdown.enabled = toggle.isOn;
            OnSelectedRunChange();
        }
        #endregion Runs

        public void OnEditRunTypes()
        {
            ResetRunTypeSelection();
            SelectList("RunTypes");
        }

        /// <summary>
        /// Runs only while the run-type dropdown is interactable. All and Default clear the run
        /// selection and turn the swatch gray. A specific type selects its runs and takes its hex
        /// colour. The runs list is then rebuilt, the path is reset to None, and the type is
        /// broadcast in RunTypeFilterChanged.
        /// </summary>
        public void OnSelectedRunTypeChange()
        {
            if (RunTypeDropdown.interactable)
            {
                BaseNodeController.DeSelectAllNodes();

                RunType type = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;

                if (type == WiringData.DefaultRunType)
                {
                    DropdownImage.color = Color.gray;
                    Run.SelectRun("", false, false);
                }
                else if (type == WiringData.AllRunTypes)
                {
                    DropdownImage.color = Color.gray;
                    Run.SelectRun("", false, false);
                }
                else
                {
                    DropdownImage.color = ColoredStringHelper.ParseHexToColor(type.color, 1f);
                    Run.SelectRunsByType(type.id, false, true);
                }

                RunTypeColor.color = DropdownImage.color;

                UpdateRuns();
                ResetPathSelection();
                Messenger.SendMessage("RunTypeFilterChanged", "", "WiringToolBar", type);
            }
        }

        public void ResetRunTypeSelection()
        {
            RunTypeDropdown.value = 0;
        }

        /// <summary>
        /// Applies the same toggle state as SelectList's open-popup branch, and also when the popup
        /// has only just been opened.
        /// </summary>
        public void OnRunList()
        {
            SelectList("Runs");

            if (ShowRunToggle != null)
            {
                ShowRunToggle.isOn = true;
            }

            if (ShowRunTypeToggle != null)
            {
                ShowRunTypeToggle.enabled = false;
            }
        }

        /// <summary>
        /// The selected path is highlighted in PathColor, or yellow if no swatch is set. The
        /// run-type filter is then reset to All.
        /// </summary>
        public void OnSelectedPathChange()
        {
            if (PathDropdown.options[PathDropdown.value] is TMP_Helper.DropdownOption op)
            {
                BasePathSegmentNodeController.SelectPath(op.data, (PathColor != null ? PathColor.color : Color.yellow), SelectPathOnChange, true);
            }

            ResetRunTypeSelection();
        }

        public void ResetPathSelection()
        {
            PathDropdown.value = 0;
        }

        /// <summary>
        /// The "None" entry has a null run, so a null id is passed to Run.SelectRun. The count
        /// check avoids indexing into an empty list.
        /// </summary>
        public void OnSelectedRunChange()
        {
            if (RunsDropdown.options.Count > 0)
            {
                Run.SelectRun(((Run.RunDropdownOption)RunsDropdown.options[RunsDropdown.value])?.run?.id, false, true);
            }
        }

        /// <summary>
        /// Acts only while the list popup is closed: it unlocks and turns on the run-type toggle
        /// and sets runs to "None" without notify, so no value-changed handler runs.
        /// </summary>
        public void ResetRunSelection()
        {
            PopupView wireList = PopupManager.GetPopup("ListWiringData");
            if (wireList == null || wireList.InstantiatedGameObject == null)
            {
                if (ShowRunTypeToggle != null)
                {
                    ShowRunTypeToggle.enabled = true;
                    ShowRunTypeToggle.isOn = true;
                }

                RunsDropdown.SetValueWithoutNotify(0);
            }
        }

        /// <summary>
        /// Asks for the "WiringReport" popup, with its name wrapped in an object array as the third
        /// parameter.
        /// </summary>
        public void OnReportClick()
        {
            Messenger.SendMessage("ShowPopup", "", "", new object[] { "WiringReport" });
        }
    }
}
