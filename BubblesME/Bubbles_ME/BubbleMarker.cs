using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using DraraVel.Eventing;
using RestIntegration;
using Bubbles_ME_Data;

namespace Bubbles_ME {

public class BubbleMarker : MyMonoBehaviour {
	//Use to filter node connections.
	public string ProductSearchString;
	public Transform Marker;
	public GameObject Target;
	public SpriteRenderer[] TargetRings;
	public enum Bubble_Type {
			None,
			Flooring,
			Wall_Color,
			Faucet,
			Sink,
			Lower_Countertops,
			Lower_Cabinets,
			Upper_Cabinets,
	}
	
	public enum Bubble_Height
	{
		Short = 0,
		Medium= 1,
		Long = 2,
	}
	public bool Active;
	public bool Moving;
	public bool Hide;
	public bool IsInitialized;
	public SpriteRenderer BubbleIconStyleImage;
	public SpriteRenderer BubbleIconColorImage;
	public GameObject[] mountPoints;
	public GameObject CollidedOther;
	public int CurrentMountPoint;
	public bool MovingLeft;
	public bool MovingForward;
	public bool OnWall;
	public bool SnappedToWall;
	public SpriteRenderer BubbleIcon;
	public Animator Animator;
	public Collider OuterRingCol;
	public Collider MarkerCol;
	public bool GoldenBubble;
	public bool AlwaysActive;
	public bool UseProperties;
	public Bubble_Height BubbleHeight;
	public bool IsStaticBubble=false;
	private bool HasTasks;
	private NodeModel node;
	public NodeModel Node {
		get { return node; }
	}

	[SerializeField]
	private ChatMessageConsumer ChatMessageConsumer;
	

	
	public CameraBillboard CameraBillboard;
	/// <summary>
	/// Without a node, run Collapse then Expand so an unbound marker starts expanded with colliders
	/// on.
	/// </summary>
	void Start()
	{
		if(node == null)
		{
			Collapse();
			Expand();
		}
	}

	bool TaskHide = false;

	/// <summary>
	/// async void so event code can call it; exceptions after the await are not seen by the caller.
	/// bubbleNode must not be null, since node.UuId and node.id are read before any check.
	/// </summary>
	public async void Init(NodeModel bubbleNode, bool hide, bool initialized = true) {
		#region Event Handeling
	
		node = bubbleNode;
		// Active starts equal to hide; AlwaysActive below overrides both flags.
		Active = hide;
		Hide = hide;
		IsInitialized = initialized;

		//Add a listner if any of the nodes update their image
		myevent.AddMessageListener (UpdateBubbleImage, "NodeImageUpdated");
		//Get the view sphere
		myevent.AddMessageListener (BubbleMarkerGetViewSphere, "BubbleMarkerGetViewSphere", node.UuId);
		//Event to recive the tasks for icon and apply unviewed icon if any new task has been added
		myevent.AddMessageListener(GetTasksResultSmartIcon,"GetTasksResultSmartIcon",node.id);
		//Event to recive the tasks for icon and apply unviewed icon if any new task has been added
		myevent.AddMessageListener(OnShowFilteredSmartIcon,"OnShowFilteredSmartIcon",node.id);

		// The task result arrives on "GetTasksResultSmartIcon" filtered by node.id, so the
		// listener above must be added before this request.
		myevent.SendMessage("GetTasksWithEventType","","",new object[]{"GetTasksResultSmartIcon",node.id});
		// If the marker is not try that mean it should be always active
		if(AlwaysActive)
		{
			Active = true;
			Hide = false;
		}
		SetAnimatorBool("Hide",Hide);
		Collapse();
		// if bubble is static then set state instantly without waiting for animation to play on awake
		if(IsStaticBubble)
		{
			SetAnimatorBool("Active",Active);
			
			SetAnimatorInt("B_Height",(int)BubbleHeight);
		}
		// Design nodes join the marker list; every other type replaces the single golden marker.
		if(node.MyBubbleType == SmartIconType.Design)
		{
			MEData.AddBubbleMarker(this);
		}
		else{
			MEData.GoldenBubbleMarker = this;
		}
		
		// Throws if the GameObject has no NodeSync component.
		GetComponent<NodeSync>().Init(bubbleNode);
		if(ChatMessageConsumer != null)
		ChatMessageConsumer.InitBubbleLocal(node.UuId);
#endregion
		await UpdateBubbleImage();
		
	}
	/// <summary>
	/// Listener for "NodeImageUpdated"; every marker gets every update, so only a matching UuId
	/// reloads the sprite.
	/// </summary>
	public async void UpdateBubbleImage(string filter, object[] parameters)
	{
		//Make sure we have the correct parameters else get out of here
		if(parameters == null || parameters.Length == 0){
			return;
		}
		//Grab the node model of the node we just updated
		NodeModel model = (NodeModel)parameters[0];
		//Check to see if the node we just updated is this one or someone else's
		//who cares if someone else updated their image this is not for you
		if(node.UuId != model.UuId)
		{
			// This message isn't for you, so leave
			return;
		}
		await UpdateBubbleImage();
		
	}
	/// <summary>
	/// Update the bubble sprite image based on the node sprite
	/// </summary>
	/// <returns></returns>
	public async Task UpdateBubbleImage()
	{
		// Init, Update and the listener can each start this, so an older load may finish last and
		// set the sprite.
		Sprite theImage = await node.GetImage();
		BubbleIconStyleImage.sprite = theImage;
	}
	#region"---------- Anim Commands -------------"
	void SetAnimatorBool(string attribute,bool value)
	{
		if(Animator == null) return;
		Animator.SetBool(attribute,value);
	}
	void SetAnimatorInt(string attribute,int value)
	{
		if(Animator == null) return;
		Animator.SetInteger(attribute,value);
	}
	#endregion
	#region"---------- Actions -----------------"
	public void Expand()
	{
		Active = true;
		Moving = true;

		Hide = false;
		SetAnimatorBool("Active", Active);

		if(Target != null)
			Target.SetActive(true);

		EnableAllColliders();
	}
	
