/*
 * Turns this object toward a camera every frame. Until Init supplies a camera, it works from the
 * main camera: an orthographic main camera gets a fixed -90° X tilt, while a perspective one is
 * looked at and can then have its Z, or its X and Z, rotation zeroed. Once a camera is set, it
 * simply looks at that camera.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    
    private Camera MasterCamera;
    public bool xRot = false;
    public bool RemoveZRot = false;
    public bool OnlyYRot;

    void Update()
    {
        if(MasterCamera == null)
        {
            if (Camera.main.orthographic)
            {
                transform.rotation = Quaternion.Euler(-90f, 0, 0);
            } else
            {
                transform.LookAt(Camera.main.transform.position, Vector3.up);

                if (RemoveZRot)
                {
                    transform.localRotation = Quaternion.Euler(new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0));
                }

                // This runs after the RemoveZRot step and replaces the whole rotation, so OnlyYRot
                // wins whenever both flags are on.
                if (OnlyYRot)
                {
                    transform.localRotation = Quaternion.Euler(new Vector3(0, transform.localEulerAngles.y, 0));
                }
            }           
        } else
        {
            if (xRot)
            {
                transform.LookAt(MasterCamera.gameObject.transform.position);
            } else
            {
                transform.LookAt(MasterCamera.gameObject.transform.position, Vector3.up);
            }
        }
    }

    public void Init(Camera camera)
    {
        MasterCamera = camera;
    }   
}
