/*
 * Defines an Inspector-editable asset holding a named list of popup entries. Each entry pairs a
 * view name with phone and tablet prefabs, a destroy-on-hide flag and a slot for the spawned
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FendaTo.PopupManager
{
    [Serializable]
    public class PopupView
    {
        [SerializeField] 
        public string ViewName;
        [SerializeField] 
        public GameObject PhonePrefab;
        [SerializeField] 
        public GameObject TabletPrefab; 
        [SerializeField] 
        public bool DestroyOnHide;
        
        [SerializeField] 
        public GameObject InstantiatedGameObject;
    }

    [CreateAssetMenu(fileName = "PopupData", menuName = "FendaTo/PopupDatabase")]
    public class PopupManagerScriptableObject : ScriptableObject
    {
        public List<PopupView> PopupViews;
        public string Name;
    }
}
