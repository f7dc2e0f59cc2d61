// Stand-in for the Bitsplash Date Picker classes that are not vendored in 002_BubblesME/src/Bitsplash/DatePicker: the picker keeps its
// selected dates and raises OnSelectionChanged when they change; the drop-down keeps its label; no calendar is drawn.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Bitsplash.DatePicker
{
	// The selected dates, in ascending order.
	public class DatePickerCollection
	{
		readonly SortedSet<DateTime> m_Dates = new SortedSet<DateTime>();
		internal event Action Modified;
		public DateTime GetItem(int index)
		{
			if (index < 0 || index >= m_Dates.Count) throw new ArgumentOutOfRangeException(nameof(index));
			int i = 0;
			foreach (var d in m_Dates) if (i++ == index) return d;
			throw new ArgumentOutOfRangeException(nameof(index));
		}
		internal void SetRange(DateTime from, DateTime to)
		{
			m_Dates.Clear();
			if (to < from) { var t = from; from = to; to = t; }
			for (var d = from.Date; d <= to.Date; d = d.AddDays(1)) m_Dates.Add(d);
			Modified?.Invoke();
		}
	}

	public class DatePickerContent : MonoBehaviour
	{
		readonly DatePickerCollection m_Selection = new DatePickerCollection();
		public UnityEvent OnSelectionChanged = new UnityEvent();
		public DatePickerContent() { m_Selection.Modified += () => OnSelectionChanged.Invoke(); }
		public DatePickerCollection Selection => m_Selection;
		public void SelectRange(DateTime from, DateTime to) => m_Selection.SetRange(from, to);
	}

	public class DatePickerSettings : MonoBehaviour
	{
		DatePickerContent m_Content;
		// The content lives on the picker's object unless it is set.
		public DatePickerContent Content
		{
			get
			{
				if (m_Content == null) m_Content = GetComponentInChildren<DatePickerContent>(true) ?? gameObject.AddComponent<DatePickerContent>();
				return m_Content;
			}
			set => m_Content = value;
		}
	}

	public class DatePickerDropDownTextMeshPro : MonoBehaviour
	{
		public TextMeshProUGUI Label;
	}
}
