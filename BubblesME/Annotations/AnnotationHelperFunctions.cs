using RestIntegration;
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using UnityEngine;

namespace Annotations
{
	/// <summary>
	/// Contains basic information about a morph marker.
	/// </summary>
	public class Joint
	{
		public enum Type
		{
			Corner,     // Perpendicular intersection of two walls
			Conjoined,  // Non-perpendicular intersection of two walls
			DeadEnd,     // End of a single wall or other extremity
		}

		//////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Joint type (the corner of two walls, or the end of one)
		/// </summary>
		public Type type;

		/// <summary>
		/// Center our world position
		/// </summary>
		public Vector2 position;

		/// <summary>
		/// unique="wallId.(L or R)"
		/// </summary>
		public string name;

		/// <summary>
		/// 1 or 2 walls touching.
		/// </summary>
		public BaseMorphMarkerNodeController[] touching;
	}

	/// <summary>
	/// Equality and hashing go by the marker's object name only, so two wrappers of the same marker
	/// are one dictionary key.
	/// </summary>
	class MorphMarker
	{
		public string Name
		{
			get { return underlying.name; }
		}
		public Vector3 Position
		{
			get { return underlying.transform.position; }
		}

		public MorphMarker(BaseMorphMarkerNodeController model)
		{
			underlying = model;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var model = obj as MorphMarker;
			return model != null && model.Name == Name;
		}

		BaseMorphMarkerNodeController underlying;
	}

	abstract class Connection
	{

		public System.Tuple<MorphMarker, MorphMarker> pair;
		/// <summary>
		/// Every subclass must order pair along its axis. The base constructor calls SortPair after
		/// pair is set.
		/// </summary>
		protected abstract void SortPair();
		//Make sure pair is correct by overriding SortPair

		public Connection(string node_first, string node_second)
		{
			pair = new System.Tuple<MorphMarker, MorphMarker>(
				new MorphMarker(AnnotationHelperFunctions.GetPoleByName(node_first)),
				new MorphMarker(AnnotationHelperFunctions.GetPoleByName(node_second))
			);
			SortPair();
		}
	}

	class ConnectionMajorX : Connection
	{

		public ConnectionMajorX(string node_first, string node_second) : base(node_first, node_second)
		{
		}

		protected override void SortPair()
		{
			// Orders the pair so that Item1 has the larger x.
			if (pair.Item1.Position.x < pair.Item2.Position.x)
			{
				pair = new System.Tuple<MorphMarker, MorphMarker>(pair.Item2, pair.Item1);
			}
		}
	}
	class ConnectionMajorZ : Connection
	{
		public ConnectionMajorZ(string node_first, string node_second) : base(node_first, node_second)
		{

		}

		protected override void SortPair()
		{
			// Orders the pair so that Item1 has the larger z.
			if (pair.Item1.Position.z < pair.Item2.Position.z)
			{
				pair = new System.Tuple<MorphMarker, MorphMarker>(pair.Item2, pair.Item1);
			}
		}
	}
	static class VectorExtender 
	{
		public static bool IsVectorMajX(Vector2 vector)
		{
			// A tie, as with a 45-degree vector or a zero vector, counts as not X-major.
			return Mathf.Abs(vector.x) > Mathf.Abs(vector.y);
		}
		
		public static bool IsVectorMajX(Vector3 vector)
		{
			Vector2 smallVec = new Vector2(vector.x, vector.z);
			return IsVectorMajX(smallVec);
		}
	}
	class Connections
	{

		Dictionary<MorphMarker,MorphMarker> connectionsMajorX = new Dictionary<MorphMarker,  MorphMarker>();
		Dictionary<MorphMarker,MorphMarker> connectionsMinorX = new Dictionary<MorphMarker,  MorphMarker>();
		Dictionary<MorphMarker,MorphMarker> connectionsMajorZ = new Dictionary<MorphMarker,  MorphMarker>();
		Dictionary<MorphMarker,MorphMarker> connectionsMinorZ = new Dictionary<MorphMarker,  MorphMarker>();

		/// <summary>
		/// Records a connection between two poles, sorted along the axis of the wall.
		/// </summary>
		public bool LogConnection(string poleName1, string poleName2, Vector2 outsideNormal)
		{
			bool result;
			// An X-major outward normal means the wall runs along Z, so it is logged on the Z
			// axis.
			if (VectorExtender.IsVectorMajX(outsideNormal))
			{
				// Log MajZ
				ConnectionMajorZ majorZ = new ConnectionMajorZ(poleName1, poleName2);
				// Each marker can appear as a key only once per dictionary. A duplicate makes
				// TryAdd fail and the result false, but the other add still runs because & does
				// not short-circuit.
				result = connectionsMajorZ.TryAdd(majorZ.pair.Item1, majorZ.pair.Item2);
				result = result & connectionsMinorZ.TryAdd(majorZ.pair.Item2, majorZ.pair.Item1);
			}
			else
			{
				// Log MajX
				ConnectionMajorX majorX = new ConnectionMajorX(poleName1, poleName2);
				result = connectionsMajorX.TryAdd(majorX.pair.Item1, majorX.pair.Item2);
				result = result & connectionsMinorX.TryAdd(majorX.pair.Item2, majorX.pair.Item1);
			}

			return result;
		}

