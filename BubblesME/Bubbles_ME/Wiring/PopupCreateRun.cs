/*
 * Runs the create-run popup. Start reads the target path name and the run count from the CreateRun
 * popup parameters, shows the prompt and fills the run type dropdown. The dropdown is rebuilt
 * whenever a run type is created or deleted. It lists the default type first and then all types
 * sorted by name, with the default selected and its color shown; picking another type changes the
 * color. OnAddNewRun creates the runs with the chosen type and closes the popup.
 */
using RestService;
using RestIntegration;
using DG.Tweening;
using DraraVel.Eventing;

using UnityEngine;
using TMPro;

using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using FendaTo.Framework;

namespace Bubbles_ME.Wiring {
    public class PopupCreateRun : MyMonoBehaviour
    {
        [SerializeField] TMP_Text CreateOnPathPrompt;
        
        [SerializeField] TMP_InputField RunName;
        [SerializeField] TMP_Dropdown RunTypeDropdown;

        [SerializeField] Image ColorImage;

        [SerializeField] Button CreateRunButton;

        [SerializeField] UIPopup UIPopup;

        string PathName;


        /// <summary>
        /// Number of runs to create; when it is above 1, the runs are created without a path.
        /// </summary>
        int RunCount = 1;

        void Start()
        {
            object[] p = PopupManager.GetPopupParameters("CreateRun", true);

            PathName = aja.ParseParam<string>(p, 1);
            RunCount = aja.ParseParam<int>(p, 2);
            string pathPrompt = "Create Run(s)";
            if (!string.IsNullOrEmpty(PathName))
            {
                // The display form of the path name is used only in the prompt; CreateRun receives
                // the raw name.
                pathPrompt = pathPrompt + " on Path: " + BasePathSegmentNodeController.GetPrettyPathName(PathName);
            }

            CreateOnPathPrompt.text = pathPrompt;


            aja.AddMessageListener(UpdateRunTypes, "RunTypeCreated");
            aja.AddMessageListener(UpdateRunTypes, "RunTypeDeleted");
            UpdateRunTypes();


        }

        /// <summary>
        /// The default parameters let Start call this directly while it also works as a message
        /// listener.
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

            // The list is sorted by name before the default is inserted, so the default type sits
            // at index 0 whatever its name.
            List<RunTypeDropdownData> sortedRoleLevels = options.OrderBy(item => item.RunType.name).ToList();

            sortedRoleLevels.Insert(0, new RunTypeDropdownData(WiringData.DefaultRunType));

            string curRunTypeid = WiringData.DefaultRunType.id;

            // This is always 0, since the default type's id is the first match at the front of the
            // list.
            int index = sortedRoleLevels.FindIndex(roleLevel => roleLevel.RunType.id == curRunTypeid);

            RunTypeDropdown.ClearOptions();
            RunTypeDropdown.options.AddRange(sortedRoleLevels);
            RunTypeDropdown.value = index;
            RunTypeDropdown.RefreshShownValue();

            if (ColorImage != null)
            {
                RunType drtd = WiringData.DefaultRunType;
                ColorImage.color = drtd.color.ParseHexToColor(1f);
            }

        }


        public void OnRunTypeChange()
        {
            if (RunTypeDropdown == null) return;
            // Entries are RunTypeDropdownData, so the cast recovers the run type; any other entry
            // gives null and leaves the color unchanged.
            RunType drtd = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;
            if (drtd == null) return;

            if (ColorImage != null)
            {
                ColorImage.color = drtd.color.ParseHexToColor(1f);
            }
        }



        public void OnChangeRunName()
        {
            CreateRunButton.interactable = !string.IsNullOrEmpty(RunName.text);
        }

        public void OnAddNewRun()
        {
            CreateRunButton.interactable = false;
            string runName = RunName.text;
            RunType runType = (RunTypeDropdown.options[RunTypeDropdown.value] as RunTypeDropdownData)?.RunType;

            if (RunCount > 1)
            {
                // For a count above 1, every run gets the same name and type and an empty path
                // name. For example, RunCount 3 gives three runs, none of them on PathName.
                for (int i = 1; i <= RunCount; i++)
                {
                    Run.CreateRun(runName, runType.id, "");
                }
            }
            else
            {
                Run.CreateRun(runName, runType.id, PathName);

            }
            PopupManager.PropertiesEnabled = true;

            UIPopup.CloseMe();
        }



        public void OnAddNewRunType()
        {
            aja.SendMessage("ShowPopup", new object[] { "CreateRunType" });
        }
        public void OnClose()
        {
            PopupManager.PropertiesEnabled = true;
            UIPopup.CloseMe();
        }
    }
}
