// Stand-in for Unity's render-pipeline volume types (SRP Core Volume, URP DepthOfField), Post Processing v2's layer, and placeholders
// for the engine modules that files import (Profiling, Assertions, UIElements, Experimental.Rendering): settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
	public enum CullMode { Off = 0, Front = 1, Back = 2 }
	public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
	public enum RenderQueue { Transparent = 3000 }

	public partial class VolumeParameter<T>
	{
		public virtual T value { get; set; }
		public VolumeParameter(T value, bool overrideState = false) { this.value = value; }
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

	public partial class VolumeComponent : ScriptableObject { }

	public partial class VolumeProfile : ScriptableObject
	{
		public List<VolumeComponent> components = new List<VolumeComponent>();
		/// <summary>How a profile gets its components (the scene's profiles hold what the host adds).</summary>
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
		/// <summary>A new empty profile until one is set.</summary>
		public VolumeProfile profile
		{
			get { if (m_Profile == null) m_Profile = ScriptableObject.CreateInstance<VolumeProfile>(); return m_Profile; }
			set => m_Profile = value;
		}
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
	// Only imported by the project's files; the namespace holds this one type.
	public enum GraphicsFormat { None = 0 }
}

namespace UnityEngine.Profiling
{
	// Only imported by the project's files; the namespace holds this one type.
	public static partial class Profiler { }
}

namespace UnityEngine.Assertions
{
	// Only imported by the project's files; the namespace holds this one type.
	public static partial class Assert { }
}

namespace UnityEngine.UIElements
{
	// Only imported by the project's files; the namespace holds this one type.
	public partial class VisualElement { }
}
