/*
 * Builds debug scene objects that show computed wall ends and walls, so room calculations can be
 * inspected while drawing. GenerateRoomMarkers first clears earlier markers through
 * DestroyAllRoomMarkers, then spawns one marker per wall end and one per wall, recording each in a
 * static dictionary keyed by Id. The first call to DestroyAllRoomMarkers only creates those
 * dictionaries, and generation relies on that before it adds anything. EnableAllRoomMarkers shows
 * or hides every recorded marker and does nothing if none were ever generated. Because the
 * dictionaries are static, every DebugRooms instance shares one marker set.
 */
using UnityEngine;
using static Bubbles_ME.RoomsUtils;
using System.Collections.Generic;
using Bubbles_ME_Data;

namespace Bubbles_ME
{
    public class DebugRooms : MonoBehaviour
    {
        [SerializeField] DebugMarkers markers;
        static Dictionary<string, GameObject> wallEndObjs;
        static Dictionary<string, GameObject> wallObjs;

        [SerializeField]
        int maxUpdates = 10;

        /// <summary>
        /// Markers are scaled to twice this radius, so the default of 0.1524 gives a marker 0.3048
        /// across.
        /// </summary>
        [SerializeField]
        static float mergeDetectionRadius = 0.1524f;

        /// <summary>
        /// Generates debug objs in draw mode to test rooms calculations
        /// </summary>
        /// <param name="wallDict"> All walls placed in the current canvas</param>
        /// <param name="wallEndsDict"> All the detected merge points (even if not merged) </param>
        /// <param name="debugMarkers"> The debug Assets</param>
        public static void GenerateRoomMarkers(Dictionary<string, Wall> wallDict, Dictionary<string, WallEnd> wallEndsDict, DebugMarkers debugMarkers)
        {
            // Must come first: it creates the dictionaries on the first call and removes earlier
            // markers, so the Add calls below neither hit a null dictionary nor throw on an Id
            // already present.
            DestroyAllRoomMarkers();

            //Generate the wall merge points
            foreach (var w in wallEndsDict.Values)
            {
                var temp = GameObject.Instantiate(debugMarkers.wallEndMarkerPrefab, Vector3.zero, Quaternion.identity, debugMarkers.wallEndMarkersParent);
                // Lifted 0.05 above the wall end so the marker shows above the floor.
                temp.transform.localPosition = w.Position3D + (Vector3.up * 0.05f);
                temp.transform.localScale = Vector3.one * mergeDetectionRadius * 2;
                temp.GetComponent<TestWallEndMarker>().WallEndData = w;
                temp.name = "WallEnd_" + w.Id;
                // Throws ArgumentException if two wall ends share an Id.
                wallEndObjs.Add(w.Id, temp);

                // Each marker gets its own copy, so setting its colour leaves grayMat untouched.
                var newMat = new Material(debugMarkers.grayMat);
                
                // Gray ends keep the copied material's own colour.
                if(w.color != Color.gray)
                    newMat.color = w.color;
                
                temp.GetComponent<MeshRenderer>().sharedMaterial = newMat;
            }

            //Generate walls for reference
            foreach (var w in wallDict.Values)
            {
                // Midpoint of the wall's two ends.
                Vector3 pos = (w.LeftEnd.Position3D + w.RightEnd.Position3D) * 0.5f;
                // Places the marker on top of the parent node, using its y scale as height, plus
                // half the marker's own height.
                pos.y = w.ParentNode.transform.localScale.y + debugMarkers.wallMarkerPrefab.transform.localScale.y / 2f;

                // The 2D end-to-end distance becomes the marker's z scale, so the marker spans the
                // full wall.
                float wallLength = Vector2.Distance(w.LeftEnd.Position2D, w.RightEnd.Position2D);
                Vector3 scale = new Vector3(debugMarkers.wallMarkerPrefab.transform.localScale.x,
                    debugMarkers.wallMarkerPrefab.transform.localScale.y, wallLength);

                // Atan2(dx, dy) gives the yaw that turns local z onto the wall direction; for ends
                // (0,0) and (1,0) it gives Atan2(1, 0) = π/2, which is 90 degrees.
                float yRot = Mathf.Atan2((w.RightEnd.Position2D.x - w.LeftEnd.Position2D.x),
                    (w.RightEnd.Position2D.y - w.LeftEnd.Position2D.y));
                Quaternion rot = Quaternion.Euler(new Vector3(0, yRot * Mathf.Rad2Deg, 0));

                var temp = GameObject.Instantiate(debugMarkers.wallMarkerPrefab, Vector3.zero, rot, debugMarkers.wallMarkersParent);
                temp.transform.localPosition = pos;
                temp.transform.localScale = scale;
                temp.GetComponent<TestWallMarker>().WallData = w;
                temp.name = "Wall_" + w.Id;
                wallObjs.Add(w.Id, temp);
            }
        }

        public static void DestroyAllRoomMarkers()
        {
            if (wallEndObjs == null || wallObjs == null)
            {
                wallEndObjs = new Dictionary<string, GameObject>();
                wallObjs = new Dictionary<string, GameObject>();
                return;
            }

            foreach (var wm in wallEndObjs.Values)
            {
                // Unity's Destroy takes effect at the end of the frame, while the dictionary is
                // cleared at once.
                Destroy(wm);
            }

            wallEndObjs.Clear();

            foreach (var wm in wallObjs.Values)
            {
                Destroy(wm);
            }

            wallObjs.Clear();
        }

        /// <summary>
        /// Hides the debug walls in testing scenes when not drawing
        /// </summary>
        /// <param name="status"> Show or hide</param>
        public static void EnableAllRoomMarkers(bool status)
        {
            // Without a previous generation there is nothing to toggle, and the dictionaries are
            // left uncreated.
            if (wallEndObjs == null || wallObjs == null)
            {
                return;
            }

            foreach (var wm in wallEndObjs.Values)
            {
                wm.SetActive(status);
            }

            foreach (var wm in wallObjs.Values)
            {
                wm.SetActive(status);
            }

        }    

        [System.Serializable]
        public class DebugMarkers
        {
            public GameObject wallEndMarkerPrefab;
            public GameObject wallMarkerPrefab;
            public Transform wallEndMarkersParent;
            public Transform wallMarkersParent;
            public Material grayMat;
        }
    }
}