		/// <summary>
		/// Follows links from next until it reaches a marker with no further link and returns the
		/// path walked. A loop in the links recurses without end.
		/// </summary>
		List<MorphMarker> GetEndOfWallSegment(MorphMarker next, Dictionary<MorphMarker, MorphMarker> connections)
		{
			if (!connections.ContainsKey(next))
			{
				Debug.LogWarning("Warning: Bad extrusion data!!!");
				return new List<MorphMarker>() { next };
			}
			else if (connections.ContainsKey(connections[next]))
			{
                List<MorphMarker> result = new List<MorphMarker>() { next };
				result.AddRange(GetEndOfWallSegment(connections[next], connections));
				return result;
			}
			else
			{
                return new List<MorphMarker>() { next, connections[next] };
			}
		}

		static void RemovePolesFromList(Dictionary<MorphMarker, MorphMarker> connections, List<MorphMarker> nodes)
		{
			foreach (MorphMarker node in nodes)
			{
				if (connections.ContainsKey(node))
					connections.Remove(node);
			}
		}

		bool FindWallSegment(
			ref System.Tuple<MorphMarker, MorphMarker> result,
			Dictionary<MorphMarker, MorphMarker> connectionsMajor,
			Dictionary<MorphMarker, MorphMarker> connectionsMinor
		)
		{
			bool found = false;
			List<MorphMarker> firstList = new List<MorphMarker>();
			List<MorphMarker> secondList = new List<MorphMarker>();


			// Stops at the first chain whose two halves give more than four markers in total;
			// otherwise the lists from the last pair examined are used.
			foreach (KeyValuePair<MorphMarker, MorphMarker> pair in connectionsMajor)
			{
				firstList = GetEndOfWallSegment(pair.Key, connectionsMajor);
				secondList = GetEndOfWallSegment(pair.Value, connectionsMinor);
				// A quad (ie edge of wall) should have 4 connections in total. 2 at one end, and 2 at the other.
				if (firstList.Count + secondList.Count > 4)
				{
					break;
				}
			}

			if (firstList.Count + secondList.Count > 4)
			{
				found = true;
				// The result is the far end of the minor chain paired with the far end of the
				// major chain.
				result = new System.Tuple<MorphMarker, MorphMarker>(secondList[secondList.Count - 1], firstList[firstList.Count - 1]);
			}

			// The markers visited are removed whether or not a segment is found, so repeated calls
			// drain the dictionaries.
			RemovePolesFromList(connectionsMajor, firstList);
			RemovePolesFromList(connectionsMinor, firstList);
			RemovePolesFromList(connectionsMajor, secondList);
			RemovePolesFromList(connectionsMinor, secondList);

			return found;
		}

        public bool FindWallSegment(ref System.Tuple<MorphMarker, MorphMarker> result)
        {
			if (
				connectionsMajorX.Count > 0 &&
				FindWallSegment(ref result, connectionsMajorX, connectionsMinorX)			
			)
			{
				return true;
			}
		
			if (
				connectionsMajorZ.Count > 0 &&
				FindWallSegment(ref result, connectionsMajorZ, connectionsMinorZ)	
			)
			{
				return true;
			}
			return false;
        }

    }

    /// <summary>
    /// A bunch of little helper functions for annotation tool.
    /// </summary>
    public class AnnotationHelperFunctions
	{

		/// <summary>
		/// Tolerance in degrees for considering a perpendicular edge.
		/// </summary>
		static public readonly float angleToleranceDegrees = 20;         // Number of degrees from a 90 angle that we consider a corner

		/// <summary>
		/// Classifies a joint as a corner when the angle is within tolerance of 90 degrees.
		/// </summary>
		public static Joint.Type GetJointType(float angle)
		{
			// With a tolerance of 20 degrees, a corner is any angle strictly between 70 and 110
			// degrees.
			if (90f - angleToleranceDegrees < angle && 90f + angleToleranceDegrees > angle)
			{
				return Joint.Type.Corner;
			}

			return Joint.Type.Conjoined;
		}

