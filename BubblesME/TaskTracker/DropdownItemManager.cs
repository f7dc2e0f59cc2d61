/*
 * Gives each dropdown item a member's colour and initials. Start takes the member dictionary from
 * whichever of three popups is assigned; a later one overrides an earlier one. It walks options
 * that have no image and pairs each with the member at the same position. It then broadcasts
 * "SetItemColor" with the option text, a background colour and a contrasting text colour for
 * DropdownItemData.
 */
using BubblesPermissions;
using DraraVel.Eventing;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;

namespace TaskTracker
{
    public class DropdownItemManager : MyMonoBehaviour
    {
		[SerializeField]
		private TasksFilterPopup TaskFilter;

		[SerializeField]
		private TaskTracker_EditTaskPopup TaskTracker;

		[SerializeField]
		private InviteFromWorkspace InviteFromWorkspace;

		[SerializeField]
		private TMP_Dropdown Dropdown;

		private void Start()
		{
			Dictionary<string, NodeMember> dictionary = null;
			int num = 0;
			if (TaskFilter != null)
			{
				dictionary = TaskFilter.Members;
				// With the filter popup, member indexes lag option indexes by one: option 2 reads
				// dictionary entry 1.
				num = 1;
			}
			if (TaskTracker != null)
			{
				dictionary = TaskTracker.Members;
			}
			if (InviteFromWorkspace != null)
			{
				dictionary = InviteFromWorkspace.Members;
			}
			if (dictionary == null)
			{
				return;
			}
			for (int i = 0; i < Dropdown.options.Count; i++)
			{
				// Options with an image are skipped; others match members by position, so this
				// relies on the dictionary's enumeration order.
				if (!(Dropdown.options[i].image == null))
				{
					continue;
				}
				NodeMember value = dictionary.ElementAt(i - num).Value;
				Vector3 zero = Vector3.zero;
				// An empty BackgroundColor leaves black (0, 0, 0).
				if (!string.IsNullOrEmpty(value.BackgroundColor))
				{
					zero = ColoredStringHelper.ParseHexToRGB(value.BackgroundColor);
				}
				Color param = new Color(zero.x, zero.y, zero.z);
				// The text colour is chosen from the channel sum, e.g. 0 for black.
				Color color = Encode.GetTextColor(param.r + param.g + param.b);
				// Takes the first letter of each name; an empty first or last name adds nothing.
				string param2 = value.UserNameFirst.FirstLetter() + value.UserNameLast.FirstLetter();
				aja.SendMessage("SetItemColor", Dropdown.options[i].text, "", param, color, param2);
			}
		}
	}
}
