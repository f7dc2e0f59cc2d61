/*
 * Popup for one path that shows two lists: runs assigned to that path, with a remove control, and
 * runs assigned to no path, with an add control. Both lists are rebuilt together at start and on
 * every RunCreated or RunUpdated message. The shared fields RunsContainer and CurrentRunItemPrefab
 * pick which list DeleteRunItems and CreateRunItem act on, so each update method sets both before
 * deleting and creating rows.
 */
using System.Collections.Generic;
using System.Linq;
using DraraVel;
using DraraVel.Eventing;
using Properties;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Wiring
{
    public class ListRunAssignments : MyMonoBehaviour
    {
        [SerializeField] TMP_Text ListRunsHeaderTitle;
        [SerializeField] Properties.Properties assetProperties;

        [SerializeField] Transform RunAssignmentsContent;
        [SerializeField] GameObject RunItemPrefab;
        [SerializeField] GameObject EmptyRunListTextObj;

        [SerializeField] Transform NonAssignedRunAssignmentsContent;
        [SerializeField] GameObject NonAssignedRunItemPrefab;
        [SerializeField] GameObject EmptyNonAssignedRunListTextObj;

        /// <summary>
        /// Target of the current rebuild; each value stays as the last update method left it, so
        /// calling the row helpers on their own after UpdateRuns acts on the unassigned list.
        /// </summary>
        Transform RunsContainer;
        GameObject CurrentRunItemPrefab;

        private UIPopup localUIPopup;
        /// <summary>
        /// Looked up lazily on first use and cached, so Start can use it without an earlier
        /// assignment.
        /// </summary>
        private UIPopup UIPopup { get { if (localUIPopup == null) { localUIPopup = gameObject.GetComponent<UIPopup>(); } return localUIPopup; } }

        private string PathName;
        private AssetAssignment[] RunAssignments;

        void Start()
        {
            PathName = UIPopup.PopupBase.GetPopupParameter<string>(1);
            ListRunsHeaderTitle.text = "Modify Runs on Path: " + BasePathSegmentNodeController.GetPrettyPathName(PathName);

            Messenger.AddMessageListener(UpdateRuns, "RunCreated");
            Messenger.AddMessageListener(UpdateRuns, "RunUpdated");

            UpdateRuns();
        }

        void UpdateRuns(string filter = "", object[] p = null)
        {
            // Get runs assigned to the path
            UpdatePathRuns();

            // Get all runs not assigned to any path
            UpdateUnAssignedRuns();

            RunAssignmentsContent.gameObject.SetActive(true);
        }

        void UpdatePathRuns()
        {
            RunsContainer = RunAssignmentsContent;
            CurrentRunItemPrefab = RunItemPrefab;

            var runs = Run.GetRunsByPath(PathName);
            DeleteRunItems();
            if (runs != null && runs.Count > 0)
            {
                // Nothing in this class shows the empty-list text again; when the path has no runs
                // it keeps its current state.
                EmptyRunListTextObj.SetActive(false);

                // Positional flags map to showAdd, showDelete, showEdit, showSelect, showRemove,
                // showPath, so assigned rows get only the remove control.
                CreateRunItems(runs, false, false, false, false, true, false);
            }
        }

        void UpdateUnAssignedRuns()
        {
            RunsContainer = NonAssignedRunAssignmentsContent;
            CurrentRunItemPrefab = NonAssignedRunItemPrefab;

            var runs = Run.GetAllRuns();
            List<Run.RunModel> unAssignedRuns = new List<Run.RunModel>();
            DeleteRunItems();

            foreach (Run.RunModel run in runs)
            {
                // A run with a null or empty pathName counts as unassigned.
                if (string.IsNullOrEmpty(run.pathName))
                {
                    unAssignedRuns.Add(run);
                }
            }

            if (unAssignedRuns != null && unAssignedRuns.Count > 0)
            {
                EmptyNonAssignedRunListTextObj.SetActive(false);

                CreateRunItems(unAssignedRuns, true, false, false, false, false, false);
            }
        }

        void DeleteRunItems()
        {
            if (RunsContainer != null && RunsContainer.childCount > 0)
            {
                // Only GameObjects carrying RunItem are destroyed, and GetComponentsInChildren by
                // default skips inactive ones; other children stay.
                var runItems = RunsContainer.GetComponentsInChildren<RunItem>();
                foreach (RunItem runItem in runItems)
                {
                    Destroy(runItem.gameObject);
                }
            }
        }

        void CreateRunItems(List<Run.RunModel> runs, bool showAdd = false, bool showDelete = false, bool showEdit = false, bool showSelect = false, bool showRemove = false, bool showPath = false)
        {
            // Rows are ordered by run name, and each row's sibling index is its position in that
            // order.
            var sortedRuns = runs.OrderBy(item => item.name).ToList();

            int index = 0;
            foreach (Run.RunModel run in sortedRuns)
            {
                CreateRunItem(run, index++, showAdd, showDelete, showEdit, showSelect, showRemove, showPath);
            }
        }

        void CreateRunItem(Run.RunModel run, int index, bool showAdd = false, bool showDelete = false, bool showEdit = false, bool showSelect = false, bool showRemove = false, bool showPath = false)
        {
            GameObject itemGo = Instantiate(CurrentRunItemPrefab, RunsContainer);
            RunItem item = itemGo.GetComponent<RunItem>();
            item.Init(run, index, showAdd, showDelete, showEdit, showSelect, showRemove, showPath);
            itemGo.transform.SetSiblingIndex(index);
        }
    }
}
