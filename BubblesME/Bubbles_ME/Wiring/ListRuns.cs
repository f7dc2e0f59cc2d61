/*
 * Run list panel that fetches runs, narrows them by name search or by a type chosen in its header
 * dropdown, and shows them as RunItem rows sorted by name. The static FilterRunType, set by
 * RunTypeFilterChanged messages, decides which runs are fetched and also locks the footer dropdown
 * used to quick-add unassigned runs. Every run, path or filter message rebuilds all rows and the
 * footer dropdown through ListAllRuns. Listing also detaches any run whose path has no segments
 * and saves that change.
 */
using System;
using FendaTo.Framework;
using System.Collections.Generic;
using System.Linq;
using DraraVel;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Wiring
{
    public class ListRuns : ODD_Behaviour
	{
        [SerializeField] Transform RunsContent;
        [SerializeField] GameObject RunItemPrefab;
        [SerializeField] ToggleGroup ToggleGroup;
        [SerializeField] GameObject EmptyRunListTextObj;
        [SerializeField] UIPopup UIPopup;
        [SerializeField] Image DropdownImage;
        [SerializeField] TMP_InputField SearchNameInput;
        [SerializeField] TMP_Dropdown RunTypeDropdown;

        [SerializeField] TMP_Text FooterTypeText;
        [SerializeField] TMP_Dropdown FooterDropdown;
        [SerializeField] Button AddRunsButton;
        [SerializeField] TMP_InputField NoOfRunsTextInput;

        /// <summary>
        /// Upper-cased search text; null or empty means no name filter.
        /// </summary>
        private string SearchName;
        /// <summary>
        /// Type chosen in the header dropdown, null for no type filter; OnSearchName and
        /// OnTypeDropdownChange each clear the other filter, so only one applies at a time.
        /// </summary>
        private RunTypeDropdownData CurrentType;
        /// <summary>
        /// Static, so it is shared by all instances and keeps its value after this panel is
        /// destroyed; a reopened list starts with the last filter.
        /// </summary>
        public static RunType FilterRunType;

        /// <summary>
        /// Listeners are added before the first listing so later changes rebuild the list.
        /// </summary>
        protected override void SharedInit()
        {
            base.SharedInit();

            Messenger.AddMessageListener(UpdateRuns, "RunCreated");
            Messenger.AddMessageListener(UpdateRuns, "RunDeleted");
            Messenger.AddMessageListener(UpdateRuns, "RunUpdated");
            Messenger.AddMessageListener(UpdateRuns, "PathUpdated");
            Messenger.AddMessageListener(OnRunTypeFilterChanged, "RunTypeFilterChanged");

            CurrentType = null;
            ListAllRuns();
        }

        protected override void OnDestroy()
        {
            Messenger.SendMessageImmediate("RunListClosed");
            base.OnDestroy();
        }


        void OnRunTypeFilterChanged(string eventFilter, object[] p)
        {
            ListRuns.FilterRunType = Messenger.ParseParam<RunType>(p, 0);
            ListAllRuns();
        }

        void UpdateRuns(string filter = "", object[] p = null)
        {
            ListAllRuns();
        }

        void ListAllRuns()
        {
            DeleteRunItems();

            List<Run.RunModel> allRuns = null;
            // Null or the AllRunTypes entry fetches every run; any other type fetches runs by its
            // id.
            if (ListRuns.FilterRunType == null || ListRuns.FilterRunType == WiringData.AllRunTypes)
            {
                allRuns = Run.GetAllRuns();
            }
            else if (ListRuns.FilterRunType != null)
            {
                allRuns = Run.GetRunsByType(ListRuns.FilterRunType.id, true);
            }

            // When nothing is fetched, the old rows are already deleted and neither rows nor the
            // footer dropdown are rebuilt.
            if (allRuns != null)
            {
                CreateRunItems(allRuns);
                RunsContent.gameObject.SetActive(true);
            }
        }

        void DeleteRunItems()
        {
            if (RunsContent != null && RunsContent.childCount > 0)
            {
                for (int i = RunsContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(RunsContent.GetChild(i).gameObject);
                }
            }
        }

        void CreateRunItems(List<Run.RunModel> runs)
        {
            var sortedRuns = runs.OrderBy(item => item.name).ToList();

            int index = 0;
            // Example: SearchName "PUMP" keeps "Main Pump - Run" because names are upper-cased
            // before the check, while a set CurrentType keeps only runs with the same type id.
            if (string.IsNullOrEmpty(SearchName))
            {
                if (CurrentType == null)
                {
                    foreach (Run.RunModel run in sortedRuns)
                    {
                        CreateRunItem(run, index++);
                    }
                }
                else
                {
                    foreach (Run.RunModel run in sortedRuns)
                    {
                        if (run.typeId == CurrentType.RunType.id)
                        {
                            CreateRunItem(run, index++);
                        }
                    }
                }
            }
            else
            {
                foreach (Run.RunModel run in sortedRuns)
                {
                    if (run.name.ToUpper().Contains(SearchName))
                    {
                        CreateRunItem(run, index++);
                    }
                }
            }

            // The footer dropdown is rebuilt on every listing so it follows the current
            // FilterRunType.
            InitDropdown();
        }

        void InitDropdown()
        {
            if (FooterDropdown != null)
            {
                FooterDropdown.ClearOptions();

                List<RunTypeDropdownData> options = new List<RunTypeDropdownData>();

                // With a specific filter the footer offers only that type and is locked, so
                // quick-added runs get the filtered type, and the swatch shows its colour.
                if (ListRuns.FilterRunType != null && ListRuns.FilterRunType != WiringData.AllRunTypes)
                {
                    var data = new RunTypeDropdownData(ListRuns.FilterRunType);
                    options.Add(data);

                    Color imgColor = ColoredStringHelper.ParseHexToColor(ListRuns.FilterRunType.color, 1);
                    DropdownImage.color = imgColor;

                    FooterDropdown.interactable = false;
                }
                else
                {
                    var runTypes = WiringData.GetAllRunTypes();
                    if (runTypes != null && runTypes.Count > 0)
                    {
                        FooterDropdown.interactable = true;

                        foreach (RunType type in runTypes)
                        {
                            var data = new RunTypeDropdownData(type);
                            options.Add(data);
                        }
                        // Sorted by option text, then the default type is put first even when
                        // there are no other types, e.g. Water, Air becomes Default, Air, Water.
                        var sortedRunTypes = options.OrderBy(item => item.text).ToList();
                        options.Clear();
                        options = sortedRunTypes;
                    }

                    options.Insert(0, new RunTypeDropdownData(WiringData.DefaultRunType));

                    Color imgColor = ColoredStringHelper.ParseHexToColor(WiringData.DefaultRunType.color, 1);
                    DropdownImage.color = imgColor;
                }

                FooterDropdown.options.AddRange(options);
                // TMP_Dropdown ignores setting value to its current value, so the quiet reset to
                // -1 makes the assignment of 0 refresh the caption and raise onValueChanged.
                FooterDropdown.SetValueWithoutNotify(-1);
                FooterDropdown.value = 0;
            }
        }

        void CreateRunItem(Run.RunModel run, int index)
        {
            // A run pointing at a path that has no segments is detached and saved, so listing can
            // write run data.
            if (!string.IsNullOrEmpty(run.pathName))
            {
                var segments = BasePathSegmentNodeController.GetSegmentsOfPath(run.pathName);
                if (segments == null || segments.Count == 0)
                {
                    run.pathName = "";
                    Run.UpdateRun(run);
                }
            }

            EmptyRunListTextObj.SetActive(false);

            GameObject itemGo = Instantiate(RunItemPrefab, RunsContent);
            RunItem item = itemGo.GetComponent<RunItem>();
            // Flags map to showAdd, showDelete, showEdit, showSelect, showRemove, showPath: rows
            // get edit, select and path controls.
            item.Init(run, index, false, false, true, true, false, true);
            itemGo.transform.SetSiblingIndex(index);
        }

        public void OnCreateNewRun()
        {
            if (AddRunsButton != null)
            {
                AddRunsButton.interactable = false;
            }


            PopupManager.PropertiesEnabled = false;
            // The selected path goes to the CreateRun popup as its second parameter.
            Messenger.SendMessage("ShowPopup", "", "", new object[] { "CreateRun", BasePathSegmentNodeController.SelectedPath });

            if (AddRunsButton != null)
            {
                AddRunsButton.interactable = true;
            }
        }

        // for quick add
        public void OnCreateNewUnassignedRuns()
        {
            if (AddRunsButton != null)
            {
                AddRunsButton.interactable = false;
            }

            var runTypes = WiringData.GetAllRunTypes();
            // An option that is not RunTypeDropdownData yields null, and nothing is created.
            RunType selectedOption = (FooterDropdown.options[FooterDropdown.value] as RunTypeDropdownData)?.RunType;
            if (selectedOption != null)
            {
                // Without a count field one run is made; with one, text that fails to parse gives
                // 0, and "3" makes three "<type name> - Run" runs with an empty path, i.e.
                // unassigned.
                int quantity = 1;
                if (NoOfRunsTextInput != null)
                {
                    int.TryParse(NoOfRunsTextInput.text, out quantity);
                }
                for (int index = 1; index <= quantity; ++index)
                {
                    Run.CreateRun(selectedOption.name + " - Run", selectedOption.id, "");
                }
            }

            if (AddRunsButton != null)
            {
                AddRunsButton.interactable = true;
            }
        }

        public void OnSearchName(TMP_InputField input)
        {
            PopupManager.AllowInputOverUI = false;

            CurrentType = null;
            SearchName = input.text.ToUpper();
            ListAllRuns();
        }

        public void SearchNameDeselected()
        {
            PopupManager.AllowInputOverUI = true;
        }

        public void OnTypeDropdownChange()
        {
            // Clearing the search keeps the name filter from overriding the chosen type.
            SearchNameInput.text = "";
            SearchName = "";

            CurrentType = null;
            RunTypeDropdownData selectedData = RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData;
            // An option whose RunType has an empty id leaves CurrentType null, so every fetched
            // run is shown.
            if (!string.IsNullOrEmpty(selectedData.RunType.id))
            {
                CurrentType = selectedData;
            }

            ListAllRuns();
        }
    }
}
