using UnityEngine;
using DraraVel.Support;
using NSpeex;
using DraraVel.Audio;

namespace DraraVel.Context
{
	/// <summary>
	/// Concrete context with no members of its own; it adds nothing to BasicContext.
	/// </summary>
	public class BasicFrameworkContext : BasicContext
	{
	}
}
