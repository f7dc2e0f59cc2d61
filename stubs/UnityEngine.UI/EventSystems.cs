// Stand-in for Unity's UnityEngine.EventSystems: the event system keeps the selected object and tells it when it is selected or deselected;
// there is no pointer, so nothing is under it and raycasts find nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public partial class UIBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system is dropped here; Unity's BaseEventData keeps it and reads its current
		/// input module and selected object from it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public float clickTime { get; set; }
		public InputButton button { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}

	[DisallowMultipleComponent]
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		GameObject m_Selected;
		bool m_Selecting;

		// The first enabled event system, as in Unity; null while there is none.
		public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;
		public GameObject currentSelectedGameObject => m_Selected;
		public bool alreadySelecting => m_Selecting;

		protected override void OnEnable() { s_Systems.Add(this); }
		protected override void OnDisable() { s_Systems.Remove(this); }

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_Selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
			m_Selecting = true;
			try
			{
				if (selected == m_Selected) return;
				if (m_Selected != null) foreach (var h in m_Selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
				m_Selected = selected;
				if (m_Selected != null) foreach (var h in m_Selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
			}
			finally { m_Selecting = false; }
		}

		public bool IsPointerOverGameObject() => false;
		public bool IsPointerOverGameObject(int pointerId) => false;
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
	}
}
