/*
 * Drives a reports popup that lists wiring runs in two tables, one by run type and one by run, and
 * exports either table as CSV. Start fills both dropdowns from the stored run types, then builds
 * each table from its selected entry. A dropdown change or a search rebuilds a table by clearing
 * its row list, refilling it from the Run queries, and then replacing the spawned row objects.
 * Lengths are read in meters and shown in meters or feet according to a settings flag, which the
 * CSV header also follows. While open, the popup turns off mouse zoom and input over UI, and
 * OnClose turns them back on.
 */
using Bubbles.Helpers;
using Bubbles_ME.Wiring;
using DraraVel;
using DraraVel.Context;
using SFB;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Run;

namespace FendaTo.Wiring
{
    public class Reports : ODD_Behaviour
    {
        [SerializeField]
        private TMP_Dropdown RunTypeDropdown;
        [SerializeField]
        private TMP_Dropdown RunDropdown;
        [SerializeField]
        private GameObject[] Frames;
        [SerializeField]
        private GameObject RunTypeItemPrefab;
        [SerializeField]
        private Transform RunTypeContent;
        [SerializeField]
        private GameObject RunItemPrefab;
        [SerializeField]
        private Transform RunContent;

        /// <summary>
        /// Row lists behind the two tables; they are created once in Start and cleared, not
        /// replaced, on each rebuild, so the export methods read the rows that were last built.
        /// </summary>
        private RunTypeData RunTypeData;
        private RunData RunData;
        /// <summary>
        /// Scratch list reused by both table builders to hold the runs of one type at a time.
        /// </summary>
        private List<RunModel> RunTypeModels;
        /// <summary>
        /// Types from WiringData with the default type inserted at index 0; dropdown option i+1
        /// names Types[i], because option 0 is All.
        /// </summary>
        private List<RunType> Types;

        private void Start()
        {
            RunTypeData = new RunTypeData() { Rows = new List<RunTypeItemData>() };
            RunData = new RunData() { Rows = new List<RunItemData>() };
            FendaTo.Framework.PopupManager.NoMouseZoom = true;
            FendaTo.Framework.PopupManager.AllowInputOverUI = false;
            // InitTypeDropdown contains no await, so it finishes synchronously; it must run first
            // because both table builders loop over Types and the next lines read the dropdown
            // options.
            InitTypeDropdown();
            GetRunTypeData(RunTypeDropdown.options[RunTypeDropdown.value].text);
            GetRunData(RunDropdown.options[RunDropdown.value].text);
        }

        /// <summary>
        /// Both dropdowns get the same options: All first, then each type name in Types order.
        /// </summary>
        private async void InitTypeDropdown()
        {
            Types = WiringData.GetAllRunTypes();
            Types.Insert(0, WiringData.DefaultRunType);
            if (Types.Count>0)
            {
                RunTypeDropdown.ClearOptions();
                RunDropdown.ClearOptions();
                List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData("All");
                options.Add(option);
                foreach (RunType type in Types)
                {
                    TMP_Dropdown.OptionData newOption = new TMP_Dropdown.OptionData(type.name);
                    options.Add(newOption);
                }
                RunTypeDropdown.AddOptions(options);
                RunDropdown.AddOptions(options);
            }
        }

        /// <summary>
        /// Returns the length that Run.GetLengthByType reports for the type, together with its unit
        /// label; when feet are selected, the meter value goes through MathUtils.MetersToFeet.
        /// </summary>
        private (float, string) GetTotalLengthById(string typeId)
        {
            if (BaseSettings.SettingsUseMeters)
            {
                return (Run.GetLengthByType(typeId), "m");
            }
            else
            {                
                return (MathUtils.MetersToFeet(Run.GetLengthByType(typeId)), "ft");
            }
        }

        /// <summary>
        /// Same as GetTotalLengthById, but for the path of a single run, looked up by path name.
        /// </summary>
        private (float, string) GetTotalLengthByPath(string pathName)
        {
            if (BaseSettings.SettingsUseMeters)
            {
                return (BasePathSegmentNodeController.GetPathLength(pathName), "m");
            }
            else
            {                
                return (MathUtils.MetersToFeet(BasePathSegmentNodeController.GetPathLength(pathName)), "ft");
            }
        }

