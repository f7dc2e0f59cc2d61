/*
 * Holds inspector references for a VR camera rig, its post-processing volume, gyro pose driver and
 * AR Foundation session objects, with two movement flags and no behavior of its own.
 */
using DraraVel.Eventing;
using UnityEngine.XR.ARFoundation;
using UnityEngine;
using DraraVel;
using UnityEngine.SpatialTracking;
using UnityEngine.Rendering;

public class VRCam : MonoBehaviour
{
    public bool MovementOnly = false;
    public GameObject VRSettings;
    public Camera VRCamera;
    public Volume Post;
    public TrackedPoseDriver GyroPose;



    public ARCameraManager ARManager;
    public ARSessionOrigin ARSessionOrigin;
    public ARSession ARSession;
    public bool AllowMovement=false;

}
