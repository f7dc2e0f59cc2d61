/*
 * Serializable Inspector data for one sliding toggle part: an image, a label, and on and off
 * colours.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraraVel;
using DraraVel.Eventing;

namespace TaskTracker
{
	[System.Serializable]
	public class SlidingToggleComponent
	{
		public Image Image;

		public TextMeshProUGUI Text;

		public Color OnColor;

		public Color OffColor;
	}
}
