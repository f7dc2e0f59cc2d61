using UnityEngine.Events;
using UnityEngine;
namespace EvnoTra.SecuritySystems.Misc
{
	/// <summary>
	/// Player mouse button click inforamtion forward the subscribed event
	/// </summary>
	public class ClickDetector : MonoBehaviour
	{
		/// <summary>
		/// Mouse button click event
		/// </summary>
		public UnityEvent ClickEvent;

		/// <summary>
		/// Detect mouse button down and invoke mouse click event
		/// </summary>
		private void OnMouseDown()
		{
			// Fires only on a click over this object's collider.
			ClickEvent?.Invoke();
		}
	}
}
