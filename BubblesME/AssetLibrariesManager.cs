using Bubbles_UI;
using Doozy.Runtime.Signals;
using DraraVel;
using DraraVel.Eventing;
using UnityEngine;

public class AssetLibrariesManager : ODD_Behaviour {
	// Start is called before the first frame update
	private void Start() {
		// Registers the handler under the message name spelled exactly as "InitCustomLibrarires".
		Messenger.AddMessageListener(InitCustomLibrarires, "InitCustomLibrarires");
	}

	private void InitCustomLibrarires(string eventFilter, object[] p) {
	}
}
