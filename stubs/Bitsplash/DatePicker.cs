// Stand-in for the Bitsplash Date Picker classes that are not vendored in BubblesME/Bitsplash/DatePicker: the picker keeps its
// selected dates and raises OnSelectionChanged when they change; the drop-down keeps its label; no calendar is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bitsplash.DatePicker
{
	// The selected dates, in ascending order.
	public class DatePickerCollection
	{
		readonly SortedSet<DateTime> m_Dates;
		readonly Action m_Modified;
		internal DatePickerCollection(Action modified, IEnumerable<DateTime> dates) { m_Modified = modified; m_Dates = new SortedSet<DateTime>(dates ?? Enumerable.Empty<DateTime>()); }
		internal IEnumerable<DateTime> Dates => m_Dates;
		public DateTime GetItem(int index) => m_Dates.ElementAt(index);
		internal void SetRange(DateTime from, DateTime to)
		{
			m_Dates.Clear();
			if (to < from) { var t = from; from = to; to = t; }
			for (var d = from.Date; d <= to.Date; d = d.AddDays(1)) m_Dates.Add(d);
			m_Modified();
		}
	}

	public class DatePickerContent : MonoBehaviour
	{
		PerInstance<DatePickerCollection> m_Selection;
		PerInstance<UnityEvent> m_OnSelectionChanged;
		public UnityEvent OnSelectionChanged { get => m_OnSelectionChanged.Get(this, _ => new UnityEvent()); set => m_OnSelectionChanged.Set(this, value); }
		public DatePickerCollection Selection => m_Selection.Get(this, from => new DatePickerCollection(() => OnSelectionChanged.Invoke(), from?.Dates));
		// Selects every day from one date to the other, both included.
		public void SelectRange(DateTime from, DateTime to) => Selection.SetRange(from, to);
	}

	public class DatePickerSettings : MonoBehaviour
	{
		DatePickerContent m_Content;
		// The picker's content: the first one on its object or below, made on its object if there is none.
		public DatePickerContent Content
		{
			get
			{
				if (m_Content == null) m_Content = GetComponentInChildren<DatePickerContent>(true) ?? gameObject.AddComponent<DatePickerContent>();
				return m_Content;
			}
		}
	}

	public class DatePickerDropDownTextMeshPro : MonoBehaviour
	{
		public TextMeshProUGUI Label;
	}
}
