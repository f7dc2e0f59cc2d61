/*
 * Enables a single edit button when an "ActivateEditAnnotation" message arrives and dims it on
 * "DeactivateEditAnnotation". It remembers the node id and controller from the activating message.
 * On click it opens the "Annotations" popup with those values and disables itself again.
 */
using FendaTo.Framework;
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;

namespace Annotations
{
    public class AnnotationEditButton : MyMonoBehaviour
    {
        [SerializeField]
        private Button Button;

        [SerializeField]
        private Image Image;

        private string NodeId;
        private BaseNodeController bnc;

        private void Start()
        {
            // Listeners are registered in Start, so activation messages sent before Start are not
            // received.
            this.aja.AddMessageListener(ActivateEditAnnotation, "ActivateEditAnnotation", "", "");
            this.aja.AddMessageListener(DeactivateEditAnnotation, "DeactivateEditAnnotation", "", "");
        }

        public void ActivateEditAnnotation(string filter, object[] p)
        {
            // Message parameter 0 is the node id and parameter 1 is the BaseNodeController.
            this.NodeId = this.aja.ParseParam<string>(p, 0);
            this.bnc = this.aja.ParseParam<BaseNodeController>(p, 1);
            this.Button.interactable = true;
            this.Image.color = Color.white;
        }

        public void DeactivateEditAnnotation(string filter, object[] p)
        {
            // The null checks let a deactivate message arrive even when Button or Image is
            // unassigned.
            if (this.Button != null)
                this.Button.interactable = false;

            if (this.Image != null)
                this.Image.color = new Color(1f, 1f, 1f, .5f);
        }

        public void OnClick()
        {
            // The payload order is "Annotations", node id, controller, which puts the controller
            // at index 2 — the index PopupAnnotations.Start reads back.
            this.aja.SendMessage("ShowPopup","","","Annotations", this.NodeId, this.bnc);
            // Clicking leaves the button in the same disabled, half-transparent state as
            // DeactivateEditAnnotation.
            this.Button.interactable = false;
            this.Image.color = new Color(1f, 1f, 1f, .5f);
        }
    }
}