	public void Collapse()
	{
		Active = false;
		Moving = false;
		SetAnimatorBool("Active",Active);
		if(Target != null)
			Target.SetActive(false);

		if(OuterRingCol != null)
			OuterRingCol.enabled = false;
	}
	public void EnableAllColliders()
	{
		if(OuterRingCol != null)
			OuterRingCol.enabled = true;
		if(MarkerCol != null)
			MarkerCol.enabled = true;
	}
	public void DisableAllColliders()
	{
		if(OuterRingCol != null)
			OuterRingCol.enabled = false;
		if(MarkerCol != null) 
			MarkerCol.enabled = false;
	}

	public void SetAllCollidersStatus(bool status)
	{
		if(OuterRingCol != null)
			OuterRingCol.enabled = status;
		if(MarkerCol != null) 
			MarkerCol.enabled = status;
	}
	public void HideMe(bool hide)
	{
		OnHideMe(hide);
	}
	/// <summary>
	/// hide is inverted: true shows the marker and turns the marker collider on, false hides it.
	/// Active always ends false unless AlwaysActive.
	/// </summary>
	void OnHideMe(bool hide)
	{
		// Unity's overloaded equality is true here once the object is destroyed, so late events do
		// nothing.
		if(this == null) return;
		Active = false;
		Moving = false;
		Hide = !hide;
		// Overide the hide var if the mode should always show it
		if(AlwaysActive) 
		{
			Hide = false;
			Active = true;
		}
		SetAnimatorInt("B_Height",(int)BubbleHeight);
		SetAnimatorBool("Active",Active);
		SetAnimatorBool("Hide",Hide);
		// Turn off collider if hiding it
		if(MarkerCol != null)
			MarkerCol.enabled = hide;
		// Turn off out collider if it's set to always active
		if(OuterRingCol != null)
			OuterRingCol.enabled = false;
		
	}
	
	// Called from the anim state. 
	// It let the collider be turn off or not based on animation
	public void HideComplete()
	{
		// Animation event; deactivating the object only after the hide clip lets the animation
		// finish playing.
		gameObject.SetActive(!Hide);
	}
	public void SetMyPosition(Vector3 pos, Quaternion rot)
	{
		
		//Check to see if this is a pin for a video.  If it is then we don't want to set it underneath the wall
		//because it will be completely wrong and will show through
		if(node.UuId == "N/A")
		{
			//We're a video so set it in the exact position that it was created in
			transform.position = pos;
			transform.Translate(Vector3.up*.02f, Space.Self);
			transform.rotation = rot;
		}
		else
		{
			//this is not a video
			transform.position = pos;
			transform.Translate(Vector3.up*.05f, Space.Self);
			transform.rotation = rot;
		}
	}

	/// <summary>
	/// mountIndex must be a valid index into mountPoints; angle is not used.
	/// </summary>
	public void UseMountPoint(int mountIndex, float angle)
	{
		Transform mountT = mountPoints[mountIndex].transform;
		Marker.position = new Vector3(mountT.position.x, mountT.position.y, mountT.position.z);

	}
	
	public void GetTasksResultSmartIcon(string filter, object[] p)
	{
		RestService.SimpleWebResult webResult = p.ParseParam<RestService.SimpleWebResult>(0);
		if(webResult!=null && webResult.isSuccess)
		{
			TaskTracker.TasksModel model = JsonConvert.DeserializeObject<TaskTracker.TasksModel>(webResult.Message);
			// Throws if Message has no tasks list; a failed result leaves HasTasks unchanged.
			HasTasks = model.tasks.Count>0;
		}
	}
	public void OnShowFilteredSmartIcon(string filter, object[] p)
	{
		// This local Hide shadows the field; the value goes to OnHideMe, where true means show.
		var Hide = p.ParseParam<bool>(0);
		OnHideMe(Hide);

	}

	// Listener for when we've interacted with the marker, let's take a look at the task
	// Send signal to move the camera to the 4d asset
	public void BubbleMarkerGetViewSphere(string filter,object[] p){
		// The object of the marker will be passed, this seems like a better way to get this.
		myevent.SendMessage("TaskTrakerMoveCameraToAsset", "", node.UuId, new object[]{transform});
	}

    #endregion
}
}
