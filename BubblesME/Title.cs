/*
 * Shows the current workspace's title and image in the header and listens for messages that set,
 * update or clear them. With an image UUID it polls TextureManager every frame until a sprite
 * arrives. Without one it shows a colored square with the title's first letter, its color chosen
 * from the background brightness. The shared-with-me message swaps in a fixed sprite and label.
 * SetTitle then ignores calls with fewer than two parameters so that label is kept. GetImage holds
 * the running poll so a new request or destroy can stop it.
 */
using System.Collections;
using DraraVel.Eventing;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Title : MyMonoBehaviour {
	[SerializeField] private TextMeshProUGUI text;
	[SerializeField] private Image image;
	[SerializeField] private TextMeshProUGUI initial;
	private Coroutine GetImage;
	[SerializeField] private Sprite sharedWithMeSprite;
	private Color sharedWithMeSpriteColor = new Color(0f, 0.40392157f, 0.49411765f, 1f);
	private NodeModel Node;
	private string ImageUUId;

	public override void Awake() {
		base.Awake();
		AddMessageListener(SetTitle, "SetTitle");
		AddMessageListener(UpdateWorkspaceTitle, "UpdateWorkspaceTitle");
		AddMessageListener(UpdateWorkspaceImage, "UpdateWorkspaceImage");
		AddMessageListener(SetTitleSharedWithMe, "SharedWithMeButtonClicked");
		AddMessageListener(ClearTitle, "LOGOUT");
		// Text and image stay hidden until a title is set.
		text.enabled = false;
		image.enabled = false;
	}

	protected override void OnDestroy() {
		aja.Destroy();
		base.OnDestroy();
		// Stops any image poll still running when the object is destroyed.
		if (GetImage != null) {
			StopCoroutine(GetImage);
		}
	}

	private void ClearTitle(string eventFilter, object[] p) {
		text.text = "";
		image.sprite = null;
		text.enabled = false;
		image.enabled = false;
	}

	private IEnumerator WaitForWorkspaceImage(string imageUUID) {
		// The loop ends once image.sprite is non-null, whether set by a callback or elsewhere. A
		// new Read is issued every frame until then, so several callbacks can be pending and any
		// non-null one sets the image.
		while (image.sprite == null) {
			yield return null;
			TextureManager.Read(imageUUID, sprite => {
				if (sprite != null) {
					image.sprite = sprite;
					image.gameObject.GetComponent<AspectRatioHelper>().SetRatio();
					image.color = Color.white;
					initial.enabled = false;
					image.enabled = true;
				}
			});
		}
	}

	private void SetTitleSharedWithMe(string eventFilter, object[] p) {
		image.sprite = sharedWithMeSprite;
		image.gameObject.GetComponent<AspectRatioHelper>().SetRatio();
		text.text = "Shared with me";
		image.enabled = true;
		image.color = sharedWithMeSpriteColor;
		initial.enabled = false;
	}

	private void SetTitle(string eventFilter, object[] p) {
		// Null parameters are ignored. With fewer than two parameters while the shared label is
		// shown, the call is skipped, e.g. a one-element p keeps the shared header.
		if (p == null || (p.Length < 2 && text.text == "Shared with me")) {
			return;
		}

		NodeModel nodeModel = aja.ParseParam<NodeModel>(p, 0);
		if (nodeModel != null) {
			Node = nodeModel;
			text.text = nodeModel.Title;
			text.enabled = true;
			// Clearing the sprite lets WaitForWorkspaceImage keep polling until the new image
			// loads.
			image.sprite = null;
			if (GetImage != null) {
				StopCoroutine(GetImage);
			}

			if (nodeModel.ImageUUID == null || string.IsNullOrEmpty(nodeModel.ImageUUID)) {
				// The hex background color becomes the square's color, and the initial is the
				// title's first character, so an empty title would throw.
				Vector3 vector3 = ColoredStringHelper.ParseHexToRGB(nodeModel.BackgroundColor);
				image.color = new Color(vector3.x, vector3.y, vector3.z);
				initial.text = nodeModel.Title.Substring(0, 1);

				// The channel sum, from 0 for black to 3 for white, is the brightness passed on to
				// choose the initial's color.
				float num = image.color.r + image.color.g + image.color.b;
				initial.color = Encode.GetTextColor(num);
				initial.enabled = true;
				image.enabled = true;
				image.gameObject.GetComponent<AspectRatioHelper>().SetAspectRatio(1f);
			}
			else {
				// Coroutines cannot start on an inactive object, so the image is not loaded while
				// this header is hidden.
				if (gameObject.activeInHierarchy) {
					ImageUUId = (nodeModel.ImageUUID);
					GetImage = StartCoroutine(WaitForWorkspaceImage(nodeModel.ImageUUID));
				}
			}
		}
	}

	private void UpdateWorkspaceTitle(string eventFilter, object[] p) {
		NodeModel nodeModel = (NodeModel) p[0];
		// Applies only when the update's id matches the displayed node, so SetTitle must have set
		// Node first.
		if (nodeModel.id == Node.id) {
			text.text = nodeModel.Title;
			text.enabled = true;
		}
	}

	private void UpdateWorkspaceImage(string filter, object[] p) {
		NodeModel nodeModel = (NodeModel) p[0];
		// Reloads only when the update is for the shown node and its image UUID has changed.
		if (Node.UuId == nodeModel.UuId && ImageUUId != nodeModel.ImageUUID) {
			ImageUUId = nodeModel.ImageUUID;
			UpdateWorkspaceImage(nodeModel);
		}
	}

	private void UpdateWorkspaceImage(NodeModel node) {
		if (GetImage != null) {
			StopCoroutine(GetImage);
		}
		if (string.IsNullOrEmpty(node.ImageUUID)) {
			image.sprite = null;
			image.gameObject.GetComponent<AspectRatioHelper>().SetAspectRatio(1f);
			Vector3 vector3 = ColoredStringHelper.ParseHexToRGB(node.BackgroundColor);
			image.color = new Color(vector3.x, vector3.y, vector3.z);
			initial.text = node.Title.Substring(0, 1);

			float num = image.color.r + image.color.g + image.color.b;
			initial.color = Encode.GetTextColor(num);
			initial.enabled = true;
			image.enabled = true;
		}
		else {
			if (gameObject.activeInHierarchy) {
				// The sprite is cleared so the new poll keeps running until the new image arrives.
				image.sprite = null;
				GetImage = StartCoroutine(WaitForWorkspaceImage(node.ImageUUID));
			}
		}
	}
}
