/*
 * Drives one row of the path list: a toggle that selects the path, an editable name field and a
 * count of the runs on the path. Init stores the path model, shows its pretty name and subscribes
 * to path and run messages. It also copies the current selection and run count into the row.
 * Selection goes both ways: toggling sends PathItemSelected and calls SelectPath, while incoming
 * PathSelected or PathItemSelected messages set the toggle without running its handler. Editing
 * the name renames the path through BasePathSegmentNodeController and keeps the model it returns.
 */
using UnityEngine;
using UnityEngine.UI;
using DraraVel;
using DraraVel.Eventing;

using TMPro;
using FendaTo.Framework;

namespace Bubbles_ME.Wiring {
    public class PathItem : ODD_Behaviour
    {
        [SerializeField] Toggle SelectToggle;
        [SerializeField] TMP_InputField PathName;
        [SerializeField] Image ToggleBackground;
        /// <summary>
        /// Copied from ToggleBackground in Init and passed to SelectPath as the highlight color; it
        /// keeps its default value when no background image is assigned.
        /// </summary>
        Color BackgroundColor;

        ColorBlock OriginalColors;

        [SerializeField] TextMeshProUGUI NumberOfRuns;

        private BasePathSegmentNodeController.PathModel PathModel;

        public void Init(BasePathSegmentNodeController.PathModel path)
        {
            PathModel = path;

            OriginalColors = PathName.colors;

            // Set without notifying, so the field's change handlers do not run while the row is
            // being filled in.
            PathName.SetTextWithoutNotify(PathModel.PrettyName);

            
            Messenger.AddMessageListener(OnPathSelected, "PathSelected");
            Messenger.AddMessageListener(OnPathSelected, "PathItemSelected");
            Messenger.AddMessageListener(OnPathUpdated, "PathUpdated");
            Messenger.AddMessageListener(OnRunUpdated, "RunUpdated");
            // Deleting or creating a run is handled the same way as an update: each one just
            // recounts the runs on this path.
            Messenger.AddMessageListener(OnRunUpdated, "RunDeleted");
            Messenger.AddMessageListener(OnRunUpdated, "RunCreated");
            if (BasePathSegmentNodeController.SelectedPath == PathModel.name)
            {
                SelectToggle.isOn = true;
            }

            NumberOfRuns.text = $"{Run.GetRunCountByPath(PathModel.name)}";

            if (ToggleBackground != null)
            {
                BackgroundColor = ToggleBackground.color;
            }
        }

        void OnRunUpdated(string eventFilter, object[] p)
        {
            int count = Run.GetRunCountByPath(PathModel.name);
            if (count == 0)
            {
                // When no runs match the stored name, the count is retried with the pretty name
                // inside the full name swapped for the field's current text. For example, a name
                // containing "A" with the field reading "B" is retried with "B" in its place.
                count = Run.GetRunCountByPath(PathModel.name.Replace(PathModel.PrettyName, PathName.text));
            }
            NumberOfRuns.text = $"{count}";
        }
        void OnPathUpdated(string eventFilter, object[] p)
        {
            string filterParam = Messenger.ParseEventType(eventFilter);

            // Matches when either the first parameter or the event filter equals this row's path
            // name; the second parameter then replaces the whole model.
            if (Messenger.ParseParam<string>(p, 0) == PathModel.name || filterParam == PathModel.name)
            {
                PathModel = Messenger.ParseParam<BasePathSegmentNodeController.PathModel>(p, 1);

                NumberOfRuns.text = $"{Run.GetRunCountByPath(PathModel.name)}";
            }
        }
        void OnPathSelected(string eventFilter, object[] p)
        {
            string filterParam = Messenger.ParseEventType(eventFilter);

            if (SelectToggle != null)
            {
                if (PathModel.name == filterParam)
                {
                    if (!SelectToggle.isOn)
                        SelectToggle.SetIsOnWithoutNotify(true);
                }
                else
                {
                    if (SelectToggle.isOn)
                        SelectToggle.SetIsOnWithoutNotify(false);
                }
            }

        }

        public void OnRemovePath()
        {
            BasePathSegmentNodeController.DeletePath(PathModel.name);
        }

        public void OnToggleSelect()
        {
            if (SelectToggle.isOn)
            {
                // Announces this path to listeners of PathItemSelected, which include the other
                // rows; SelectPath then highlights it with the saved background color.
                Messenger.SendMessageImmediate("PathItemSelected", PathModel.name);

                BasePathSegmentNodeController.SelectPath(PathModel.name, BackgroundColor, false, true);

            }
            else
            {
                // Unchecking clears the selection by selecting an empty path name.
                BasePathSegmentNodeController.SelectPath("");
            }
        }

        public void OnInputSelect()
        {
            // Input over the UI stays off while the name is being typed; OnInputDeselected turns
            // it back on.
            PopupManager.AllowInputOverUI = false;
        }

        public void OnInputDeselected()
        {
            PopupManager.AllowInputOverUI = true;
        }
        public void OnPathNameChange()
        {
            if (PathName.text != PathModel.PrettyName)
            {
                PathModel = BasePathSegmentNodeController.RenamePath(PathModel, PathName.text);
            }

        }
    }

}
