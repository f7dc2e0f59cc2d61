/*
 * Declares an empty MyMonoBehaviour subclass with no members of its own yet.
 */
using UnityEngine;
using DraraVel;

public class WebGLPlugin : MyMonoBehaviour
{

}
