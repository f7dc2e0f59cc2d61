// Stand-in for Unity's job system (Unity.Jobs) and Unity.Collections: NativeArray is a managed array; jobs run where they are called.
using System;

namespace Unity.Collections
{
	/// <summary>
	/// NativeArray holds a managed buffer and ignores its Allocator; Dispose only drops the buffer,
	/// after which Length is 0.
	/// </summary>
	public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class ReadOnlyAttribute : Attribute { }

	public partial struct NativeArray<T> : IDisposable where T : struct
	{
		T[] m_Buffer;
		public NativeArray(int length, Allocator allocator) { m_Buffer = new T[length]; }
		public NativeArray(T[] array, Allocator allocator) { m_Buffer = (T[])array.Clone(); }
		public int Length => m_Buffer?.Length ?? 0;
		public T this[int index] { get => m_Buffer[index]; set => m_Buffer[index] = value; }
		public T[] ToArray() => (T[])m_Buffer.Clone();
		public void CopyFrom(T[] array)
		{
			if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
			Array.Copy(array, m_Buffer, array.Length);
		}
		public void Dispose() { m_Buffer = null; }
	}
}

namespace Unity.Jobs
{
	public partial interface IJob
	{
		void Execute();
	}
}
