/*
 * Runs the edit-run popup for the run model passed with the EditRun popup parameters. Start
 * subscribes to run type and path changes, fills both dropdowns, shows the run's name and turns
 * off the properties panel and input over the UI. The run type dropdown selects the run's own
 * type, and the path dropdown selects its current path or None. OnUpdateRun copies the name, type
 * and path into the model and hands it to Run.UpdateRun, while OnDeleteRun deletes the run. Both
 * close the popup and turn the two settings back on.
 */
using RestService;
using RestIntegration;

using DG.Tweening;
using DraraVel;
using DraraVel.Eventing;

using UnityEngine;
using TMPro;

using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using FendaTo.Framework;

namespace Bubbles_ME.Wiring {
    public class PopupEditRun : ODD_Behaviour
    {
        [SerializeField] TMP_InputField RunName;
        [SerializeField] TMP_Dropdown RunTypeDropdown;
        [SerializeField] TMP_Dropdown PathDropdown;

        [SerializeField] Image ColorImage;

        [SerializeField] Button UpdateRunButton;

        [SerializeField] UIPopup UIPopup;


        /// <summary>
        /// Edited in place: OnChangePath writes the chosen path into it at once, and OnUpdateRun
        /// writes the other fields before saving.
        /// </summary>
        Run.RunModel CurrentRun;

        void Start()
        {
            object[] p = PopupManager.GetPopupParameters("EditRun", true);

            CurrentRun = Messenger.ParseParam<Run.RunModel>(p, 1);

            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeCreated");
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeDeleted");
            Messenger.AddMessageListener(UpdatePaths, "PathDeleted");
            Messenger.AddMessageListener(UpdatePaths, "PathCreated");
            Messenger.AddMessageListener(UpdatePaths, "PathUpdated");

            UpdateRunTypes();
            UpdatePaths();

            if (RunName != null)
            {
                RunName.text = CurrentRun.name;
            }
            // Both settings are turned back on when the popup closes through OnUpdateRun,
            // OnDeleteRun or OnClose.
            PopupManager.PropertiesEnabled = false;
            PopupManager.AllowInputOverUI = false;
        }


        void UpdatePaths(string eventFilter = "", object[] p = null)
        {
            if (PathDropdown != null)
            {
                List<string> paths = BasePathSegmentNodeController.GetAllPaths(false);

                List<TMP_Dropdown.OptionData> pathDropdowns = new List<TMP_Dropdown.OptionData>();

                // Cleared before rebuilding, so repeated path messages do not pile up duplicate
                // options.
                PathDropdown.ClearOptions();
                foreach (string path in paths)
                {
                    // Each option shows the pretty path name and keeps the raw name as its data,
                    // which is what the run stores.
                    TMP_Helper.DropdownOption d = new TMP_Helper.DropdownOption(BasePathSegmentNodeController.GetPrettyPathName(path), path);
                    pathDropdowns.Add(d);
                }

                pathDropdowns = pathDropdowns.OrderBy(item => item.text).ToList();

                // None carries an empty path name and stays first after sorting, so a run whose
                // path name is empty selects index 0.
                pathDropdowns.Insert(0, new TMP_Helper.DropdownOption("None", ""));

                PathDropdown.AddOptions(pathDropdowns);

                for (int i = 0; i < PathDropdown.options.Count; i++)
                {
                    TMP_Helper.DropdownOption o = (TMP_Helper.DropdownOption)PathDropdown.options[i];

                    if (o.data == CurrentRun.pathName)
                    {
                        PathDropdown.SetValueWithoutNotify(i);

                        // Stops at the first option whose data matches; if no option matches, no
                        // value is set here.
                        return;
                    }
                }
            }
        }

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

            List<RunTypeDropdownData> sortedRoleLevels = options.OrderBy(item => item.RunType.name).ToList();

            sortedRoleLevels.Insert(0, new RunTypeDropdownData(WiringData.DefaultRunType));

            // Unlike the create popup, this selects the run's own type. If that id is not in the
            // list, FindIndex gives -1 and the color falls back to the default type.
            string curRunTypeid = CurrentRun.typeId;

            int index = sortedRoleLevels.FindIndex(roleLevel => roleLevel.RunType.id == curRunTypeid);

            RunTypeDropdown.ClearOptions();
            RunTypeDropdown.options.AddRange(sortedRoleLevels);
            RunTypeDropdown.value = index;
            RunTypeDropdown.RefreshShownValue();

            if (ColorImage != null)
            {
                RunType drtd = index >= 0 ? sortedRoleLevels[index].RunType : WiringData.DefaultRunType;
                ColorImage.color = drtd.color.ParseHexToColor(1f);
            }
        }


        public void OnRunTypeChange()
        {
            if (RunTypeDropdown == null) return;
            RunType drtd = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;
            if (drtd == null) return;

            if (ColorImage != null)
            {
                ColorImage.color = drtd.color.ParseHexToColor(1f);
            }
        }



        public void OnChangeRunName()
        {
            UpdateRunButton.interactable = !string.IsNullOrEmpty(RunName.text);
        }

        public void OnDeleteRun()
        {
            // Deletes the run and then closes through OnClose, which turns the properties panel
            // and UI input back on.
            Run.DeleteRun(CurrentRun);
            OnClose();
        }

        public void OnChangePath()
        {
            TMP_Helper.DropdownOption o = PathDropdown.options[PathDropdown.value] as TMP_Helper.DropdownOption;
            if (o != null)
            {
                // Writes the chosen path into CurrentRun right away; Run.UpdateRun is called only
                // from OnUpdateRun.
                CurrentRun.pathName = o.data;
            }

        }

        public void OnUpdateRun()
        {
            // Disabled first so a repeated click does not send a second update.
            UpdateRunButton.interactable = false;

            CurrentRun.name = RunName.text;

            RunType rt = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;
            CurrentRun.typeId = rt.id;


            // The path is read from the dropdown again here, so the saved path matches the shown
            // option even if OnChangePath never ran.
            TMP_Helper.DropdownOption o = PathDropdown.options[PathDropdown.value] as TMP_Helper.DropdownOption;
            CurrentRun.pathName = o.data;
            

            Run.UpdateRun(CurrentRun);

            PopupManager.PropertiesEnabled = true;
            PopupManager.AllowInputOverUI = true;

            UIPopup.CloseMe();
        }

        public void OnAddNewRunType()
        {
            Messenger.SendMessage("ShowPopup", new object[] { "CreateRunType" });
        }
        public void OnClose()
        {
            PopupManager.PropertiesEnabled = true;
            UIPopup.CloseMe();
            PopupManager.PropertiesEnabled = true;
            PopupManager.AllowInputOverUI = true;

        }
    }
}
