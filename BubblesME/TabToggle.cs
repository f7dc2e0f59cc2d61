using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// This little script will change the text color of a tab when the tab is enabled/disabled. 
/// </summary>
public class TabToggle : MyMonoBehaviour
{
    /// <summary>
    /// Each tab takes its title from an "InitKeyName" message filtered by this Key, so tabs with
    /// different keys name themselves independently.
    /// </summary>
    [SerializeField] private string Key;
    
    [SerializeField] private TextMeshProUGUI Title;
    [SerializeField] private Color TitleOn;
    [SerializeField] private Color TitleOff;

    void Start()
    {
        aja.AddMessageListener(SetToggleName, "InitKeyName", Key);
    }

    private void SetToggleName(string filter, object[] p)
    {
        Title.text = aja.ParseParam<string>(p, 0);
    }
    public void OnToggle(Toggle toggle)
    {
        Title.color = toggle.isOn ? TitleOn : TitleOff;
    }
} 
