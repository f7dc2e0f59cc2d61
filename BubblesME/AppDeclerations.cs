/*
 * Declares AppDeclerations, a global-namespace BasicContext subclass that adds no members.
 */
using DraraVel.Context;

public class AppDeclerations : BasicContext { }
