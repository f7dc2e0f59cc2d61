// Stand-in support for the UI stand-ins (not a Unity API): Unity gives a cloned component its own copy of its serialized objects
// (events, option lists), while the engine stand-in's Instantiate copies such references as they are. A value held here is made
// anew for a clone on first use: the holder keeps the instance id of the component that owns the value.
using System;

namespace UnityEngine.UI
{
	internal struct PerInstance<T> where T : class
	{
		int m_Owner;
		T m_Value;

		// make receives the value the original held (or null) and returns the clone's own.
		public T Get(Object owner, Func<T, T> make)
		{
			int id = owner.GetInstanceID();
			if (m_Owner != id || m_Value == null) { m_Value = make(m_Owner == id ? null : m_Value); m_Owner = id; }
			return m_Value;
		}

		public void Set(Object owner, T value) { m_Owner = owner.GetInstanceID(); m_Value = value; }
	}
}
