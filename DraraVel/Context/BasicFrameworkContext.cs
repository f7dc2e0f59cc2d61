/*
 * Derives from BasicContext without adding or overriding any members.
 */
using UnityEngine;

namespace DraraVel.Context
{
	public class BasicFrameworkContext : BasicContext
	{
	}
}