        /// <summary>
        /// Fills the run-type table. With All, each type gets one row with its run count and total
        /// length, optionally filtered by search. Any other name gives one row per run of the type
        /// with that name, and each of those rows counts 1.
        /// </summary>
        private void GetRunTypeData(string runType, string search = "")
        {
            RunTypeData.Rows.Clear();
            List<RunModel> runs = GetAllRuns();
            RunTypeItemData item;
            if (runType == "All")
            {
                foreach (RunType type in Types)
                {
                    if (string.IsNullOrEmpty(search))
                    {
                        item = new RunTypeItemData() { Type = type.name, NumberOfRuns = Run.GetRunCount(type.id, true).ToString() };
                        (item.TotalLength, item.Units) = GetTotalLengthById(type.id);
                        RunTypeData.Rows.Add(item);
                    }
                    else
                    {
                        // search arrives uppercased from OnSearchType and the name is uppercased
                        // here, so matching ignores case; for example, "ma" becomes "MA" and
                        // matches a type named "Main".
                        if (type.name.ToUpper().Contains(search))
                        {
                            item = new RunTypeItemData() { Type = type.name, NumberOfRuns = Run.GetRunCount(type.id, true).ToString() };
                            (item.TotalLength, item.Units) = GetTotalLengthById(type.id);
                            RunTypeData.Rows.Add(item);
                        }
                    }
                }
            }
            else
            {
                // If no type name equals runType, typeId keeps this preset value and GetRunsByType
                // is asked for that id.
                string typeId = "e7d9352a-0f26-4213-b135-5e8c146ab694";//make sure no other type has this Id
                foreach (RunType type in Types)
                {
                    if (type.name == runType)
                    {
                        typeId = type.id;
                        break;
                    }
                }
                RunTypeModels = Run.GetRunsByType(typeId, false);
                foreach (RunModel model in RunTypeModels)
                {
                    // Each row is one run and shows the length of that run.
                    item = new RunTypeItemData() { Type = runType, NumberOfRuns = "1" };
                    (item.TotalLength, item.Units) = GetTotalLengthByPath(model.pathName);
                    RunTypeData.Rows.Add(item);
                }                
            }
            InitRunTypeFrame();
        }

        private void DeleteRunTypeContent()
        {
            // Children are destroyed from the last index down; Unity delays Destroy until the end
            // of the frame, so the old rows are still children while the new ones are appended
            // after them.
            for (int i = RunTypeContent.childCount - 1; i >= 0; i--)
            {
                Destroy(RunTypeContent.GetChild(i).gameObject);
            }
        }

        private void InitRunTypeFrame()
        {
            //reset
            DeleteRunTypeContent();
            //create new
            for (int i = 0; i < RunTypeData.Rows.Count; i++)
            {
                List<string> datas = RunTypeData.Rows[i].GetDataList();
                GameObject itemGO = Instantiate(RunTypeItemPrefab, RunTypeContent);
                // The flag is true on odd rows (1, 3, 5…), which gives ReportItem an alternating
                // value from row to row.
                itemGO.GetComponent<ReportItem>().Init(datas, i % 2 == 1);
            }
        }

        /// <summary>
        /// Fills the run table with one row per run, holding its type, name and path length. With
        /// All, every type is scanned, and a non-empty search keeps only runs whose uppercased name
        /// contains it. Any other name lists the runs of the type with that name, with no search
        /// filter.
        /// </summary>
        private void GetRunData(string runType, string search = "")
        {
            RunData.Rows.Clear();
            RunItemData item;
            if (runType == "All")
            {
                foreach (RunType type in Types)
                {
                    RunTypeModels = Run.GetRunsByType(type.id, true);
                    foreach (RunModel model in RunTypeModels)
                    {
                        if (string.IsNullOrEmpty(search))
                        {
                            item = new RunItemData() { Type = type.name };
                            item.Name = model.name;
                            (item.TotalLength, item.Units) = GetTotalLengthByPath(model.pathName);
                            RunData.Rows.Add(item);
                        }
                        else
                        {
                            if (model.name.ToUpper().Contains(search))
                            {
                                item = new RunItemData() { Type = type.name, Units = "ft" };
                                item.Name = model.name;
                                (item.TotalLength, item.Units) = GetTotalLengthByPath(model.pathName);
                                RunData.Rows.Add(item);
                            }
                        }
                    }
                }
            }
            else
            {
                string typeId = "e7d9352a-0f26-4213-b135-5e8c146ab694";//make sure no other type has this Id
                foreach (RunType type in Types)
                {
                    if (type.name == runType)
                    {
                        typeId = type.id;
                        break;
                    }
                }
                RunTypeModels = Run.GetRunsByType(typeId, false);
                foreach (RunModel model in RunTypeModels)
                {
                    item = new RunItemData() { Type = runType };
                    item.Name = model.name;
                    (item.TotalLength, item.Units) = GetTotalLengthByPath(model.pathName);
                    RunData.Rows.Add(item);
                }
            }
            InitRunFrame();
        }

        private void DeleteRunContent()
        {
            for (int i = RunContent.childCount - 1; i >= 0; i--)
            {
                Destroy(RunContent.GetChild(i).gameObject);
            }
        }

        private void InitRunFrame()
        {
            //reset
            DeleteRunContent();
            //create new
            for (int i = 0; i < RunData.Rows.Count; i++)
            {
                List<string> datas = RunData.Rows[i].GetDataList();
                GameObject itemGO = Instantiate(RunItemPrefab, RunContent);
                itemGO.GetComponent<ReportItem>().Init(datas, i % 2 == 1);
            }
        }

