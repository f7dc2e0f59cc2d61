/*
 * Manages one ribbon of toggle buttons. CreateItems instantiates each prefab into ItemsContainer,
 * binds it to this ribbon and activates the ribbon; DestroyItems removes the items, deactivates
 * the ribbon and closes any open sub-ribbon. Items is created in Awake, so items can only be
 * created after Awake has run. Every frame, ToolbarParent is moved to ItemsContainer's world
 * position, so sub-ribbons spawned under it follow the ribbon.
 */
using DraraVel;
using DraraVel.Eventing;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.UI.ME
{
    public class MERibbon : MonoBehaviour
    {
        /***********
         * FIELDS
         * *********/
        [Header("ITEMS ANIMATION PARAMETERS")]
        [Range(0, 0.1f)]
        [SerializeField] private float ItemSpawnInterval = 0.05f;

        [Header("CORE")]
        public Transform ToolbarParent;
        [SerializeField] private Sprite AssociatedIcon;
        [SerializeField] private Color AssociatedColor;
        [SerializeField] public bool ScaleToolbarButtons;
        [SerializeField] public float ToolbarButtonParentScale;
        [SerializeField] public float ToolbarButtonContentSpacing;

        [Header("PREFABS")]
        [SerializeField] private List<GameObject> ItemsPrefabs;

        /***********
         * PROPERTIES
         * *********/

        [Header("REFERENCES")]
        [SerializeField] private Transform ItemsContainer;
        public List<METoggleRibbon> Items { get; private set; }
        public Sprite Icon { get { return AssociatedIcon; } }
        public Color Color { get { return AssociatedColor; } }

        /// <summary>
        /// Reads the object's own active flag, not whether its parents are active.
        /// </summary>
        public bool IsActive { get { return this.gameObject.activeSelf; } }

        private void Init()
        {
            Items = new List<METoggleRibbon>();
        }

        #region Behaviour
        private void Awake()
        {
            Init();
        }

        private void Update()
        {
            ToolbarParent.position = ItemsContainer.position;
        }
        #endregion // Behaviour

        public void Activate()
        {
            this.gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            this.gameObject.SetActive(false);

            // ToolbarParent's first child is treated as the open sub-ribbon: it is animated out,
            // destroyed, and a deselection message is sent.
            if (ToolbarParent.childCount > 0)
            {
                Debug.Log("Close Sub Ribbon " + ToolbarParent.GetChild(0).gameObject.name);
                var ribbon = ToolbarParent.GetChild(0).gameObject.GetComponent<MEPanelSubRibbon>();
                ribbon.OnAnimateHide();
                Destroy(ribbon.gameObject);
                Context.BasicContext.SendMessage("MESubRibbonDeSelected");
            }
        }
        public void CreateItems()
        {
            Debug.Log("Create Items [" + gameObject.name + "]");
            foreach (GameObject prefab in ItemsPrefabs)
            {
                // Each prefab must carry METoggleRibbon on its root, and Items keeps the items in
                // prefab order.
                var item = Instantiate(prefab, ItemsContainer).GetComponent<METoggleRibbon>();
                item.Init(this);
                Items.Add(item);
            }
            Activate();
        }

        /// <summary>
        /// Unity destroys the objects at the end of the frame, but Items is emptied at once, so a
        /// repeated call finds nothing to destroy.
        /// </summary>
        public void DestroyItems()
        {
            foreach (METoggleRibbon item in Items)
            {
                Destroy(item.gameObject);
            }
            Items.Clear();
            Deactivate();
        }
    }
}
