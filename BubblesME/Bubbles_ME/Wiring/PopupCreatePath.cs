/*
 * Runs the create-path popup. On Start it reads the segment node list passed with the CreatePath
 * popup parameters, then turns off the properties panel and input over the UI. The create button
 * is enabled only while the name is not empty. Creating a path or closing the popup turns both
 * settings back on and closes it.
 */
using UnityEngine;
using TMPro;

using UnityEngine.UI;
using FendaTo.Framework;
using System.Collections.Generic;

namespace Bubbles_ME.Wiring {
    public class PopupCreatePath : MyMonoBehaviour
    {
        [SerializeField] TMP_InputField PathName;
        [SerializeField] Button CreatePathButton;
        [SerializeField] UIPopup UIPopup;
        List<BasePathSegmentNodeController> SelectedSegments;

        void Start()
        {
            object[] p = PopupManager.GetPopupParameters("CreatePath", true);

            SelectedSegments = aja.ParseParam<List<BasePathSegmentNodeController>>(p, 1);

            PopupManager.PropertiesEnabled = false;
            PopupManager.AllowInputOverUI = false;
        }


        public void OnChangePathName()
        {
            CreatePathButton.interactable = !string.IsNullOrEmpty(PathName.text);
        }
        public void OnAddNewPath()
        {
            // Disabled first so a second click cannot create the same path twice.
            CreatePathButton.interactable = false;
            BasePathSegmentNodeController.CreatePath(PathName.text, SelectedSegments);
            PopupManager.PropertiesEnabled = true;
            PopupManager.AllowInputOverUI = true;
            UIPopup.CloseMe();
        }
        public void OnClose()
        {
            PopupManager.PropertiesEnabled = true;
            PopupManager.AllowInputOverUI = true;
            UIPopup.CloseMe();
        }
    }
}
