// Stand-in for Unity's render-pipeline volume types (SRP Core Volume, URP DepthOfField), Post Processing v2's layer, and placeholders
// for the engine modules that files import (Profiling, Assertions, UIElements, Experimental.Rendering): settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
	public enum CullMode { Off = 0, Front = 1, Back = 2 }

	public partial class VolumeParameter<T>
	{
		public bool overrideState { get; set; }
		public virtual T value { get; set; }
		public VolumeParameter() { }
		public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
	}

	public partial class FloatParameter : VolumeParameter<float>
	{
		public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
	}

	public partial class MinFloatParameter : FloatParameter
	{
		public float min;
		public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
		public override float value { get => base.value; set => base.value = Mathf.Max(value, min); }
	}

	public partial class ClampedFloatParameter : FloatParameter
	{
		public float min, max;
		public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
		public override float value { get => base.value; set => base.value = Mathf.Clamp(value, min, max); }
	}

	public partial class VolumeComponent : ScriptableObject
	{
		public bool active { get; set; } = true;
	}

	public partial class VolumeProfile : ScriptableObject
	{
		public List<VolumeComponent> components = new List<VolumeComponent>();
		public T Add<T>(bool overrides = false) where T : VolumeComponent
		{
			if (components.OfType<T>().Any()) throw new InvalidOperationException("Component already exists in the volume");
			var c = CreateInstance<T>();
			components.Add(c);
			return c;
		}
		public bool TryGet<T>(out T component) where T : VolumeComponent
		{
			component = components.OfType<T>().FirstOrDefault();
			return component != null;
		}
	}

	public partial class Volume : MonoBehaviour
	{
		VolumeProfile m_Profile;
		public VolumeProfile sharedProfile { get; set; }
		/// <summary>The volume's own profile; the shared one until one is set, a new empty one if there is neither.</summary>
		public VolumeProfile profile
		{
			get { if (m_Profile == null) m_Profile = sharedProfile != null ? sharedProfile : ScriptableObject.CreateInstance<VolumeProfile>(); return m_Profile; }
			set => m_Profile = value;
		}
		public bool isGlobal { get; set; } = true;
		public float weight { get; set; } = 1f;
	}
}

namespace UnityEngine.Rendering.Universal
{
	public sealed partial class DepthOfField : VolumeComponent
	{
		public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
		public ClampedFloatParameter aperture = new ClampedFloatParameter(5.6f, 1f, 32f);
		public ClampedFloatParameter focalLength = new ClampedFloatParameter(50f, 1f, 300f);
	}
}

namespace UnityEngine.Rendering.PostProcessing
{
	public sealed partial class PostProcessLayer : MonoBehaviour { }
}

namespace UnityEngine.Experimental.Rendering
{
	public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4 }
}

namespace UnityEngine.Profiling
{
	public static partial class Profiler
	{
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}

namespace UnityEngine.Assertions
{
	public static partial class Assert
	{
		public static void IsTrue(bool condition) { if (!condition) throw new AssertionException("Value was False", "Expected: True"); }
		public static void IsNotNull(object value) { if (value == null) throw new AssertionException("Value was Null", "Expected: Value was not Null"); }
	}

	public partial class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(message + "\n" + userMessage) { }
	}
}

namespace UnityEngine.UIElements
{
	public partial class VisualElement { }
}
