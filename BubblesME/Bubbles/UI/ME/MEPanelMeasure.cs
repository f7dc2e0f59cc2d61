/*
 * Sliding panel that adds one public toggle group field for the inspector.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Bubbles.UI.ME
{
	public class MEPanelMeasure : MEPanel
	{
		[Header("MEASURE TOGGLES PARAMETERS")]
		public ToggleGroup ToggleGroupMeasure;
	}

}
