using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls its scrollbar to the top once, at Start and again on the first Update after layout, then
/// disables itself.
/// </summary>
public class TabbedUI : MyMonoBehaviour
{
    public string Key;
    [SerializeField]private Scrollbar ScrollBar;

    // Start is called before the first frame update
    void Start()
    {
        ScrollBar.value = 1;
    }

    // Update is called once per frame
    void Update()
    {
        ScrollBar.value = 1;
        enabled = false;
    }
}
