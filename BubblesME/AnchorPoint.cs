using System;
using UnityEngine;

/// <summary>
/// The AR placement marker; corners are added where it stands. The AR tracking raises
/// trackPlaneEvent once a plane lies under it, so without a device it is never raised.
/// </summary>
public class AnchorPoint : MonoBehaviour
{
    public event Action trackPlaneEvent;

    /// <summary>
    /// True while the marker places an opening instead of a wall corner.
    /// </summary>
    public bool IsOpening { get; private set; }

    public void anchorIsOpening()
    {
        IsOpening = true;
    }
}
