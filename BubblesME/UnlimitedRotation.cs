/*
 * Spins its transform continuously about one local axis, scaled by frame time so the rate does not
 * depend on frame rate.
 */
using UnityEngine;

public class UnlimitedRotation : MonoBehaviour
{
    public enum Axis { X, Y, Z };

    [SerializeField] float SpeedInDegPerSec = 360f;

    [SerializeField] private bool flipDirection;
    [SerializeField] Axis axis = Axis.Z;

    void Update()
    {
        // At the default 360°/s a 0.5 s frame gives -180°, or +180° with flipDirection.
        var rot = -SpeedInDegPerSec * Time.deltaTime;

        if(flipDirection)
        {
            rot *= -1f;
        }
        
        switch (axis)
        {
            case Axis.X:
                transform.Rotate(Vector3.right *rot);
                break;
            case Axis.Y:
                transform.Rotate(Vector3.up * rot);
                break;
            case Axis.Z:
                transform.Rotate(Vector3.forward * rot);
                break;
            default:
                break;
        }
    }
}
