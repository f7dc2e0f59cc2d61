/*
 * Switches the header between breadcrumbs and the workspace title using the breadcrumb count, and
 * tracks whether the shared-with-me view is active.
 */
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;

public class PContentManager : MyMonoBehaviour {
	[SerializeField] private GameObject breadCrumbs;
	[SerializeField] private GameObject workspaceTitle;
	[SerializeField] private Image divider;
	private bool sharedState;

	public override void Awake() {
		base.Awake();
		AddMessageListener(OnViewChange, "BreadCrumbCount");
		AddMessageListener(SetStateShared, "SharedWithMeButtonClicked");
		AddMessageListener(SetStateNotShared, "RevertBreadcrumbs");
	}

	private void SetStateNotShared(string eventFilter, object[] p) {
		sharedState = false;
	}

	private void SetStateShared(string eventFilter, object[] p) {
		sharedState = true;
	}

	private void SetState(bool breadCrumbsActive) {
		breadCrumbs.SetActive(breadCrumbsActive);
		divider.gameObject.SetActive(breadCrumbsActive);
		workspaceTitle.SetActive(!breadCrumbsActive);
		// Shown breadcrumbs are told to show the shared label in shared state, otherwise the
		// shared view is closed. For example, a count of 2 shows the breadcrumbs and sends one of
		// these messages, while a count of 1 shows the title and sends nothing.
		if (breadCrumbsActive) {
			if (sharedState) {
				aja.SendMessage("ForceBreadcrumbsToShare");
			}
			else {
				aja.SendMessage("CloseShareWithMeView");
			}
		}
	}

	private void OnViewChange(string eventFilter, object[] p) {
		int numberOfBreadCrumbs = (int) p[0];
		SetState(numberOfBreadCrumbs > 1);
	}
}
