/*
 * Shows one saved log file name with its list number and, on click, asks the shared popup to load
 * that file by its name without ".json".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HistoryButton : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI TMP_LogFlileName;
	private string FileName;

	public void Init(string index, string fileName)
	{
		FileName = fileName.Replace(".json", "");
		TMP_LogFlileName.text = index + " " + fileName;
	}

	public void OnClick()
	{
		PopupLog.Instance.OnHistoryButtonClick(FileName);
	}
}
