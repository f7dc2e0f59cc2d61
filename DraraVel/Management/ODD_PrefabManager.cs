/*
 * Resolves prefab names to paths and caches each answer in a static table shared by all instances;
 * resolution returns the name unchanged. The two GetPrefab overloads return null.
 */
using System.Collections.Generic;
using UnityEngine;
using DraraVel.Context;
using DraraVel.JSON;
using DraraVel.Eventing;


namespace DraraVel.Management
{
    [AddComponentMenu("ODD/Managers/Player Mode Manager")]
    public class ODD_PrefabManager : ODD_ManagerBase<I_ODD_PrefabManager>, I_ODD_PrefabManager
    {
        /// <summary>
        /// Static, so entries are shared across instances and persist until Teardown sets the table
        /// to null.
        /// </summary>
        public static Dictionary<string, string> PrefabList = new Dictionary<string,string> ();

        private I_ODD_SettingsManager m_SettingsManager = null;
        private I_ODD_SettingsManager SettingsManager
        {
            get
            {
                if (m_SettingsManager == null)
                {
                    m_SettingsManager = ODD_Manager.getManager<I_ODD_SettingsManager>();
                }

                return m_SettingsManager;
            }
        }

        public override void Initialize()
        {            
            Manager = this;
        }

        public override void InitComplete()
        {
        }

        public override void Teardown()
        {
            PrefabList = null;
            base.Teardown();
        }

        /// <summary>
        /// The first request for a name stores FindPrefab's answer. Later requests return the
        /// stored entry without calling FindPrefab again.
        /// </summary>
        public string GetPrefabPath ( string prefabName ) {
			if (!PrefabList.ContainsKey (prefabName)) {
				PrefabList [prefabName] = FindPrefab(prefabName);				
			}

			return PrefabList [prefabName];
		}

        private string FindPrefab ( string prefabName)
        {
            return prefabName;
        }

        public GameObject GetPrefab (string p)
        {
            return null;
        }

        public GameObject GetPrefab(int p)
        {
            return null;
        }
    }
}
