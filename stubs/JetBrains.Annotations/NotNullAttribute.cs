// Stand-in for JetBrains.Annotations: the code-analysis attribute the project marks parameters with; it has no effect at run time.
using System;

namespace JetBrains.Annotations
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class NotNullAttribute : Attribute { }
}
