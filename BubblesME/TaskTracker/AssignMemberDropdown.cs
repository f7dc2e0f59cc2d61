/*
 * Controls a collapsible member picker that a toggle button flips between a rolled-up and a
 * dropped-down view. When a "MemberAssigned" message arrives, the dropdown is flipped and both
 * header rows are initialised with the member and node type from the message. Their placeholder
 * texts are then hidden. Each time the list opens, its layout is rebuilt and the background is
 * resized to the shorter of the list content and the viewport.
 */
using UnityEngine;
using RestIntegration;
using UnityEngine.UI;
using BubblesPermissions;

namespace TaskTracker
{
    public class AssignMemberDropdown : MyMonoBehaviour
    {
        [SerializeField]
        private GameObject RolledUp;
        [SerializeField]
        private GameObject DroppedDown;
        [SerializeField]
        private Button toggle;
        [SerializeField]
        private MemeberAssign header1;
        [SerializeField]
        private GameObject placeholderText1;
        [SerializeField]
        private MemeberAssign header2;
        [SerializeField]
        private GameObject placeholderText2;
        [SerializeField]
        private RectTransform MemberDropdownPanelBackground;
        [SerializeField]
        private RectTransform MemberDropdownViewport;
        [SerializeField]
        private RectTransform MemberDropdownContent;

        /// <summary>
        /// Last member received from a "MemberAssigned" message; it is null until the first
        /// selection.
        /// </summary>
        private NodeMember member;

        public void Start()
        {
            aja.AddMessageListener(MemberSelected, "MemberAssigned", "", "");
        }

        private void MemberSelected(string eventFilter, object[] p)
        {
            // The dropdown is flipped before the headers change, so a selection made while the
            // list is open also closes it.
            this.ToggleDropDown();

            // Parameter 0 is the NodeMember and parameter 1 the node type string, which is the
            // order MemeberAssign.MemeberSelected sends them in.
            this.member = aja.ParseParam<NodeMember>(p, 0);
            string NodeType = aja.ParseParam<string>(p, 1);
            this.header1.Init(this.member, NodeType);
            this.header1.gameObject.SetActive(true);
            this.header2.Init(this.member, NodeType);
            this.header2.gameObject.SetActive(true);

            this.placeholderText1.SetActive(false);
            this.placeholderText2.SetActive(false);
        }

        public void ToggleDropDown()
        {
            // Each object is flipped on its own, so the two views stay opposite only if they start
            // in opposite states.
            this.DroppedDown.SetActive(!this.DroppedDown.activeSelf);
            this.RolledUp.SetActive(!this.RolledUp.activeSelf);
            if (this.DroppedDown.activeSelf)
            {
                // The content is rebuilt first so that its sizeDelta includes newly added rows
                // before UpdateDropdownBorder reads it.
                LayoutRebuilder.ForceRebuildLayoutImmediate(MemberDropdownContent);
                this.UpdateDropdownBorder();
            }
        }

        public void UpdateDropdownBorder()
        {
            Vector2 contentSize = MemberDropdownContent.sizeDelta;
            Vector2 viewportSize = MemberDropdownViewport.sizeDelta;
            // The background takes whichever is shorter. Content 120 high inside a 300-high
            // viewport gives a 120-high background, while 500-high content is capped at 300. The
            // width is copied from the same source.
            if (contentSize.y < viewportSize.y)
            {
                MemberDropdownPanelBackground.sizeDelta = contentSize;
            }
            else
            {
                MemberDropdownPanelBackground.sizeDelta = viewportSize;
            }
        }
    }
}
