/*
 * Mirrors this component's enabled state onto the parent BoxCollider. Collider is only found in
 * Start, and the first OnEnable runs before Start, so that first call changes nothing.
 */
using UnityEngine;

public class AssetPoleSelection : MonoBehaviour {

    #region Properties

	private BoxCollider	Collider;
	
	#endregion
	
	#region Methods
	
	private void Start()
	{
		Collider = GetComponentInParent<BoxCollider>();
	}
	
	private void OnEnable()
	{
		if(Collider != null)
		{
			Collider.enabled = true;
		}
	}
	
	private void OnDisable()
	{
		if(Collider != null)
		{
			Collider.enabled = false;
		}
	}
	
	#endregion
}
