/*
 * Fills one row of the log popup from a single parsed log entry and routes the row's clicks back
 * to the popup. Init must run first: it keeps the entry and the popup, and writes the header,
 * time, detail and shortened stack lines into the row's child texts, which OnClick and OnMailClick
 * read later.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ButtonLog : MonoBehaviour
{
	private Logger.LogBody Log;
	private TextMeshProUGUI[] Messages;
	private PopupLog PopupLog;

	public void Init(int index, int indexMax, Logger.LogBody log, PopupLog popupLog)
	{
		Log = log;
		PopupLog = popupLog;
		// The shown count is one-based: index 0 of 12 entries reads "1 of 12".
		var count = string.Format("{0} of {1}", index + 1, indexMax);
		var timeM = "Time Stamp: [" + log.Event.TimeStamp + "] -- Time Since Start [" + log.Event.TimeSinceStart + "]";
		var typeM = ("Event Type: " + log.Event.EventType).Replace("\r", "").Replace("\n", "");
		var detailM = "Event Detail: " + log.Event.EventDetails;
		// Line breaks in the detail become spaces so it stays on one text line.
		detailM = detailM.Replace("\r", "");
		detailM = detailM.Replace("\n", " ");
		var stackM = "StackTrace: EMPTY";
		if (!string.IsNullOrEmpty(log.Event.EventStackTrace))
		{
			// Line 0 of the trace is skipped and only the second line is shown; a trace without a
			// newline shows its only line.
			var stacks = log.Event.EventStackTrace.Split('\n');
			stackM = "StackTrace: " + (stacks.Length > 1 ? stacks[1] : stacks[0]);
		}
		// Texts are taken in child order as header, time, detail and stack, so the row needs at
		// least four.
		Messages = GetComponentsInChildren<TextMeshProUGUI>();
		if (Messages != null && Messages.Length > 0)
		{
			Messages[0].text = count + " -- [" + log.Event.EventType + "] -- [Build Tag: " + log.Event.BuildTag + "]";
			Messages[1].text = timeM;
			Messages[2].text = detailM;
			Messages[3].text = stackM;
		}
	}

	/// <summary>
	/// Returns an empty string for any type other than "Log", "Warning" or "Error".
	/// </summary>
	private string CreateEventTypeString(string myIndex, string type, string buildTag)
	{
		var output = "";
		switch (type)
		{
			case "Log":
				output = myIndex + " -- [" + type + "] -- [Build Tag: " + buildTag + "]";
				break;
			case "Warning":
				output = myIndex + " -- [<color=orange>" + type + "</color>] -- [Build Tag: " + buildTag + "]";
				break;
			case "Error":
				output = myIndex + " -- [<color=red>" + type + "</color>] -- [Build Tag: " + buildTag + "]";
				break;
		}

		return output;
	}

	public void OnClick()
	{
		PopupLog.ShowStackTrace(Messages[0].text, Log);
	}

	public void OnMailClick()
	{
		var subject = Messages[0].text;
		var body = "";
		foreach (var message in Messages)
		{
			// The one-line stack summary is left out because the full trace is appended below.
			if (!message.text.Contains("StackTrace:"))
				body += message.text + "\n";
		}
		body += "\nStack Trace:\n" + Log.Event.EventStackTrace;
		PopupLog.ShowEmail(subject, body);
	}
}
