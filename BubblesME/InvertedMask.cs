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
    public override Material materialForRendering
    {
        get
        {
            // This builds a new Material every time the property is read. Changing the base
            // material in place would change every graphic that shares it.
            Material result = new Material(base.materialForRendering);
            result.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return result;
        }
    }
}
