/*
 * Declares Bubbles, a BasicContext subclass that adds nothing of its own.
 */
using DraraVel.Context;

namespace Bubbles
{
    public class Bubbles : BasicContext { }
}
