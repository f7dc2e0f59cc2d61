/*
 * Disables PopupManager mouse zoom for this object's lifetime: set on Start, cleared on OnDestroy.
 */
using FendaTo.Framework;
using UnityEngine;

namespace TaskTracker
{
	public class DropdownNoZoom : MonoBehaviour
	{
		private void Start()
		{
			PopupManager.NoMouseZoom = true;
		}

		private void OnDestroy()
		{
			PopupManager.NoMouseZoom = false;
		}
	}
}
