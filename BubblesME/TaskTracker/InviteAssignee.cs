/*
 * Drives a dialog for choosing a node member as either the assignee or the assigner. Init records
 * which role is being set, builds one dropdown row per distinct user of the node, and fills the
 * node type into the title and subtext. It also listens for "MemberAssigned" to remember the
 * picked member and enable the assign button. OnAssign then sends "SetAssignee" or "SetAssignedBy"
 * with that member and hides the dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using RestIntegration;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using BubblesPermissions;

namespace TaskTracker
{
    public class InviteAssignee : MyMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI TMP_Title;
        [SerializeField]
        private TextMeshProUGUI TMP_Subtext;

        [SerializeField]
        private GameObject MemberDropDownParent;
        [SerializeField]
        private GameObject MemberDropDownPrefab;
        [SerializeField]
        private Button ButtonAssign;

        private NodeMember[] Members;
        private NodeModel Node;

        private NodeMember SelectedMem;
        private string SelectedRoleId;

        /// <summary>
        /// Set once the rows are built, so a later Init does not instantiate them again.
        /// </summary>
        private bool DropdownInit;
        /// <summary>
        /// True makes OnAssign send "SetAssignee"; false makes it send "SetAssignedBy".
        /// </summary>
        private bool SetAssignee;

        // Start is called before the first frame update
        void Start()
        {

        }

        public void Init(NodeModel node, bool setAssignee)
        {
            SetAssignee = setAssignee;
            Members = node.Members;
            Node = node;
            PopulateMemberDropDown();

            aja.AddMessageListener(SelectionMadeMember, "MemberAssigned", "", "");

            TMP_Title.text = TMP_Title.text.Replace("{nodeType}", node.Type.ToString());
            TMP_Subtext.text = TMP_Subtext.text.Replace("{nodeType}", node.Type.ToString());
        }

        private void SelectionMadeMember(string eventFilter, object[] p)
        {
            // Only parameter 0 is read; the node type that MemeberAssign sends alongside it is
            // ignored here.
            this.SelectedMem = (NodeMember)p[0];
            this.ButtonAssign.interactable = true;
        }

        public void OnAssign()
        {
            // SelectedMem holds the last member picked; this class makes the button interactable
            // only in SelectionMadeMember.
            if(SetAssignee) aja.SendMessage("SetAssignee", "", "", new object[] { this.SelectedMem });
            else aja.SendMessage("SetAssignedBy", "", "", new object[] { this.SelectedMem });
            this.Close();
        }

        public void Close()
        {
            // Deactivates rather than destroys, so the rows and the stored selection remain if the
            // dialog is shown again.
            this.gameObject.SetActive(false);
        }

        private void PopulateMemberDropDown()
        {
            // Tracks UserIDs already shown, so members with ids A, B, A produce two rows because
            // the second A is skipped.
            List<string> links = new List<string>();

            if(Members != null && !DropdownInit)
            {
                foreach(NodeMember members in Members)
                {
                    if (!links.Contains(members.UserID))
                    {
                        GameObject link = Instantiate(MemberDropDownPrefab, MemberDropDownParent.transform);
                        // The node type text goes into the row's subtitle and is sent back with
                        // the row's selection message.
                        link.GetComponent<MemeberAssign>().Init(members, Node.Type.ToString());
                        links.Add(members.UserID);
                    }
                }
                DropdownInit = true;
            }
        }
    }
}
