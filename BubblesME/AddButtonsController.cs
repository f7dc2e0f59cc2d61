/*
 * Sets the animator's AddOpening flag to switch between its wall and opening states; both add
 * actions only log.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AddButtonsController : MonoBehaviour {
	public Animator Animator;

	public void AddWall() {
		Debug.Log("Add Wall");

	}

	public void ShowAddWall() {
		Animator.SetBool("AddOpening", false);
	}

	public void AddOpening() {
		Debug.Log("Add Opening");
	}

	public void ShowAddOpening() {
		Animator.SetBool("AddOpening", true);
	}
}
