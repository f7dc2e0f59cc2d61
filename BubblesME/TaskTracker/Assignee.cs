/*
 * Fills one avatar row with a person's full name, a subtitle naming the node type, and either a
 * remote picture or coloured initials. Init has two overloads, one for a node member and one for a
 * user entity, and both follow the same steps. Each sets the name and marks the signed-in user
 * with " (you)". It then shows the picture when an image id exists, or else tints the image with
 * the stored background colour and writes initials in a colour derived from that tint.
 * UpdateRemoteSprite swaps in the loaded texture and hides the initials.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using RestIntegration;
using RestService;
using BubblesPermissions;

namespace TaskTracker
{
    public class Assignee : MyMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI nameField;
        [SerializeField]
        private TextMeshProUGUI SubText;
        [SerializeField]
        private TextMeshProUGUI ImageText;
        [SerializeField]
        private Image image;

        /// <summary>
        /// Set only by the NodeMember overload of Init.
        /// </summary>
        private NodeMember Node;

        // Start is called before the first frame update
        void Start()
        {

        }

        public void Init(NodeMember node, string nodeType)
        {
            Node = node;
            nameField.text = Node.UserNameFirst + " " + Node.UserNameLast;
            // The "{nodeType}" placeholder is replaced only once; after the first Init it is gone,
            // and later calls leave the subtitle as it is.
            SubText.text = SubText.text.Replace("{nodeType}", nodeType);

            // Compared with the signed-in user's id from UserData so the viewer's own row is
            // marked.
            if (Node.UserID == UserData.User.id) nameField.text += " (you)";

            if (string.IsNullOrEmpty(Node.ImageId))
            {
                // Without a background colour, the avatar falls back to pure green (0, 1, 0).
                Vector3 color = new Vector3(0, 1, 0);
                if (!string.IsNullOrEmpty(Node.BackgroundColor))
                {
                    color = ColoredStringHelper.ParseHexToRGB(Node.BackgroundColor);
                }

                image.color = new Color(color.x, color.y, color.z);
                // The sum of the three channels, which ranges from 0 to 3, is what
                // Encode.GetTextColor receives to pick the initials' colour.
                float totalColor = image.color.r + image.color.g + image.color.b;

                ImageText.color = Encode.GetTextColor(totalColor);
                // Takes the first letter of each name; an empty name adds nothing.
                ImageText.text = Node.UserNameFirst.FirstLetter() + Node.UserNameLast.FirstLetter();
            }
            else
            {
                UpdateRemoteSprite(Node.ImageId);
            }
        }
        public void Init(UserEntity user, string nodeType)
        {
            nameField.text = user.given_name + " " + user.family_name;
            SubText.text = SubText.text.Replace("{nodeType}", nodeType);

            if (user.id == UserData.User.id) nameField.text += " (you)";

            // A user with no image object, or one whose image id is empty, is shown with initials
            // just like a user without a picture.
            if (user.image == null || string.IsNullOrEmpty(user.image.id))
            {
                Vector3 color = new Vector3(0, 1, 0);
                if (!string.IsNullOrEmpty(user.backgroundColor))
                {
                    color = ColoredStringHelper.ParseHexToRGB(user.backgroundColor);
                }

                image.color = new Color(color.x, color.y, color.z);
                float totalColor = image.color.r + image.color.g + image.color.b;

                ImageText.color = Encode.GetTextColor(totalColor);
                ImageText.text = user.GetInitials();
            }
            else
            {
                UpdateRemoteSprite(user.image.id);
            }
        }

        private void UpdateRemoteSprite(string imageUuId)
        {
            // When the id is empty or TextureManager.Read returns no sprite, the method returns
            // without touching the image, so the avatar keeps its previous sprite and initials
            // text.
            if (string.IsNullOrEmpty(imageUuId))
            {
                return;
            }

            Sprite newSprite = TextureManager.Read(imageUuId);

            if (newSprite == null)
            {
                return;
            }

            Debug.Log($"<color=yello>Remote Chat Image Id:[<color=green>{imageUuId}</color>] - Texture Manager Reponse </color>");

            this.image.sprite = newSprite;
            // White leaves the sprite untinted and replaces any background colour a fallback
            // avatar set earlier.
            this.image.color = Color.white;

            image.gameObject.SetActive(true);
            ImageText.gameObject.SetActive(false);
        }

    }
}
