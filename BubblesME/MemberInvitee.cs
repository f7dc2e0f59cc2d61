/*
 * Renders one member row in the member list, with full name, initials and avatar. Clicking a row
 * broadcasts "MemberSelected" with the member, and every non-header row shows its check mark only
 * if it holds that member. Header rows ignore selections and have their button disabled.
 */
using BubblesPermissions;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MemberInvitee : MyMonoBehaviour
{
    [SerializeField] TextMeshProUGUI nameField;
    [SerializeField] TextMeshProUGUI InitialField;
    [SerializeField] Image image;
    [SerializeField] GameObject MyCheck;
    [SerializeField] bool isHeader;

    Button button;
    NodeMember member;

    void Start()
    {
        aja.AddMessageListener(SelectionMade, "MemberSelected");
        button = GetComponent<Button>();
        MyCheck.SetActive(false);
        button.enabled = !isHeader;
    }

    void SelectionMade(string eventFilter, object[] p)
    {
        if(isHeader)
        { return; }
        var selectedNode = (NodeMember)p[0];
        // Rows are matched by UserID, so at most rows of that user show a check.
        MyCheck.SetActive(selectedNode.UserID == member.UserID);
    }

    public async void Init(NodeMember node)
    {
        member = node;
        nameField.text = member.UserNameFirst + " " + member.UserNameLast;
        InitialField.text = member.GetInitials();
        // Without an image, the row keeps its initials on a colored background. With an image, the
        // sprite replaces the initials.
        var img = await member.GetImage();
        if (img == null)
        {
            // The background falls back to pure green when the member has no background color
            // string.
            var color = new Vector3(0, 1, 0);
            if (!string.IsNullOrEmpty(member.BackgroundColor))
            {
                color = ColoredStringHelper.ParseHexToRGB(member.BackgroundColor);
            }
            image.color = new Color(color.x, color.y, color.z);
            var textColor = Encode.GetTextColor(image.color.r + image.color.g + image.color.b);
            InitialField.color = textColor;
        }
        else 
        {  
            image.sprite = img;
            image.color = Color.white;
            image.gameObject.SetActive(true);
            InitialField.gameObject.SetActive(false);
        }
    }

    public void MemeberSelected()
    {
        aja.SendMessage("MemberSelected", member);
    }
}
