/*
 * Base component that splits Unity's lifecycle into shared hooks, which every instance runs, and
 * authority hooks, which run only when the network authority check in Awake passed. Awake caches
 * the transform, game object and renderer and computes Authority once. It then optionally pushes
 * its reset level to child behaviours, registers OnReset with the reset system and runs SharedInit
 * and AuthorityInit. Start then runs AuthorityInitComplete before SystemInitComplete. On a reset,
 * the callback delegate runs before SetToDefaults. SetToDefaults restores the registered reset
 * level if a temporary SetResetLevel call moved it.
 */
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.Rendering;
using System;
using DraraVel.Network;

namespace DraraVel
{
	public class ODD_Behaviour : MonoBehaviour
	{
		public string BehaviourId = "";
		protected ODD_Messenger Messenger = new ODD_Messenger();

		public delegate void ResetCallback();
		/// <summary>
		/// Starts as a no-op so OnReset can invoke it without any subscriber; OnReset also checks
		/// for null in case it is reassigned.
		/// </summary>
		public ResetCallback ResetCallbackDelegate = () => { };

		public GameObject ObjectRoot;
		public string ObjectRootName;

		[HideInInspector]
		public int ResetLevel = int.MaxValue; //OnReset will never execute for this object type

		[Header("Network Context")]
		[Tooltip("The context in which this object has authority to update")]
		public AuthorityContext authorityContext = AuthorityContext.interactive;

		[HideInInspector]
		public bool ApplyResetToChildren = false;

		/// <summary>
		/// True after a non-permanent SetResetLevel call has registered OnReset at a level other
		/// than ResetLevel; SetToDefaults uses it to move the registration back.
		/// </summary>
		private bool resetLevelModified = false;

		[NonSerialized]
		private Transform LocalTransform;
		/// <summary>
		/// Cached after first use, or set in InitBehaviour; the setter can point it at another
		/// transform, while editorTransform always reads the real one.
		/// </summary>
		new public Transform transform
		{
			get
			{
				if (LocalTransform == null)
				{
					LocalTransform = base.gameObject.transform;
				}
				return LocalTransform;
			}
			set
			{
				LocalTransform = value;
			}
		}
		public Transform editorTransform
		{
			get
			{
				return base.gameObject.transform;
			}
		}

		[NonSerialized]
		private GameObject LocalGameObject;
		new public GameObject gameObject
		{
			get
			{
				if (LocalGameObject == null)
				{
					LocalGameObject = base.gameObject;
				}
				return LocalGameObject;
			}
			set
			{
				LocalGameObject = value;
			}
		}
		public GameObject editorGameObject
		{
			get
			{
				return base.gameObject;
			}
		}

		[NonSerialized]
		new public Renderer renderer;

		/// <summary>
		/// Unity editor callback, run when the component is added or reset; it stores the topmost
		/// ancestor and its name.
		/// </summary>
		protected virtual void Reset()
		{
			//Cache Object Name
			ObjectRoot = editorTransform.root.gameObject;
			if (ObjectRoot == null)
			{
				ObjectRoot = editorGameObject;
			}
			ObjectRootName = ObjectRoot.name;
		}

		protected authorityCheckDelegate HasNetworkAuthorityCheck;

		protected Guid NetLock = Guid.Empty;

		private bool AuthorityCached;
		private bool Authority;

		public delegate bool authorityCheckDelegate();

		/// <summary>
		/// Recomputes and stores Authority, which the Update hooks read. In the interactive case,
		/// authority holds if the lock belongs to the local player, if nothing holds the lock and
		/// this is a server or peer, or if this is a client with no server connection. Example:
		/// NetLock empty on a server gives true; a lock held by another player on a connected
		/// client gives false.
		/// </summary>
		public virtual bool HasNetworkAuthority()
		{
			switch (authorityContext)
			{
				case (AuthorityContext.client):
					Authority = BaseServerAbstractionLayer.IsClient || BaseServerAbstractionLayer.IsStandAlone;//we're running trivially
					break;
				case (AuthorityContext.server):
					Authority = BaseServerAbstractionLayer.IsServer;
					break;
				case (AuthorityContext.interactive):
					Authority = (NetLock == BaseServerAbstractionLayer.LocalPlayerNetworkID) || ((NetLock == Guid.Empty) && (BaseServerAbstractionLayer.IsServer || BaseServerAbstractionLayer.IsPeer)) || (BaseServerAbstractionLayer.IsClient && !BaseServerAbstractionLayer.IsConnectedToServer); //server or client
					break;
				default:
					Authority = false;//default to false for now
					break;
			}

			AuthorityCached = true;

			return Authority;
		}

