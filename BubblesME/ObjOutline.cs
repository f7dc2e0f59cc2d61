using UnityEngine;

/// <summary>
/// Outline drawn around one object; OutlineObjects removes these to clear an outline.
/// </summary>
public class ObjOutline : MonoBehaviour
{
}
