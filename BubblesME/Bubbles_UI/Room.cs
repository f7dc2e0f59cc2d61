/*
 * Plain room record holding ids, name, position, scale and plan bytes, with constructors that fill
 * different subsets.
 */
using UnityEngine;

namespace Bubbles_UI
{
    public class Room 
    {
        public int projectId;
        public int roomId;
        public string name;
        public Vector2 pos;
        public Vector3 scale;
        public byte[] plan;

        // Default Sample
        public Room()
        {
            roomId = 0;
            projectId = 0;
            name = "";
            plan = new byte[0];
        }

        /// <summary>
        /// The Vector2 scale becomes a Vector3 with z set to 0, and plan starts empty.
        /// </summary>
        public Room(int _roomId, int _projectId, string _name, Vector2 _pos, Vector2 _scale)
        {
            roomId = _roomId;
            projectId = _projectId;
            name = _name;
            plan = new byte[0];
            pos = _pos;
            scale = _scale;
        }

        /// <summary>
        /// pos and scale keep their zero defaults here.
        /// </summary>
        public Room(int _roomId, int _projectId, string _name, byte[] _plan)
        {
            roomId = _roomId;
            projectId = _projectId;
            name = _name;
            plan = _plan;
        }
    }
}
