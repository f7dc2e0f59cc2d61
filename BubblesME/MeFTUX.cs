using UnityEngine;

/// <summary>
/// First-use help pages for the editor, one page per press: Return moves forward, Escape moves
/// back, and Return on the last page closes the popup.
/// </summary>
public class MeFTUX : MyMonoBehaviour {
    [SerializeField] GameObject Page1;
    [SerializeField] GameObject Page2;
    [SerializeField] GameObject Page3;
    void Update() {

        // Page 1
        if (Page1.activeSelf) {
            if (Input.GetKeyDown(KeyCode.Return)) {
                Page2.SetActive(true);
                Page1.SetActive(false);
            }
        }

        // Page 2
        else if (Page2.activeSelf) {
            if (Input.GetKeyDown(KeyCode.Return)) {
                Page3.SetActive(true);
                Page2.SetActive(false);
            }

            if (Input.GetKeyDown(KeyCode.Escape)) {
                Page1.SetActive(true);
                Page2.SetActive(false);
            }
        }

        // Page 3
        else if (Page3.activeSelf) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                Page2.SetActive(true);
                Page3.SetActive(false);
            }

            if (Input.GetKeyDown(KeyCode.Return)) {
                // The last page closes only the "MeFTUX" popup.
                aja.SendMessage("HidePopup", new object[] { "MeFTUX" });
            }
        }
    }
}
