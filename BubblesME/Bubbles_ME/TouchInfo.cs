using RestIntegration;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace Bubbles_ME
{
    /// <summary>
    /// Holds one touch's hit result; everything is resolved once in the constructor.
    /// </summary>
    [System.Serializable]
    public class TouchInfo
    {
        public int TouchId;                 // Get The Touch Id when it was touched.
        public Vector2 TouchPosition;       // Get The Position Vector when the touch was first pressed
        public Vector2 TouchObjOffset = Vector2.zero;
        public Vector3 Touch3DObjPosition;  // Get The Position when it's actually touched

        public string TouchTag;

        public GameObject RaycastedObject;  // Store the Meta Object;
        public Rigidbody RayObj_RB;
        public CollisionEffects RayObj_CE;
        public BubbleMarker RayObj_BM;

        public string Obj_name;

        public bool Info_IsSuccessful;

        public Camera TouchCamera;
        public bool EnableLongTap;

        public NodeSync NodeSync;

        public TouchInfo(int id, Vector2 Touch_Pos, Camera Touch_Camera, bool SingleTap = false)
        {
            TouchId = id;
            TouchPosition = Touch_Pos;
            TouchCamera = Touch_Camera;

            TouchTag = GetHitObjectTag(TouchPosition);

            if (TouchTag == "UI")
                return; // If it is hit an UI component, stop the method

            // Nothing counted was hit, so RaycastedObject is still null and the switch below would
            // fail.
            if (string.IsNullOrEmpty(TouchTag))
                return; // If Did not hit a valid object, return



            switch (TouchTag)
            {
                case "ScaleMarker":
                    var x = RaycastedObject.transform.localPosition;
                    break;
                case "BubbleMarker":
                    // The BubbleMarker component sits two levels above the collider that was hit.
                    RayObj_BM = RaycastedObject.transform.parent.parent.GetComponent<BubbleMarker>();
                    EnableLongTap = true;
                    break;
                default:
                    RayObj_RB = RaycastedObject.GetComponentInParent<Rigidbody>();
                    RayObj_CE = RaycastedObject.GetComponentInParent<CollisionEffects>();
                    NodeSync = RaycastedObject.GetComponentInChildren<NodeSync>();
                    break;
            }


            // Only single taps go on to record the offset; for the other cases Info_IsSuccessful
            // stays false.
            if (!SingleTap)
                return;

            Info_IsSuccessful = true;

            // Record the Object position when your finger is pricked on.
            var Touch_ScreenPos = TouchCamera.WorldToScreenPoint(Touch3DObjPosition);
            // The offset keeps the object at the same spot under the finger while dragging, e.g.
            // touch (500,300) with the object drawn at (480,310) gives (20,-10).
            TouchObjOffset = TouchPosition - new Vector2(Touch_ScreenPos.x, Touch_ScreenPos.y);
        }

        string GetHitObjectTag(Vector2 Pos)
        {
            // The simulator tracks each touch by its own id, while on device -1 is passed, which
            // Unity treats as the mouse pointer.
            int pointerID = TouchManager.IsUnitySimulator
               ? TouchId
               : -1;

            if (EventSystem.current.IsPointerOverGameObject(pointerID))
                return "UI";

            string Tag = "";

            Ray r = TouchCamera.ScreenPointToRay(Pos);
            RaycastHit[] hit = new RaycastHit[20];
            // The buffer holds at most 20 hits; any further hits along the ray are dropped, and
            // the hits that are returned come in no guaranteed order, so the nearest one is found
            // by comparing distances.
            Physics.RaycastNonAlloc(r, hit, Mathf.Infinity);
            var MinDist = Mathf.Infinity;

            foreach (RaycastHit h in hit)
            {
                // Slots the raycast did not fill keep a null collider, so the first null marks the
                // end of the real hits.
                if (h.collider == null) break;
                if (h.collider != null)
                {
                    // If you hit the Floor and RoomPlane, then reset the position to let you create a new object.
                    if (h.collider.isTrigger || h.collider.tag == "Floor" || h.collider.tag == "RoomPlane")  // Description: The Floor and RoomPlane dosen't have rigidbody, and the Marker's rigidbody is setted untrigger.
                    {
                        if (h.distance < MinDist)
                        {
                            MinDist = h.distance;
                            Tag = h.collider.tag;

                            RaycastedObject = h.collider.gameObject;
                            Obj_name = RaycastedObject.name;
                            Touch3DObjPosition = RaycastedObject.transform.position;
                        }
                    }
                }
            }
            return Tag;
        }

        bool IsPointerOverUIObject()
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(TouchPosition.x, TouchPosition.y);
            var results = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            
            return results.Count > 0;
        }
    }
}
