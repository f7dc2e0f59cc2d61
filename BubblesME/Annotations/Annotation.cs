/*
 * Holds inspector references to a box collider, a TextMeshPro label, a NodeSync and a camera. The
 * class declares no behaviour beyond what MyMonoBehaviour provides.
 */
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FendaTo.Framework;
using RestIntegration;

namespace Annotations
{
    public class Annotation : MyMonoBehaviour
    {
        [SerializeField]
        private BoxCollider BoxCollider;

        [SerializeField]
        private TextMeshPro TMP_Annotation;

        [SerializeField]
        private NodeSync NodeSync;

        [SerializeField]
        private Camera Camera;
    }
}
