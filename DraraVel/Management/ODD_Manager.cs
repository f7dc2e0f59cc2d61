using System;
using System.Collections.Generic;
using DraraVel.Eventing;
using DraraVel.L10N;
using DraraVel.Threading;

namespace DraraVel.Management {
/// <summary>
/// Static registry of all managers, keyed both by concrete type and by interface type; a single
/// instance usually sits in both maps.
/// </summary>
public class ODD_Manager : Object {
	/// <summary>
	/// The list of registered managers.
	/// </summary>
	public static Dictionary<Type, ODD_Manager> ManagerList = new Dictionary<Type, ODD_Manager> ();

	/// <summary>
	/// The list of registered manager interface instances.
	/// </summary>
	public static Dictionary<Type, object> ManagerInterfaceList = new Dictionary<Type, object> ();

	/// <summary>
	/// Gets a manager interface given known types.
	/// </summary>
	/// <returns>The manager.</returns>
	/// <typeparam name="T">The type of the manager interface.</typeparam>
	public static T getManager<T> () {

		//handle system managers,  deal with invalid indices
		if (typeof (T) == typeof (I_ODD_EventManager) && !ManagerInterfaceList.ContainsKey (typeof (I_ODD_EventManager))) {
			// Event, localization and thread managers are created on first request, so callers
			// never get null for these three interfaces.
			ODD_EventManager.RegisterDefault<ODD_EventManager> ();
		}
		if (typeof (T) == typeof (I_ODD_L10NManager) && !ManagerInterfaceList.ContainsKey (typeof (I_ODD_L10NManager) ) ) {
			ODD_L10NManager.RegisterDefault<ODD_L10NManager> ();
		}
		if (typeof (T) == typeof (I_ODD_ThreadManager) && !ManagerInterfaceList.ContainsKey (typeof (I_ODD_ThreadManager))) {
			ODD_ThreadManager.RegisterDefault<ODD_ThreadManager> ();
		}

		//return the interface for the registered manager
		if (ManagerInterfaceList.Count > 0  && ManagerInterfaceList.ContainsKey (typeof (T))) {
			// The stored object is cast to T; this throws if something other than a T was stored
			// under typeof(T).
			return  (T) ManagerInterfaceList [typeof ( T )];
		} else {
			// Any other interface that was never registered yields null for reference types, so
			// callers must check the result.
			return default (T);
		}
	}

	/// <summary>
	/// Finalizes initialization for all managers.
	/// </summary>
	public static void FinalizeManagers () {
		// Managers receive InitComplete in dictionary enumeration order, which is not a declared
		// order; no manager should rely on another having finished InitComplete.
		if (ManagerList.Count > 0) {
			foreach (KeyValuePair <Type, ODD_Manager> mgr in ManagerList) {
				// A manager must not register or remove managers here, since changing ManagerList
				// during the foreach throws.
				mgr.Value.InitComplete ();
			}
		}
	}

	/// <summary>
	/// Runs the update call for all managers until Mono framework enters teardown.. should be call after
	/// entire framework finishes awake call. Defaults to last execution order. 
	/// </summary>
	public static void UpdateManagers () {
		if (ManagerList.Count > 0) {
			foreach (KeyValuePair <Type, ODD_Manager> mgr in ManagerList) {
				// The same rule holds here: registering a manager from inside Update modifies the
				// dictionary being enumerated and throws.
				mgr.Value.Update ();
			}
		}
	}

	/// <summary>
	/// Allows each manager to perform initial start post awake and post reference retrieval
	/// </summary>
	public virtual void InitComplete () {}

    /// <summary>
    /// Performs operations which need to execute during the update call of monobehaviour object.
    /// </summary>
    public virtual void Update () {}

    /// <summary>
    /// Performs cleanup when the managers are cleared.
    /// </summary>
    public virtual void Teardown () { }

	/// <summary>
	/// Calls teardown and deletes all manager references. This will clear the list.
	/// </summary>
	public static void ClearManagers () {		

		List <ODD_Manager> mgrObjects = new List<ODD_Manager> ();
		List <Object> mgrIFObjects = new List<Object> ();

		//send teardown call to all of managers
		foreach (KeyValuePair <Type, ODD_Manager> mgr in ManagerList) {
			// Every manager gets Teardown before any list is cleared, so a manager can still look
			// up others during its own teardown.
			mgr.Value.Teardown ();
			mgrObjects.Add (mgr.Value);
		}

		//Now clear the manager references
		while (mgrObjects.Count > 0) {
			// Nulling the temporary list slots drops only those copies; the dictionaries keep
			// their references until the Clear calls below.
			mgrObjects [0] = null;
			mgrObjects.RemoveAt (0);
		}

		//Now clear the interface references
		foreach (KeyValuePair <Type, Object> mgr in ManagerInterfaceList) {
			mgrIFObjects.Add (mgr.Value);
		}

		//Now clear the manager references
		while (mgrIFObjects.Count > 0) {
			mgrIFObjects [0] = null;
			mgrIFObjects.RemoveAt (0);
		}

		//finally, can clear the lists
		ManagerList.Clear ();
		// After this, getManager recreates the event, L10N and thread defaults on next request;
		// every other manager has to be registered again.
		ManagerInterfaceList.Clear ();
	}
}
}
