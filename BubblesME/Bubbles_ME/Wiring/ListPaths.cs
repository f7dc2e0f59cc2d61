/*
 * Shows every path name as a PathItem row, sorted alphabetically and optionally filtered by a
 * case-insensitive search. The whole list is torn down and rebuilt on start, on each PathCreated,
 * PathExtended or PathDeleted message, and on each change of the search field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using DraraVel;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Wiring
{
    public class ListPaths : MyMonoBehaviour
    {

        [SerializeField] ToggleGroup SelectGroup;
        [SerializeField] Transform PathsContent;
        [SerializeField] GameObject PathItemPrefab;
        [SerializeField] GameObject EmptyPathListTextObj;
        [SerializeField] UIPopup UIPopup;

        /// <summary>
        /// Upper-cased search text; null (before Start assigns it) and empty both mean no filter.
        /// </summary>
        private string SearchName;

        // Start is called before the first frame update
        void Start()
        {
            Messenger.AddMessageListener(OnUpdatePathList, "PathCreated");
            Messenger.AddMessageListener(OnUpdatePathList, "PathExtended");
            Messenger.AddMessageListener(OnUpdatePathList, "PathDeleted");
            Messenger.AddMessageListener(OnPathSelected, "PathSelected");

            ListAllPaths();

            SearchName = "";
            FendaTo.Framework.PopupManager.NoMouseZoom = false;
        }

        void OnPathSelected(string eventFilter, object[] p)
        {
            Messenger.ParseEventType(eventFilter);
        }

        void OnUpdatePathList(string eventFilter, object[] p)
        {
            ListAllPaths();
        }

        void ListAllPaths()
        {
            DeletePathItems();
            var allPaths = BasePathSegmentNodeController.GetAllPaths(false);

            CreatePathItems(allPaths);

            if (PathsContent != null && PathsContent.gameObject != null)
            {
                PathsContent.gameObject.SetActive(true);
            }
        }

        void DeletePathItems()
        {
            // Destroy only takes effect at the end of the frame, so the old rows are still
            // children while new ones are instantiated; setting each new row's sibling index
            // places it ahead of them.
            for (int i = PathsContent.childCount - 1; i >= 0; i--)
            {
                Destroy(PathsContent.GetChild(i).gameObject);
            }
        }

        void CreatePathItems(List<string> paths)
        {
            if (paths == null)
            {
                return;
            }

            List<string> sortedPaths = paths.OrderBy(x => x).ToList();

            int index = 0;
            foreach (string path in sortedPaths)
            {
                // Both sides are upper-cased, so "MAIN" (from typing "main") matches "Main_Feed".
                if (string.IsNullOrEmpty(SearchName))
                {
                    // index advances only for paths that pass the filter, so sibling positions
                    // follow the filtered order; an empty path still takes an index before
                    // CreatePathItem skips it, leaving a gap.
                    CreatePathItem(path, index++);
                }
                else if (path.ToUpper().Contains(SearchName))
                {
                    CreatePathItem(path, index++);
                }
            }
        }

        public void CreatePath()
        {
            // The currently multi-selected path segment nodes are sent with the popup name as its
            // second parameter.
            Messenger.SendMessage("ShowPopup", "", "", new object[] { "CreatePath", BaseNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>() });
        }

        void CreatePathItem(string path, int index)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            EmptyPathListTextObj.SetActive(false);

            GameObject itemGo = Instantiate(PathItemPrefab, PathsContent);
            PathItem item = itemGo.GetComponent<PathItem>();
            item.Init(new BasePathSegmentNodeController.PathModel(path));
            itemGo.transform.SetSiblingIndex(index);
        }

        public void OnSearchName(TMP_InputField input)
        {
            // Input over UI stays off while the search field is being edited; OnSearchDeselected
            // turns it back on.
            FendaTo.Framework.PopupManager.AllowInputOverUI = false;
            SearchName = input.text.ToUpper();
            ListAllPaths();
        }

        public void OnSearchDeselected()
        {
            FendaTo.Framework.PopupManager.AllowInputOverUI = true;
        }
    }
}
