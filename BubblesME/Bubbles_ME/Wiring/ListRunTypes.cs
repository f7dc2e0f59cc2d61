/*
 * Lists run types as RunTypeItem rows in the order WiringData returns them, rebuilding the list at
 * start and on RunTypeCreated, RunTypePatched or RunTypeDeleted. It also hosts a colour picker
 * shared through messages: an OpenColorPicker message supplies a start colour and an event type,
 * and closing the picker sends the chosen colour back with that same event type as its filter.
 */
using FendaTo.Framework;
using System.Collections.Generic;
using DraraVel;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RestService;

namespace Bubbles_ME.Wiring
{
    public class ListRunTypes : MyMonoBehaviour
    {
        [SerializeField] Transform RunTypesContent;
        [SerializeField] GameObject RunTypeItemPrefab;
        [SerializeField] GameObject EmptyRunTypeListTextObj;
        [SerializeField] GameObject ColorPickerFrame;
        [SerializeField] HSVPicker.ColorPicker ColorPicker;
        [SerializeField] UIPopup UIPopup;

        /// <summary>
        /// Held from OpenColorPicker until OnColorPickerClose; a second open before closing
        /// replaces it, so the reply goes to the latest requester.
        /// </summary>
        private string ColorPickerEventType;

        void Start()
        {
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeCreated");
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypePatched");
            Messenger.AddMessageListener(UpdateRunTypes, "RunTypeDeleted");
            Messenger.AddMessageListener(OpenColorPicker, "OpenColorPicker");

            UpdateRunTypes();
        }

        /// <summary>
        /// The body runs synchronously; the parameters only fit the Messenger listener signature
        /// and are ignored.
        /// </summary>
        async void UpdateRunTypes(string filter = "", object[] p = null)
        {
            ListAllRunTypes();
        }

        void ListAllRunTypes()
        {
            DeleteRunTypes();
            var runTypes = WiringData.GetAllRunTypes();
            CreateRunTypes(runTypes);

            RunTypesContent.gameObject.SetActive(true);
        }

        void DeleteRunTypes()
        {
            if (RunTypesContent != null && RunTypesContent.childCount > 0)
            {
                for (int i = RunTypesContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(RunTypesContent.GetChild(i).gameObject);
                }
            }
        }

        void CreateRunTypes(List<RunType> runTypes)
        {
            if (runTypes == null)
            {
                return;
            }

            int index = 0;
            foreach (RunType runType in runTypes)
            {
                // index is advanced even for a null entry that CreateRunTypeItem skips, so each
                // row keeps its position from the original list.
                CreateRunTypeItem(runType, index++);
            }
        }

        void CreateRunTypeItem(RunType runType, int index)
        {
            if (runType == null)
            {
                return;
            }

            EmptyRunTypeListTextObj.SetActive(false);

            GameObject itemGo = Instantiate(RunTypeItemPrefab, RunTypesContent);
            RunTypeItem item = itemGo.GetComponent<RunTypeItem>();
            item.Init(runType, index);
            itemGo.transform.SetSiblingIndex(index);
        }

        private void OpenColorPicker(string filter, object[] p)
        {
            // Parameter 0 is the colour the picker starts from.
            var startColor = Messenger.ParseParam<Color>(p, 0);
            ColorPickerEventType = Messenger.ParseEventType(filter);

            // Without a frame or picker the event type is still stored, but nothing opens.
            if (ColorPickerFrame != null && ColorPicker != null)
            {
                ColorPicker.CurrentColor = startColor;
                ColorPickerFrame.SetActive(true);
            }
        }

        public void OnCreateNewRunType()
        {
            PopupManager.PropertiesEnabled = false;
            Messenger.SendMessage("ShowPopup", new object[]{"CreateRunType"});
        }

        public void OnColorPickerClose()
        {
            ColorPickerFrame.SetActive(false);
            Messenger.SendMessage("ColorPickerColsed", ColorPickerEventType, new object[] { ColorPicker.CurrentColor });
        }

        public void OnSearchType(TMP_InputField input)
        {
            // Only the input-over-UI flag changes here; SearchTypeDeselected restores it.
            PopupManager.AllowInputOverUI = false;
        }

        public void SearchTypeDeselected()
        {
            PopupManager.AllowInputOverUI = true;
        }
    }
}