		/// <summary>
		/// Get the "overall" wall associated with a morph marker
		/// </summary>
		static public BaseNodeController GetWall(BaseNodeController morphMarker)
		{
			var wallId = morphMarker.name.Split('.');
			// Marker names have the form "wallId.suffix", and the part before the first dot is the
			// node id.
			return UserData.GetNode(NodeType.Asset, wallId[0]).NodeSync.gameObject.GetComponent<BaseNodeController>();
		}

		static public BaseMorphMarkerNodeController GetPoleByName(string name)
		{
			var splitted = name.Split('.');
			BaseNodeController wall = UserData.GetNode(NodeType.Asset, splitted[0]).NodeSync.GetComponent<BaseNodeController>();

			// Any suffix other than "MorphMarkerL" returns the right marker.
			if (string.Equals(splitted[1], "MorphMarkerL"))
            {
                return wall.LeftMarkerController;
			}

			return wall.RightMarkerController;
		}

		/// <summary>
		/// Gets the dominant morph marker among the colliders at a marker.
		/// </summary>
		static public BaseMorphMarkerNodeController GetDominantPole(BaseMorphMarkerNodeController morphMarker)
		{
			// Sort collisions - prefer our own wall markers first

			var result = morphMarker.GetAllCollisions();
			// The return value of Distinct is discarded, so duplicates stay in result.
			result.Distinct(BaseNodeController.EqualityComparer);
			result.Sort(BaseNodeController.SortComparer);

			// Get what are the owning markers for each collider.
			var parent = morphMarker;
			foreach (var alt in result)
			{
				if (alt.TryGetComponent(out BaseMorphMarkerNodeController altMorphMarker))
				{
					parent = altMorphMarker;
					break;
				}
			}

			return parent;
		}

		/// <summary>
		/// Gets the name of the wall dominant at a point
		/// </summary>
		static public string GetPoleName(BaseMorphMarkerNodeController morphMarker)
		{
			return GetDominantPole(morphMarker)?.name;
		}

		static public Vector2 FindOutwardNormal(Vector2 mapCenter, Vector3 startPos, Vector3 endPos)
		{
			Vector3 wallCentroid = (startPos + endPos) / 2;
			Vector2 wallCentroid2D = new Vector2(wallCentroid.x, wallCentroid.z);
			float vecX = endPos.x - startPos.x;
			float vecZ = endPos.z - startPos.z;
			// The two perpendiculars of the wall's XZ direction are tried, and the one whose tip
			// lands farther from mapCenter is kept as the outward normal.
			Vector2 outsideNormal1 = new Vector2(-1*vecZ, vecX);
			float distanceFromOrigin1 = Vector2.Distance(wallCentroid2D + outsideNormal1, mapCenter);
			Vector2 outsideNormal2 = new Vector2(vecZ, -1*vecX);
			float distanceFromOrigin2 = Vector2.Distance(wallCentroid2D + outsideNormal2, mapCenter);
			Vector2 outsideVector = outsideNormal2;
            if (distanceFromOrigin1 > distanceFromOrigin2)
            {
				outsideVector = outsideNormal1;
			}

			// A wall with its ends at the same XZ position gives a zero vector, and Normalize
			// leaves it zero.
			outsideVector.Normalize();
			return outsideVector;
		}

		static public bool DoesMorphMarkerBelongToWall(BaseMorphMarkerNodeController marker, BaseNodeController wall)
		{
			return GetWall(marker).name == wall.name;
		}

		static public Vector2 FindWallNormal(BaseNodeController wall)
		{

			// Uses the world origin as the map centre.
			return FindOutwardNormal(new Vector2(0f, 0f), wall.LeftMarker.position, wall.RightMarker.position);
		}

        /// <summary>
        /// Finds the angle between two vectors in 3D
        /// From https://stackoverflow.com/questions/19729831/angle-between-3-points-in-3d-space
        /// </summary>
        /// <returns>angle in degrees</returns>
        public static float AngleBetween(Vector3 a, Vector3 b)
		{
			// A zero-length vector, or rounding that pushes the cosine past 1, gives NaN; it is
			// reported as 0.
			float angle = (float)(Mathf.Acos(Vector3.Dot(a, b) / (a.magnitude * b.magnitude)));
			if (float.IsNaN(angle))
			{
				angle = 0;
			}
			// 57.2958 is the number of degrees in one radian.
			return (float)(57.2958 * angle);
        }

        /// <summary>
        /// Finds the angle between two vectors in 2D
        /// https://stackoverflow.com/questions/19729831/angle-between-3-points-in-3d-space
        /// </summary>
        /// <returns>angle in degrees</returns>
        public static float AngleBetween(Vector2 a, Vector2 b)
        {
            float angle = (float)(Mathf.Acos(Vector2.Dot(a, b) / (a.magnitude * b.magnitude)));
            if (float.IsNaN(angle))
            {
                angle = 0;
            }
            return (float)(57.2958 * angle);
        }
    }
}
