/*
 * Moves a camera rig to the asset given in a message and sets the zoom. The rig jumps to the
 * asset's world position, and the child camera is placed ZoomIn along the rig's local z axis.
 */
using UnityEngine;
using DraraVel;
using DraraVel.Eventing;
using RestService;

namespace TaskTracker
{
    public class TaskTrackerMoveCamera : MyMonoBehaviour
    {
        [SerializeField] private Transform Camera;
        [SerializeField] private float ZoomIn;
        private void Start()
        {
            aja.AddMessageListener(TaskTrakerMoveCameraToAsset, "TaskTrakerMoveCameraToAsset");
        }
        public void TaskTrakerMoveCameraToAsset(string filter, object[] p)
        {
            Transform selectedAsset = aja.ParseParam<Transform>(p, 0);
            transform.position = selectedAsset.position;
            Camera.localPosition = new Vector3(0, 0, ZoomIn);
        }
    }
}
