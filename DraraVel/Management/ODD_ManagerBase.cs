using System.Collections.Generic;
using UnityEngine;


namespace DraraVel.Management {
/// <summary>
/// Generic base that ties a concrete manager to its interface type iT; the static Manager field is
/// shared by every subclass that uses the same iT.
/// </summary>
public class ODD_ManagerBase <iT> : ODD_Manager {
	public static iT Manager;

	/// <summary>
	/// Register and initialize a manager. Entries can be overridden or ignored based on registration params.
	/// </summary>
	/// <param name="overrideIfExists">Replace an already registered manager.</param>
	public static void Register <T> (bool overrideIfExists = true ) where T : ODD_ManagerBase<iT>, new() {
		ODD_ManagerBase<iT> existingManager = null;

		//lookup by interface type
		if (ManagerInterfaceList.Count > 0 && ManagerInterfaceList.ContainsKey (typeof (iT))) {
			// This cast assumes the object registered under iT derives from ODD_ManagerBase<iT>;
			// the two Register methods are the only shown code that fills the map, and both keep
			// that true.
			existingManager = (ODD_ManagerBase <iT>) ManagerInterfaceList [typeof (iT)];
		}

		//now cleanup based on instance having been found
		if (existingManager != null) {
			if (overrideIfExists) {
				// The old instance is removed by its own concrete type, so replacing it with a
				// different type leaves no stale ManagerList entry.
				ManagerList.Remove (existingManager.GetType());
				existingManager.Teardown ();
				existingManager = null;
			} else {
				// With overrideIfExists false, the first registration wins and the new manager is
				// never constructed.
				return;
			}
		}

		//create, initialize and register instance
		T mgr = new T ();
		// Initialize runs before the manager is put in the maps, so it cannot find itself through
		// getManager.
		mgr.Initialize ();
		ManagerList [typeof(T)] = mgr;
		ManagerInterfaceList [typeof(iT)] = mgr;
	}

	/// <summary>
	/// Registers the default manager.
	/// </summary>
	public static void RegisterDefault <T>() where T : ODD_ManagerBase<iT>, new () {
		// Unlike Register, this performs no existence check and no Teardown; any earlier instance
		// under iT is overwritten silently.
		T mgr = new T ();
		mgr.Initialize ();
		ManagerList [typeof(T)] = mgr;
		ManagerInterfaceList [typeof(iT)] = mgr;
	}

	/// <summary>
	/// Initializes the registered manager.
	/// </summary>
	public virtual void Initialize () {
	}
}
}
