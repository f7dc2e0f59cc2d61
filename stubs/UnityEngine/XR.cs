// Stand-in for Unity's XR module, AR Foundation, AR Subsystems, XR Core Utils and XR Legacy Input Helpers (SpatialTracking):
// no XR device, so no subsystems, no sessions running, no planes found, no pose tracked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial interface ISubsystem { }

	public static partial class SubsystemManager
	{
		public static void GetSubsystems<T>(List<T> subsystems) where T : ISubsystem { subsystems.Clear(); }
	}
}

namespace UnityEngine.XR
{
	public partial class XRMeshSubsystem : ISubsystem { }
}

namespace UnityEngine.XR.ARSubsystems
{
	public enum PlaneClassification { None = 0, Wall, Floor, Ceiling, Table, Seat, Door, Window }
}

namespace UnityEngine.XR.ARFoundation
{
	using UnityEngine.XR.ARSubsystems;

	public partial class ARSession : MonoBehaviour
	{
		public void Reset() { }
	}

	public partial class ARPlane : MonoBehaviour
	{
		public PlaneClassification classification { get; internal set; }
	}

	public partial class ARPlaneMeshVisualizer : MonoBehaviour { }

	public partial class ARCameraManager : MonoBehaviour { }

	public partial class ARSessionOrigin : MonoBehaviour { }
}

namespace Unity.XR.CoreUtils
{
	using UnityEngine;

	// Only imported by the project's files; the namespace holds this one type.
	public partial class XROrigin : MonoBehaviour { }
}

namespace UnityEngine.SpatialTracking
{
	public partial class TrackedPoseDriver : MonoBehaviour { }
}
