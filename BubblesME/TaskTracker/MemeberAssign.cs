/*
 * Represents one member row in the assignment dropdowns, or a header that shows the chosen member.
 * Init writes the name and initials at once, then awaits the member's image and shows either the
 * sprite or a coloured background behind the initials. Clicking a row broadcasts "MemberAssigned"
 * with the member and node type. Every non-header row listening to that message shows its check
 * mark only if it holds the same user.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using RestIntegration;
using UnityEngine.Events;
using BubblesPermissions;

namespace TaskTracker
{
    public class MemeberAssign : MyMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI nameField;
        [SerializeField]
        private TextMeshProUGUI SubText;
        [SerializeField]
        private TextMeshProUGUI InitialField;
        [SerializeField]
        private Image image;
        [SerializeField]
        private GameObject MyCheck;
        /// <summary>
        /// Headers have their button disabled and skip the check-mark update.
        /// </summary>
        [SerializeField]
        private bool isHeader;

        private Button button;
        private NodeMember member;
        private string NodeType;

        void Start()
        {
            aja.AddMessageListener(SelectionMade, "MemberAssigned", "", "");
            // Expects a Button component on the same GameObject.
            button = GetComponent<Button>();
            MyCheck.SetActive(false);
            button.enabled = !isHeader;
        }

        private void SelectionMade(string eventFilter, object[] p)
        {
            if(isHeader) return;

            NodeMember member = (NodeMember)p[0];
            // Matching is by UserID, not by object, so every row for the selected user shows a
            // check and all others clear theirs.
            MyCheck.SetActive(member.UserID == this.member.UserID);
        }

        public async void Init(NodeMember node, string nodeType)
        {
            this.member = node;
            this.NodeType = nodeType;

            // Replaces the literal word "Workspace" in the subtitle with the node type; a row
            // without SubText skips this step.
            if(SubText != null) SubText.text = SubText.text.Replace("Workspace", NodeType);

            nameField.text = member.UserNameFirst + " " + member.UserNameLast;
            if (node.UserID == UserData.User.id) nameField.text += " (you)";
            InitialField.text = member.GetInitials();

            // The name and initials are already visible while the image loads, and the code below
            // runs only once GetImage completes.
            Sprite sprite = await member.GetImage();

            if (sprite == null)
            {
                Vector3 color = new Vector3(0, 1, 0);
                if (!string.IsNullOrEmpty(member.BackgroundColor))
                {
                    color = ColoredStringHelper.ParseHexToRGB(member.BackgroundColor);
                }

                this.image.color = new Color(color.x, color.y, color.z);
                float totalColor = this.image.color.r + this.image.color.g + this.image.color.b;

                InitialField.color = Encode.GetTextColor(totalColor);
            }
            else
            {
                this.image.sprite = sprite;
                this.image.color = Color.white;
                this.image.gameObject.SetActive(true);
                InitialField.gameObject.SetActive(false);
            }
        }

        public void MemeberSelected()
        {
            // The member and node type are sent in this order; AssignMemberDropdown reads both,
            // while InviteAssignee reads only the member.
            this.aja.SendMessage("MemberAssigned", "", "", new object[] { this.member, this.NodeType });
        }
    }
}
