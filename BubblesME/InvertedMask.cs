using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An Image whose stencil test passes only where the mask is not drawn. This cuts a hole through
/// the masked content.
/// </summary>
public class InvertedMask : Image
{
    // Stencil Comparison
    // Always	= 8,
    // Greater	= 5,
    // GEqual	= 7,
    // Equal	= 3,
    // NotEqual	= 6,
    // LEqual	= 4,
    // Less	= 2,
    // Never	= 1,
    private Material m_InvertedMaterial;
    private Material m_InvertedBase;

    public override Material materialForRendering
    {
        get
        {
            // A copy of the base material is made once per base material and kept. Changing the
            // base material in place would change every graphic that shares it.
            Material baseMaterial = base.materialForRendering;
            if (m_InvertedMaterial == null || m_InvertedBase != baseMaterial)
            {
                if (m_InvertedMaterial != null) Destroy(m_InvertedMaterial);
                m_InvertedBase = baseMaterial;
                m_InvertedMaterial = new Material(baseMaterial);
                m_InvertedMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            }
            return m_InvertedMaterial;
        }
    }

    protected override void OnDestroy()
    {
        if (m_InvertedMaterial != null) Destroy(m_InvertedMaterial);
        base.OnDestroy();
    }
}
