/*
 * Acts as the AR drawing screen's button handler. A static Instance is set in Awake. Each handler
 * forwards to ExperienceHandler, LinesController or AnchorPoint and then refreshes the Undo, Redo
 * and Finish buttons from LinesController.sLinesList.Count. The Animator's "Maximize" bool
 * switches the mini-map between full size and minimized. Popups and the version label are driven
 * through aja messages rather than direct references.
 */
using ARMeasure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;

namespace AR_UI
{
    public class UIManager : MyMonoBehaviour
    {
        public static UIManager Instance;

        public GameObject Tips;

        public Animator Animator;
        public ExperienceHandler ExperienceHandler;
        public LinesController LinesController;
        public AnchorPoint AnchorPoint;
        public Button_FinishedDrawing ButtonFinishedDrawing;
        public Button ButtonUndo;
        public Button ButtonRedo;
        public TextMeshProUGUI Measurement;

        public override void Awake()
        {
            base.Awake();
            // Instance is assigned after base.Awake, so whichever UIManager awakens last becomes
            // the one reached through UIManager.Instance.
            Instance = this;
        }

        private void Start()
        {
            Tips.SetActive(true);
            // The version number is hidden while the AR screen is active; ExtrudeDrawing and Close
            // send true to show it again.
            aja.SendMessage("ShowVersionNumber", "", "", new object[] { false });
        }

        public void Init()
        {

        }

        public void AddWall()
        {
            ExperienceHandler.AddCorner();
            // In LiDar mode the Finish button is not refreshed here.
            if (!ExperienceHandler.LiDarMode)
                UpdateFinishedDrawing();
            ButtonUndo.interactable = true;
        }

        public void AddOpening()
        {
            ExperienceHandler.AddOpening();
            LinesController.placingOpening();
            AnchorPoint.anchorIsOpening();
        }

        public void UpdateFinishedDrawing()
        {
            // Finishing needs more than one line: with 2 lines the button is enabled, with 1 or 0
            // it is disabled.
            ButtonFinishedDrawing.EnableMe(LinesController.sLinesList.Count > 1);
        }

        public void FinishedDrawing()
        {
            Animator.SetBool("Maximize", true);
        }

        public void NewDrawing()
        {
            // Only shows the confirmation popup; the actual wipe happens in NewDrawingContinue.
            aja.SendMessage("ShowPopup", new object[] { "ARNewDrawing" });
        }

        public void NewDrawingContinue()
        {
            ExperienceHandler.DeleteEverything();
            Animator.SetBool("Maximize", false);

            if (!ExperienceHandler.LiDarMode)
                UpdateFinishedDrawing();
            // After everything is deleted there is nothing to undo.
            ButtonUndo.interactable = false;
        }

        public void ExtrudeDrawing()
        {
            Debug.Log("ARDone");
            ExperienceHandler.ARDone(true);
            aja.SendMessage("ShowVersionNumber", "", "", new object[] { true });
        }

        public void MinimizeMiniMap()
        {
            Animator.SetBool("Maximize", false);
        }

        public void Undo()
        {
            Debug.Log("Undo");
            ExperienceHandler.UndoLast();
            ButtonRedo.interactable = true;
            // Undo stays available while any line remains; for example, going from 1 line to 0
            // disables it.
            ButtonUndo.interactable = LinesController.sLinesList.Count > 0;
            UpdateFinishedDrawing();
        }

        public void Redo()
        {
            Debug.Log("Redo");
            Debug.Log("Undo");
            ExperienceHandler.RedoLast();
            // Redo is switched off after one redo and is only switched back on by Undo.
            ButtonRedo.interactable = false;
            ButtonUndo.interactable = LinesController.sLinesList.Count > 0;
        }

        public void Settings()
        {
            aja.SendMessage("ShowPopup", new object[] { "ARSettings" });
        }

        public void Close()
        {
            Debug.Log("Close");
            ExperienceHandler.ARDone(false);
            aja.SendMessage("ShowVersionNumber", "", "", new object[] { true });
        }

        public void UpdateMeasurement(string length)
        {
            // The object toggled is the Measurement text's grandparent, so the whole container
            // becomes visible before the text is written.
            var parent = Measurement.transform.parent.gameObject.transform.parent.gameObject;

            if (!parent.activeInHierarchy)
                parent.SetActive(true);

            Measurement.text = length;
        }
    }
}
