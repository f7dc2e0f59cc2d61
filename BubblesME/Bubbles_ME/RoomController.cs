using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

using Bubbles_ME_Data;
using RestIntegration;
using static Bubbles_ME.RoomsUtils;
using BubblesUtil;
using DraraVel;
using DraraVel.Eventing;
using FendaTo.Framework;

namespace Bubbles_ME
{
    /// <summary>
    /// This class serializes the data for a specific Room, and controls its logic 
    /// like the way it looks and how to change its size
    /// </summary>
    public class RoomController : BaseNodeController
    {
        [SerializeField] private Room RoomData;

        #region Imports
        [Header("Room Presets")]

        [SerializeField] MeshRenderer ThisMeshRenderer;
        [SerializeField] MeshFilter ThisMeshFilter;
        [SerializeField] MeshCollider ThisMeshCollider;
        [SerializeField] TextMeshPro TextElement;
        [SerializeField] Material RoomMeshMat;

        private NodeSync ThisCardSync;
        
        public NodeModel RoomNode { get; set; }

        /// <summary>
        /// Order matters: RoomData is built from the border walls when missing, then the mesh is
        /// built, and only then is the sync set up.
        /// </summary>
        public void Init(NodeModel roomNode)
        {
            RoomNode = roomNode;
            UpdateTitle();

            if (RoomNode.RoomData == null)
            {
                RoomNode.RoomData = new Room
                {
                    BorderWalls = RoomNode.borderWalls.ToList()
                };
            }

            UpdateRoom(RoomNode.RoomData);

            // NodeSync is set up only when a mesh exists, so a room with no polygon gets no
            // material and no sync.
            if(ThisMeshFilter.mesh != null){
                GenerateMeshMaterial();
                ThisCardSync = GetComponent<NodeSync>();
                ThisCardSync.Init(RoomNode);
            }
            
            Messenger.AddMessageListener(OnRoomSelection, "SELECT_OBJECT", UniqueId, "TouchManager");
        }

        /// <summary>
        /// Event Handler when the room is selected
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="p"></param>
        private void OnRoomSelection(string filter, object[] p)
        {
            // The third message argument must be the selected GameObject; this fails if that
            // object has no RoomController.
            MEData.CurrentRoomNodeController = ((GameObject)p[2]).GetComponent<RoomController>();
            RoomsFactory.Instance.UpdateRoomEstimatesConfig();
            RoomsFactory.Instance.UpdateRoomCard();
        }

        #endregion
        
        #region Updating
        /// <summary>
        /// Update all formatted data in std format
        /// </summary>
        /// <param name="roomData"></param>
        public void UpdateRoom(Room roomData)
        {
            RoomNode.RoomData = roomData;
            RoomData = roomData;
            UpdateMesh();
            // Null until Init has created it, so earlier updates are not pushed to the sync.
            if (ThisCardSync != null)
                ThisCardSync.UpdateNodeData();
        }

        /// <summary>
        /// Updates the 3D text only
        /// </summary>
        public void UpdateTitle()
        {
            TextElement.text = RoomNode.Title;
            gameObject.name = RoomNode.Title;
        }
        #endregion

        #region Mesh Generation
        /// <summary>
        /// Generates mesh each time a room is created or a wall/point is updated on the room
        /// </summary>
        public void UpdateMesh()
        {
            ThisMeshFilter.mesh = GetRoomMesh();
            // The collider shares the filter's mesh so clicks match the drawn polygon; a null mesh
            // clears both.
            ThisMeshCollider.sharedMesh = ThisMeshFilter.mesh;

            var centroid = RoomData.GetRoomCentroid();
            // Raised slightly above the floor so the room surface is not z-fighting with the
            // ground.
            centroid.y = 0.1f;
            this.transform.localPosition = centroid;
        }

        /// <summary>
        /// Creates a material instance in the room's color for this room controller
        /// </summary>
        public void GenerateMeshMaterial()
        {
            Color MaterialColor;
            var MatInstance = new Material(RoomMeshMat);
            if (string.IsNullOrEmpty(RoomNode.color))
            {
                // A channel range of 0.2 to 0.8 avoids near-black or near-white colors; the color
                // is then saved to the node so the room keeps the same color next time.
                MaterialColor = new Color(Random.Range(.2f, .8f), Random.Range(.2f, .8f), Random.Range(.2f, .8f), .5f);
                RoomNode.color = ColoredStringHelper.ParseColorToHex(MaterialColor);
            }
            else
            {
                MaterialColor = ColoredStringHelper.ParseHexToColor(RoomNode.color,.5f);
            }

            // One above the Geometry queue (2000), so rooms are drawn after opaque geometry.
            MatInstance.renderQueue = 2001;
            MatInstance.color = MaterialColor;

            var whiteish = MaterialColor.r + MaterialColor.g + MaterialColor.b;
            ThisMeshRenderer.sharedMaterial = MatInstance;
            // A channel sum above 1.5, such as 0.7 + 0.6 + 0.5 = 1.8, counts as light and gets
            // black text; otherwise the text is white.
            TextElement.color = whiteish > 1.5f ? Color.black : Color.white;
        }

        /// <summary>
        /// Generates a polygon and triangulates by doing:
        /// 1. Gets the vector 2 diagram from Unity ground coordonate system, to a 2D Cartesian polygon
        /// 2. Traingulates the surface of the polygon
        /// 3. Stores the vertexes and triangles into a mesh component to be returend to the node controller
        /// </summary>
        /// <returns>A mesh representing a blue print like polygon</returns>
        public Mesh GetRoomMesh()
        {
            Vector3[] polygon = RoomData.GetRoomPolygon(0.1f);
            // Returns null when the room has no polygon; callers then assign a null mesh.
            if (polygon == null)
            {
                return null;
            }

            Vector3 outlinedPolygon;
            Triangulator tr;

            //Inputs 
            List<Vector2> PolygonVertex2D = new List<Vector2>();
            outlinedPolygon = GeometricProperties.GetPolygonCentroid(polygon);

            foreach (Vector3 v in polygon)
            {
                // Triangulation works on the ground plane, so y is dropped and z becomes the 2D y.
                PolygonVertex2D.Add(new Vector2(v.x, v.z));
            }

            //Outputs
            List<Vector3> VertBuffer = new List<Vector3>();

            foreach (var v in polygon)
            {
                // Vertices are made relative to the centroid, because UpdateMesh moves the
                // transform to the room centroid.
                VertBuffer.Add((v - outlinedPolygon));
            }

            //Create the Triangles From our 2D Cartesian mapping input
            tr = new Triangulator(PolygonVertex2D.ToArray());
            int[] indices = tr.Triangulate();

            //Store results 
            var mesh = new Mesh
            {
                vertices = VertBuffer.ToArray(),
                triangles = indices
            };

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }

        #endregion

    }
}