		#region Unity Event Hooks

		private void Awake()
		{
			//Init the core behaviour stuff
			InitBehaviour();

			//apply changes to child too
			if (ApplyResetToChildren)
			{
				// Also returns this component itself, so its own reset level is set permanently
				// along with its children's.
				var children = GetComponentsInChildren<ODD_Behaviour>();

				foreach (var child in children)
				{
					child.SetResetLevel(ResetLevel, true);
				}
			}

			BaseServerAbstractionLayer.RegisterResetListener(OnReset, ResetLevel);

			//Init the subclass stuff
			SharedInit();
			// Uses the value computed by InitBehaviour at the top of Awake, so AuthorityInit sees
			// the same decision as the later hooks.
			if (Authority)
			{
				AuthorityInit();
			}
		}

		/// <summary>
		/// Runs after all Awake calls, so completion hooks can rely on other objects' Init methods
		/// having run.
		/// </summary>
		private void Start()
		{
			if (Authority)
				AuthorityInitComplete();

			SystemInitComplete();
		}

		private void Update()
		{
			SharedUpdate();
			if (Authority)
				AuthorityUpdate();
		}

		private void FixedUpdate()
		{
			SharedFixedUpdate();
			if (Authority)
				AuthorityFixedUpdate();
		}

		private void LateUpdate()
		{
			SharedLateUpdate();
			if (Authority)
				AuthorityLateUpdate();
		}

		#endregion

		#region sub class method overrides

		protected virtual void SharedInit() { }
		protected virtual void AuthorityInit() { }
		protected virtual void SystemInitComplete() { }
		protected virtual void AuthorityInitComplete() { }

		protected virtual void SharedUpdate() { }
		protected virtual void AuthorityUpdate() { }

		protected virtual void DataUpdate() { }

		protected virtual void SharedFixedUpdate() { }
		protected virtual void AuthorityFixedUpdate() { }

		protected virtual void SharedLateUpdate() { }
		protected virtual void AuthorityLateUpdate() { }

		/// <summary>
		/// Called from OnDestroy; overrides should call base so the messenger is torn down.
		/// </summary>
		protected virtual void Destroy()
		{
			Messenger.Destroy();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Caches the local transform, GO and other items. Avoids Unitys checks for null when using transform etc.
		/// Also checks permissions and whether we're local etc to set flags and pre cache certain items
		/// </summary>
		private void InitBehaviour()
		{
			Authority = HasNetworkAuthority();
			transform = base.gameObject.transform;
			gameObject = base.gameObject;
			renderer = gameObject.GetComponent<Renderer>();
		}
		#endregion

		/// <summary>
		/// Moves the OnReset registration to level. A permanent call also stores level as
		/// ResetLevel; a temporary one sets the flag that lets the next reset restore it. Example:
		/// ResetLevel 5, SetResetLevel(2) registers at 2; when that reset fires, SetToDefaults
		/// re-registers at 5.
		/// </summary>
		public virtual void SetResetLevel(int level, bool permanent = false)
		{
			//auto unregister and register if we have to
			BaseServerAbstractionLayer.UnRegisterResetListener(OnReset);
			BaseServerAbstractionLayer.RegisterResetListener(OnReset, level);

			if (permanent)
			{
				ResetLevel = level;
			}

			resetLevelModified = !permanent;
		}

		/// <summary>
		/// Unregistering stops the reset system from calling into this component after it is
		/// destroyed.
		/// </summary>
		protected virtual void OnDestroy()
		{
			Destroy();
			BaseServerAbstractionLayer.UnRegisterResetListener(OnReset);
		}

		/// <summary>
		/// Unity's overloaded equality makes a destroyed component compare equal to null, which
		/// guards listeners that fire after destruction.
		/// </summary>
		private void OnReset()
		{
			//sanity check
			if (this == null)
				return;

			//Execute callbacks first
			if (ResetCallbackDelegate != null)
				ResetCallbackDelegate.Invoke();

			//now do internal logic
			SetToDefaults();
		}

		/// <summary>
		/// Overrides should call base, or a temporary reset level is never restored.
		/// </summary>
		protected virtual void SetToDefaults()
		{
			if (resetLevelModified)
			{
				SetResetLevel(ResetLevel);
			}
			resetLevelModified = false;
		}
	}
}
