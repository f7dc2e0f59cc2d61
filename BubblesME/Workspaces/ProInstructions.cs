/*
 * An instructions popup. Its buttons hide it, open a fixed web page, or swap it for the
 * "CreateProWorkspace" popup.
 */
using UnityEngine;

namespace Workspaces
{
    public class ProInstructions : MyMonoBehaviour
    {
        public float height;
        
        public override void Awake()
        {
            base.Awake();
        }
        
        // Start is called before the first frame update
        void Start()
        {
            height = Screen.height;
        }

        public void OnClick()
        {
            // Hides this popup first, then asks by name for the create-workspace popup.
            PopupHide();
            ODD.SendMessage("ShowPopup", "CreateProWorkspace");
        }

        public void OpenWebsite()
        {
            // Opens the system browser on a fixed external page.
            Application.OpenURL("https://www.giantitp.com/comics/oots0001.html");
        }
        
        public void OnClose()
        {
            PopupHide();
        }
        
        private void PopupHide()
        {
            ODD.SendMessage("HidePopup");
        }
    }
}
