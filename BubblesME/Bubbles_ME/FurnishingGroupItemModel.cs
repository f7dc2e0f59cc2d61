/*
 * Serializable record of one grouped furnishing item: its name, position and rotation.
 */
using FendaTo.Framework;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bubbles_ME
{
    [Serializable]
    public class FurnishingGroupItemModel
    {
        public string Name;
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
