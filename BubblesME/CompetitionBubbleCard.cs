/*
 * Shows one competition bubble node as a card. Init stores the node, then fills the image, the
 * title and the description. The image arrives through the GetImage callback passed to
 * TextureManager.Read, which switches the card between a green with-image look and a red no-image
 * look and records the result in CardContainsImage. A "CompetitionCardUpdate" message carrying
 * this card's node id reloads the card and then sends "CheckCardImages" so that listeners can
 * recount the images.
 */
using System;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionBubbleCard : MyMonoBehaviour
{
	[SerializeField]
	private Sprite CachedSprite;

	[Header("VISUAL REFERENCES")]
	[SerializeField]
	private Image BubbleImage;

	[SerializeField]
	private TextMeshProUGUI BubbleTitle;

	[SerializeField]
	private TextMeshProUGUI BubbleDescription;

	[SerializeField]
	private GameObject ImageRef;

	[SerializeField]
	private GameObject NoImageRef;

	[SerializeField]
	private GameObject RedBackground;

	[SerializeField]
	private GameObject GreenBackground;

	[SerializeField]
	private GameObject RedBubbleIcon;

	[SerializeField]
	private GameObject GreenBubbleIcon;

	/// <summary>
	/// Only GetImage sets this, so it stays false until the texture callback has run;
	/// CompetitionSubmitYourEntry counts cards where it is false as missing an image.
	/// </summary>
	public bool CardContainsImage;

	public NodeModel Node { get; private set; }

	private void Start()
	{
		AddMessageListener(UpdateCard, "CompetitionCardUpdate");
	}

	public void Init(NodeModel bubble)
	{
		Node = bubble;
		SetImage();
		SetTitle();
		SetDescription();
	}

	private void SetTitle()
	{
		// Underscores become spaces after upper-casing, so "my_bubble" shows as "MY BUBBLE".
		BubbleTitle.text = Node.Title.ToUpper().Replace('_', ' ');
	}

	private void SetDescription()
	{
		// A null description is shown as an empty string.
		BubbleDescription.text = (string.IsNullOrEmpty(Node.Description) ? "" : Node.Description);
	}

	public void SetImage()
	{
		TextureManagerRequest(Node.ImageUUID);
	}

	public void TextureManagerRequest(string value)
	{
		TextureManager.Read(value, GetImage);
	}

	public void GetImage(Sprite sprite)
	{
		// A null sprite means no texture is available: the no-image placeholder, red background
		// and red icon are shown, and the card counts as missing its image.
		if (sprite == null)
		{
			ImageRef.SetActive(value: false);
			NoImageRef.SetActive(value: true);
			CachedSprite = null;
			BubbleImage.sprite = null;
			RedBackground.SetActive(value: true);
			GreenBackground.SetActive(value: false);
			RedBubbleIcon.SetActive(value: true);
			GreenBubbleIcon.SetActive(value: false);
			CardContainsImage = false;
		}
		else
		{
			// With a sprite, each visual pair flips the other way, so only one of each red/green
			// pair is active at a time.
			CachedSprite = sprite;
			BubbleImage.sprite = CachedSprite;
			ImageRef.SetActive(value: true);
			NoImageRef.SetActive(value: false);
			RedBackground.SetActive(value: false);
			GreenBackground.SetActive(value: true);
			RedBubbleIcon.SetActive(value: false);
			GreenBubbleIcon.SetActive(value: true);
			CardContainsImage = true;
		}
	}

	public void OpenBubbleButton()
	{
		// The popup only opens when a marker is registered under this node's id; otherwise the
		// button does nothing.
		if (Bubbles_ME_Data.MEData.BubbleMarkers.ContainsKey(Node.UuId))
		{
			aja.SendMessage("ShowPopup", "", "", "Bubble", Bubbles_ME_Data.MEData.BubbleMarkers[Node.UuId]);
		}
	}

	public void UpdateCard(string messageName, params object[] p)
	{
		// Cards with no node yet, messages with no parameters, and messages whose first parameter
		// is another node's id are all ignored.
		if (Node != null && p != null && p.Length != 0 && Node.UuId == (string)p[0])
		{
			Init(Node);
			// Sent after the reload so that listeners recount the cards that lack an image.
			aja.SendMessage("CheckCardImages", new object[0]);
		}
	}
}
