/*
 * A serializable pair of strings: a field name and its data.
 */
using System;
using UnityEngine;

namespace FendaTo.Framework.BuildData
{
    [Serializable]
    public class BuildData
    {
        [SerializeField]
        public string FieldName;
        [SerializeField]
        public string FieldData;
    }
}
