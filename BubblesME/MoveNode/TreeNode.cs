/*
 * Displays one row of the move tree: Init shows the node's name and the icon for its type, and
 * floors are greyed out and made unclickable. A click sends the node as the
 * "MoveNodeTreeNodeClick" message that MoveNode handles.
 */
using System;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FendaTo.Framework;
using aja = AppDeclerations;

namespace MoveNode
{
    public class TreeNode : MyMonoBehaviour
    {  
        [SerializeField] private TextMeshProUGUI Name;
        [SerializeField] private Button Button;
        [SerializeField] private GameObject[] Images;
        [SerializeField] private Image NodeImage;
        private NodeModel Node;
        void Start()
        {
            
        }

        public void Init(NodeModel node)
        {
            this.Node = node;
            
            this.Name.text = Node.name;
            if(Node.Type == NodeType.Floor)
            {
                Button.interactable = Node.Type != NodeType.Floor;
                Name.color = new Color(0, 0, 0, 0.25f);
            }
            // Picks the icon by the node type's numeric value minus one, so the Images array order
            // must follow NodeType starting at value 1.
            this.Images[((int)Node.Type) - 1].gameObject.SetActive(true);
        }

        public async void UpdateSprite()
        {
            Sprite sprite = await Node.GetImage();
            // Leaves the image hidden when no sprite is returned.
            if(sprite == null) return;
            
            Debug.Log("&&&&&&&&&&&&&&&&& ProjectCard " + Node.ImageUUID + " - Texture Manager Reponse &&&&&&&&&&&&&&&&&&");
            NodeImage.sprite = sprite;
            NodeImage.gameObject.SetActive(true);
            AspectRatioHelper.SetAspectRatioHelper(NodeImage.gameObject);
        }
        public void ShowImage()
        {

        }

        public void OnClick()
        {
            aja.SendMessage("MoveNodeTreeNodeClick", "", "", Node);
        }
    }
}
