// Stand-in for the HSV Picker asset's ColorPicker: it keeps the chosen colour and its title; nothing is drawn.
using System;
using UnityEngine;

namespace HSVPicker
{
	public class ColorPicker : MonoBehaviour
	{
		public string Title { get; set; }
		public Color CurrentColor { get; set; } = Color.red;
	}
}
