/*
 * Swaps dropdown sprites to match the selected index. Start sets the border image from Borders,
 * and OnValueChange sets the frame image from Frames. Each does this only when UseBorders is set
 * and the array has an entry at that index.
 */
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TaskTracker
{
    public class DropdownBorders : MyMonoBehaviour
    {
		[SerializeField]
		private bool UseBorders;

		[SerializeField]
		private TMP_Dropdown Dropdown;

		[SerializeField]
		private Image Frame;

		[SerializeField]
		private Sprite[] Frames;

		[SerializeField]
		private Image Image;

		[SerializeField]
		private Sprite[] Borders;

		private void Start()
		{
			// The length check skips the sprite when the index has no entry; with value 3 and
			// three Borders, nothing changes.
			if (UseBorders && Dropdown != null && Borders.Length > Dropdown.value)
			{
				Image.sprite = Borders[Dropdown.value];
			}
		}

		public void OnValueChange()
		{
			if (UseBorders && Frame != null && Frames.Length > Dropdown.value)
			{
				Frame.sprite = Frames[Dropdown.value];
			}
		}
	}
}
