/*
 * Manages the background and border meshes of an annotation frame. It swaps between an opaque and
 * a transparent material depending on the alpha of the colour being applied. Init must run first,
 * because it caches the renderers and measures the border that the color setters and size deltas
 * rely on.
 */
using TMPro;
using UnityEngine;

namespace Annotations
{
    [System.Serializable]
    public class AnnotationBackground
    {
        [SerializeField]
        private Material TransparentMaterial;

        [SerializeField]
        private Material OpaqueMaterial;

        [HideInInspector]
        public MeshRenderer BackgroundRenderer;
        [HideInInspector]
        public MeshRenderer BorderRenderer;

        public Vector3 OrgBorderSize { get; set; } = Vector3.zero;
        public GameObject BaseObject { get; set; }
        public MeshFilter Background;
        public MeshFilter Border;
        public float FrameWidthBuffer;
        public float FrameHeightBuffer;
        public float BorderWidthDelta { get; set; }
        public float BorderHeightDelta { get; set; }

        public void Init()
        {
            // BaseObject is taken to be the Background mesh's parent.
            this.BaseObject = this.Background.transform.parent.gameObject;
            this.BackgroundRenderer = this.Background.GetComponent<MeshRenderer>();
            this.BorderRenderer = this.Border.GetComponent<MeshRenderer>();
            // Both renderers start on the opaque material.
            this.BackgroundRenderer.material = this.OpaqueMaterial;
            this.BorderRenderer.material = this.OpaqueMaterial;
            // The border's real size is its mesh bounds multiplied by its local scale; for
            // example, bounds 1×0×1 at scale 2 gives 2×0×2.
            this.OrgBorderSize = Vector3.Scale(this.Border.mesh.bounds.size, this.Border.transform.localScale);
            // Gap between border and background: with a background x scale of 0.9 and a border
            // width of 2, the delta is (1 − 0.9) × 2 = 0.2. The height uses the z axis in the same
            // way.
            this.BorderWidthDelta = (1f - this.Background.transform.localScale.x) * this.OrgBorderSize.x;
            this.BorderHeightDelta = (1f - this.Background.transform.localScale.z) * this.OrgBorderSize.z;
            // Both meshes stay hidden after Init until something activates them.
            this.Background.gameObject.SetActive(false);
            this.Border.gameObject.SetActive(false);
        }

        public void SetBackgroundColor(Color c)
        {
            // Any alpha below 1 selects the transparent material. The colour is set only after the
            // swap, so it lands on the material actually in use.
            if (c.a < 1f)
                this.BackgroundRenderer.material = this.TransparentMaterial;
            else
                this.BackgroundRenderer.material = this.OpaqueMaterial;

            this.BackgroundRenderer.material.color = c;
        }

        public void SetBorderColor(Color c)
        {
            if (c.a < 1f)
                this.BorderRenderer.material = this.TransparentMaterial;
            else
                this.BorderRenderer.material = this.OpaqueMaterial;

            this.BorderRenderer.material.color = c;
        }
    }
}
