// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): listeners added in code run on Invoke, in the order added;
// a listener's exception reaches the caller, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
		readonly List<Delegate> m_Calls = new List<Delegate>();
		internal void Add(Delegate d) { if (d != null) m_Calls.Add(d); }
		internal void Remove(Delegate d) { int i = m_Calls.FindIndex(c => c.Equals(d)); if (i >= 0) m_Calls.RemoveAt(i); }
		// Listeners added or removed while the event runs take effect from the next Invoke.
		internal Delegate[] Calls() => m_Calls.ToArray();
		public void RemoveAllListeners() => m_Calls.Clear();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() { foreach (UnityAction c in Calls()) c(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> c in Calls()) c(arg0, arg1, arg2); }
	}
}
