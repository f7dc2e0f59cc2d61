// Stand-in for the HSV Picker asset's ColorPicker: it keeps the chosen colour and its title and raises onValueChanged when the colour changes; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace HSVPicker
{
	[Serializable] public class ColorChangedEvent : UnityEvent<Color> { }

	public class ColorPicker : MonoBehaviour
	{
		Color m_Color = Color.red;
		public ColorChangedEvent onValueChanged = new ColorChangedEvent();
		public string Title { get; set; }
		public Color CurrentColor
		{
			get => m_Color;
			set
			{
				if (m_Color == value) return;
				m_Color = value;
				onValueChanged.Invoke(m_Color);
			}
		}
	}
}
