/*
 * Connects a UI toggle to ribbon selection. Every change of its value, on or off, asks the toolbar
 * manager to set this ribbon type, or, when a prefab is assigned, sends the prefab and the toggle
 * state through aja.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Bubbles.UI.ME.Managers;

namespace Bubbles.UI.ME
{
	public class MEPanelRibbonLibraryToggle : MyMonoBehaviour
	{
		[Header("CORE")]
		public eME_UIMode RibbonType;
		[SerializeField] GameObject RibbonPrefab = null;
		[SerializeField] GameObject RibbonPrefab_Phone = null;

		#region REFERENCES
		[Header("REFERENCES")]
		Toggle RefToggle;
		#endregion

		UnityAction<bool> OnValueChangedListener;

		private void Awake()
		{
			RefToggle = GetComponent<Toggle>();
			// A single stored delegate, so OnDisable removes exactly the listener that OnEnable
			// added.
			OnValueChangedListener = (a) => { OnToggle(); };
		}

		private void OnEnable()
		{
			RefToggle.onValueChanged.AddListener(OnValueChangedListener);
		}

		private void OnDisable()
		{
			RefToggle.onValueChanged.RemoveListener(OnValueChangedListener);
		}

		public void OnToggle()
		{
			Debug.Log("Toggling Ribbon Libraries! IT'S TOGGLING TIME!");
			if(RibbonPrefab == null)
			{
				ToolbarManager.Instance.OnSetRibbon(RibbonType);
			}else
			{
				aja.SendMessage("SetCurrentRibbon", "", "", new object[] { RibbonPrefab, RefToggle.isOn });
			}
		}
	}
}
