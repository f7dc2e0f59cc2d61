/*
 * Sliding panel whose toggle override only calls the base show-or-hide switch.
 */
using UnityEngine;

namespace Bubbles.UI.ME
{
	public class MEPanelRibbonLibrary : MEPanel
	{
		public override void OnToggle()
		{
			base.OnToggle();
		}
	}
}