        public void OnSearchType(TMP_InputField input)
        {
            // The search always lists across all types, so the dropdown is moved to option 0, All,
            // to agree with the table.
            RunTypeDropdown.value = 0;
            string text = input.text;
            GetRunTypeData("All", text.ToUpper());
        }

        public void OnDropdownTypeChange()
        {
            string value = RunTypeDropdown.options[RunTypeDropdown.value].text;
            GetRunTypeData(value);
        }

        public void OnSearchName(TMP_InputField input)
        {
            // As in OnSearchType, the dropdown returns to All so that it matches the list built
            // across all types.
            RunDropdown.value = 0;
            string text = input.text;
            GetRunData("All", text.ToUpper());
        }

        public void OnDropdownNameChange()
        {
            string value = RunDropdown.options[RunDropdown.value].text;
            GetRunData(value);
        }

        public void OnExportRunsToCSV()
        {
            // The header names the unit chosen in settings, the same unit TotalLength is written
            // in. A text field holding a comma or quote is quoted, so it stays in its column.
            string data = "Type,Name,Length (" + (BaseSettings.SettingsUseMeters ? "m" : "ft") + ")\n";
            for (int i = 0; i < RunData.Rows.Count; i++)
            {
                RunItemData itemData = RunData.Rows[i];
                // InvariantCulture writes the length with a '.' decimal point, for example 12.5; a
                // comma decimal separator such as 12,5 would split the value into two columns.
                data += String.Format(CultureInfo.InvariantCulture, "{0},{1},{2}\n", CsvField(itemData.Type), CsvField(itemData.Name), itemData.TotalLength);
            }
            SaveExport("runsData", data);
        }

        /// <summary>
        /// Returns the value unchanged unless it contains a comma, quote or newline; in that case
        /// it is wrapped in quotes with inner quotes doubled, so a,"b" becomes "a,""b""". Null is
        /// written as an empty field.
        /// </summary>
        internal static string CsvField(string value)
        {
            value = value ?? "";
            return value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        public void OnExportRunTypesToCSV()
        {
            string data = "Type,Runs,Length (" + (BaseSettings.SettingsUseMeters ? "m" : "ft") + ")\n";
            for (int i = 0; i < RunTypeData.Rows.Count; i++)
            {
                RunTypeItemData itemData = RunTypeData.Rows[i];
                // NumberOfRuns holds a number string, so it is written unquoted.
                data += String.Format(CultureInfo.InvariantCulture, "{0},{1},{2}\n", CsvField(itemData.Type), itemData.NumberOfRuns, itemData.TotalLength);
            }
            SaveExport("runTypesData", data);
        }

        public void OnToggleClickRunType(Toggle toggle)
        {
            Frames[0].SetActive(toggle.isOn);
        }

        public void OnToggleClickRun(Toggle toggle)
        {
            Frames[1].SetActive(toggle.isOn);
        }

        /// <summary>
        /// Restores the two PopupManager flags that Start changed, then sends a message asking for
        /// the popup named WiringReport to be hidden.
        /// </summary>
        public void OnClose()
        {
            FendaTo.Framework.PopupManager.NoMouseZoom = false;
            FendaTo.Framework.PopupManager.AllowInputOverUI = true;
            Messenger.SendMessage("HidePopup", "", "", new object[] { "WiringReport" });
        }

        /// <summary>
        /// On standalone builds and in the Windows editor, a save dialog opens in the Documents
        /// folder and the file is written to the chosen path; cancelling gives an empty path, and
        /// nothing is written. On other platforms the file is written to persistentDataPath as
        /// fileName plus the extension and handed to the native share sheet.
        /// </summary>
        public static void SaveExport(string fileName, string data, string extension = "csv")
        {
            if (DeviceHelper.IsStandalone || Application.platform == RuntimePlatform.WindowsEditor)
            {
                var path = "";
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                 ExtensionFilter[] extensions = new[] {
                    new ExtensionFilter(extension.ToUpper(), extension.ToLower()),
                    new ExtensionFilter("All Files", "*" ),
                };

                var filepath = SFB.StandaloneFileBrowser.SaveFilePanel("Save", path, fileName, extensions);

                if (string.IsNullOrEmpty(filepath))
                {
                    return;
                }
                // A chosen name with no dot gets the extension appended, so runsData becomes
                // runsData.csv.
                if (!filepath.Contains("."))
                {
                    filepath += "." + extension;
                }
                FileHelper.WriteFile(filepath, data);
                return;
            }
            fileName = Application.persistentDataPath + "/" + fileName + "." + extension;
            FileHelper.WriteFile(fileName, data);

            NativeShare shareAPI = new NativeShare();
            shareAPI.AddFile(fileName);
            shareAPI.SetCallback(ResultCallback);
            shareAPI.Share();
        }

        /// <summary>
        /// Share callback; it only logs the result and the chosen target.
        /// </summary>
        public static void ResultCallback(NativeShare.ShareResult result, string shareTarget)
        {
            Debug.Log($"Export Share Result [{result}]");
            Debug.Log($"Export Share Target [{shareTarget}]");
        }
    }
}
