/*
 * Builds and switches the ribbons shown in the toolbar. At Start it instantiates one deactivated
 * ribbon per inspector prefab into the container, keyed by UI mode, then selects the Edit ribbon,
 * asks for panel 0 to be activated and subscribes to SetCurrentRibbon. Each switch destroys the
 * items of the ribbon currently shown, creates items on the new one and updates the library
 * toggle's icon. Besides the mode-keyed set, SetCurrentRibbon can switch to any ribbon prefab sent
 * over the bus; such prefabs are instantiated once and cached by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DraraVel.Eventing;

namespace Bubbles.UI.ME.Managers
{
    public class ToolbarManager : MyMonoBehaviour
    {
        private static ToolbarManager instance;

        #region INSPECTOR VARIABLES

        [Header("PREFABS")]
        [SerializeField] private List<MERibbonPrefab> RibbonPrefabs;

        [Header("REFERENCES")]
        [SerializeField] private Transform RibbonContainer;

        [Space]
        public METoggleRibbonLibrary ToggleRibbonLibrary;
        [SerializeField] private CompetitionMERibbonLibrary CompetitionMERibbonLibrary;
        #endregion

        #region PROPERTIES
        public static ToolbarManager Instance { get { return instance; } }
        /// <summary>
        /// Filled in Init from RibbonPrefabs; a duplicate Type throws on Add.
        /// </summary>
        public Dictionary<eME_UIMode, MERibbon> Ribbons { get; private set; }
        /// <summary>
        /// Ribbons instantiated on demand by SetCurrentRibbon, keyed by the prefab's name.
        /// </summary>
        public Dictionary<string, GameObject> Ribbons2 { get; private set; }
        /// <summary>
        /// The ribbon whose items currently exist; null until the first switch.
        /// </summary>
        public MERibbon CurrentRibbon { get; private set; }      
        #endregion

        void Init()
        {
            if (Ribbons == null)
            {
                Ribbons = new Dictionary<eME_UIMode, MERibbon>();
            }
            if (Ribbons2 == null)
            {
                Ribbons2 = new Dictionary<string, GameObject>();
            }

            foreach (var ribbonPrefab in RibbonPrefabs)
            {
                MERibbon ribbon = Instantiate(ribbonPrefab.Prefab, RibbonContainer).GetComponent<MERibbon>();
                // Each copy is deactivated as soon as it is created, before it is registered.
                ribbon.Deactivate();
                Ribbons.Add(ribbonPrefab.Type, ribbon);
            }

            // Requires an Edit entry among RibbonPrefabs, otherwise the dictionary lookup throws.
            OnSetRibbon(eME_UIMode.Edit);

            // Queued with 0 as its only parameter.
            aja.SendMessage("ActivatePanel", new object[] { 0 });

            // The listener is added last, so SetCurrentRibbon messages sent before Start are not
            // received here.
            aja.AddMessageListener(SetCurrentRibbon, "SetCurrentRibbon", "", "");
        }

        #region UNITY METHODS

        void Awake()
        {
            instance = this;
        }
        void Start()
        {
            Init();
        }
        #endregion

        public void OnSetRibbon(eME_UIMode ribbonType)
        {
            // Items of the outgoing ribbon are destroyed first, so only one ribbon holds items at
            // a time.
            if (CurrentRibbon != null)
            {
                CurrentRibbon.DestroyItems();
            }

            // Each case looks up its own key, so a mode missing from Ribbons throws
            // KeyNotFoundException. An unlisted mode leaves CurrentRibbon unchanged, and its items
            // are recreated right after being destroyed.
            switch (ribbonType)
            {
                case eME_UIMode.Edit:
                    CurrentRibbon = Ribbons[eME_UIMode.Edit];
                    break;
                case eME_UIMode.Decorate:
                    CurrentRibbon = Ribbons[eME_UIMode.Decorate];
                    break;
                case eME_UIMode.Office:
                    CurrentRibbon = Ribbons[eME_UIMode.Office];
                    break;
                case eME_UIMode.Events:
                    CurrentRibbon = Ribbons[eME_UIMode.Events];
                    break;
                case eME_UIMode.Landscape:
                    CurrentRibbon = Ribbons[eME_UIMode.Landscape];
                    break;
                case eME_UIMode.Film:
                    CurrentRibbon = Ribbons[eME_UIMode.Film];
                    break;
                case eME_UIMode.POV:
                    CurrentRibbon = Ribbons[eME_UIMode.POV];
                    break;
                case eME_UIMode.Comp_Decorate:
                    CurrentRibbon = Ribbons[eME_UIMode.Comp_Decorate];
                    break;
                case eME_UIMode.Comp_Edit:
                    CurrentRibbon = Ribbons[eME_UIMode.Comp_Edit];
                    break;
                case eME_UIMode.School:
                    CurrentRibbon = Ribbons[eME_UIMode.School];
                    break;
                case eME_UIMode.Annotations:
                    CurrentRibbon = Ribbons[eME_UIMode.Annotations];
                    break;
                case eME_UIMode.Safety:
                    CurrentRibbon = Ribbons[eME_UIMode.Safety];
                    break;
                case eME_UIMode.SecurityAndIT:
                    CurrentRibbon = Ribbons[eME_UIMode.SecurityAndIT];
                    break;
                default:
                    break;
            }

            CurrentRibbon.CreateItems();

            ToggleRibbonLibrary.SetRibbonIcon(CurrentRibbon);
        }

        private void SetCurrentRibbon(string filter, object[] p)
        {            
            // Parameter 0 is the ribbon prefab and parameter 1 says whether it is being switched
            // on; an off message does nothing.
            GameObject tempGO = aja.ParseParam<GameObject>(p, 0);
            bool isOn = aja.ParseParam<bool>(p, 1);

            if (isOn)
            {
                // Destroy Previous
                if (CurrentRibbon != null)
                {
                    CurrentRibbon.DestroyItems();
                }

                // Create new Ribbon
                GameObject ribbon = null;

                // The prefab's name is the cache key, so two prefabs with the same name share one
                // instance.
                if (!Ribbons2.ContainsKey(tempGO.name))
                {
                    ribbon = Instantiate(tempGO, RibbonContainer);
                    Ribbons2.Add(tempGO.name, ribbon);
                }
                else
                {
                    ribbon = Ribbons2[tempGO.name];
                }

                // A cached ribbon is reused as it is; the prefab must carry an MERibbon component,
                // or the CreateItems call throws.
                CurrentRibbon = ribbon.GetComponent<MERibbon>();
                
                CurrentRibbon.CreateItems();
                
                ToggleRibbonLibrary.SetRibbonIcon(CurrentRibbon);
            }
        }
    }
}
