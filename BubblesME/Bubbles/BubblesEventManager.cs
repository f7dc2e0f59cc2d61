/*
 * Declares BubblesEventManager, a BasicContext subclass with no members of its own.
 */
using DraraVel.Context;

namespace Bubbles
{
    public class BubblesEventManager : BasicContext { }
}
