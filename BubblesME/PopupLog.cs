using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The "Log" popup: lists the saved log files, shows the entries of the one picked, the stack
/// trace of an entry, and mails an entry.
/// </summary>
public class PopupLog : MonoBehaviour
{
	public static PopupLog Instance;

	[SerializeField] private HistoryButton HistoryButtonPrefab;
	[SerializeField] private Transform HistoryList;
	[SerializeField] private ButtonLog ButtonLogPrefab;
	[SerializeField] private Transform LogList;
	[SerializeField] private GameObject StackTracePanel;
	[SerializeField] private TextMeshProUGUI StackTraceTitle;
	[SerializeField] private TextMeshProUGUI StackTraceText;

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		Clear(HistoryList);
		string[] fileNames = FileHelper.GetLocalFileNames("Logs");
		for (int i = 0; i < fileNames.Length; i++)
		{
			HistoryButton button = Instantiate(HistoryButtonPrefab, HistoryList);
			button.Init((i + 1).ToString(), fileNames[i].TrimStart('/'));
		}
	}

	/// <summary>
	/// Lists the entries of a saved log file; fileName has no extension.
	/// </summary>
	public void OnHistoryButtonClick(string fileName)
	{
		Clear(LogList);
		string[] logs = LogManager.Instance.ReadSessionLog(fileName, true);
		if (logs == null)
			return;

		var (_, items) = LogManager.Instance.ParseLogFile(logs);
		for (int i = 0; i < items.Count; i++)
		{
			ButtonLog button = Instantiate(ButtonLogPrefab, LogList);
			button.Init(i, items.Count, items[i], this);
		}
	}

	public void ShowStackTrace(string title, Logger.LogBody log)
	{
		StackTracePanel.SetActive(true);
		StackTraceTitle.text = title;
		StackTraceText.text = log.Event.EventStackTrace;
	}

	public void ShowEmail(string subject, string body)
	{
		Application.OpenURL("mailto:?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
	}

	private void Clear(Transform list)
	{
		for (int i = list.childCount - 1; i >= 0; i--)
		{
			Destroy(list.GetChild(i).gameObject);
		}
	}
}
