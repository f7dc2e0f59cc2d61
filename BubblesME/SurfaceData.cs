/*
 * Serializable struct pairing a Collider called Checker with a Transform called Surface.
 */
using System;
using UnityEngine;

[Serializable]
public struct SurfaceData
{
    public Collider     Checker;
    public Transform    Surface;
}
