/*
 * Snaps a bubble marker's target onto walls through trigger callbacks. While its collider stays in
 * a collider tagged "Wall" other than the one already held, it stores that wall and lifts the
 * parent by YOffset above its starting height. It then turns itself and the mount holder to the
 * wall's yaw minus 90, picks mount point 2 or 4 by which side the wall lies on, highlights the
 * wall, and marks the marker as on and snapped to a wall. Leaving a wall undoes all of this, and
 * each frame the snap flag is released once the touch manager reports no moving tap.
 */
using UnityEngine;

namespace Bubbles_ME {
public class BubbleMarker_Target : MonoBehaviour {
	public Transform MyParent;
	public BubbleMarker Marker;
	public float Y;
	public float YOffset;
	public GameObject Mounts;
	public bool TriggerStay;
	public Material WallDefault;
	public Material WallHiLightMat;
	GameObject Other;
	// Use this for initialization
	void Start () {
		// Base height is read once here; snapping adds YOffset to it and leaving a wall puts the
		// parent back to it.
		Y = MyParent.position.y;
	}
	
	// Update is called once per frame
	void  Update () {
		// Cleared every frame; while it is true, OnTriggerExit returns without undoing the snap.
		TriggerStay = false;

		if (TouchManager.Instance != null && Marker.SnappedToWall) 
		{
			if(!TouchManager.Instance.MovingTap)
	            Marker.SnappedToWall = false;
		}
	}
	
	void OnTriggerStay(Collider other)
	{
		// Repeated stay calls for the wall already held do nothing, so the snap runs once per
		// newly entered wall.
		if (other.gameObject.tag == "Wall" &&  Other != other.gameObject)
		{
			// The wall left behind gets its default material back before the new one is lit.
			if (Other != null)
				Other.GetComponent<MeshRenderer>().sharedMaterial = WallDefault;
			Other = other.gameObject;
			Transform T = transform;
			T.rotation = other.transform.rotation;
			// Signed offset of the wall centre along the target's local x once it has taken the
			// wall's rotation.
			float wallDist = T.InverseTransformDirection(other.transform.position - T.position).x;
			transform.localRotation = Quaternion.Euler(90,0,0);
    		
			MyParent.position = new Vector3(MyParent.position.x, Y + YOffset, MyParent.position.z);
			// For example, a wall with local yaw 180 gives an angle of 90.
			float angle = other.gameObject.transform.localRotation.eulerAngles.y - 90;
			transform.localRotation = Quaternion.identity;
			transform.localRotation = Quaternion.Euler(0,angle,0);
			Mounts.transform.localRotation = Quaternion.Euler(0,angle,0);
            TriggerStay = true;
		    bool isRight = false;
			Debug.Log(string.Format("Wall Distance: {0}",wallDist));
			// Mathf.Sign returns 1 for zero too, so a wall centred exactly on the target counts as
			// right (mount 2), and a negative offset selects mount 4.
			if(Mathf.Sign(wallDist)==1) 
				isRight = true;
			if ( isRight)
			{
				Marker.UseMountPoint(2, angle);
			}
			else
			{
				Marker.UseMountPoint(4, angle);
			}
			Other.GetComponent<MeshRenderer>().sharedMaterial = WallHiLightMat;
			Marker.OnWall = true;
			Marker.SnappedToWall = true;
		}
		
		
	}
	void OnTriggerExit(Collider other)
	{
		if(TriggerStay) return;
		if(other.gameObject.tag =="Wall")
		{
			// The wall being left is restored; Other is already null after leaving a second wall.
			other.GetComponent<MeshRenderer>().sharedMaterial = WallDefault;
			MyParent.position = new Vector3(MyParent.position.x, Y, MyParent.position.z);
			transform.localRotation = Quaternion.Euler(90,0,0);
			Mounts.transform.localRotation = Quaternion.Euler(0,0,0);
			Marker.UseMountPoint(0, 0);
			// Clearing the held wall lets the next stay in any wall, including this one, snap
			// again.
			Other = null;
			Marker.OnWall = false;
			Debug.Log("Mount Child: "+Mounts.transform.GetChild(1).transform.localPosition);
		}
	}


}
}
