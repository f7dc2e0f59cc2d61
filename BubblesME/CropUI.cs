/*
 * Lets the user pick a crop region of an uploaded image and sends that region out as PNG bytes. A
 * selector rectangle sits over the image. Single touch or mouse input either drags a handle to
 * resize the selector or pans the image beneath it, while a pinch or the Zoom scrollbar rescales
 * it. Each frame Update routes the input, then HandleZoom applies any change of Zoom.value against
 * the cached zoomVal, and MoveSelectionIntoImage shifts the image so the selector stays inside it.
 * Start reads the popup parameters, InitUploadImage loads the image and aspect ratio, InitSize
 * resets the layout, and ApplySelection cuts the pixels out.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Inspector;

public class CropUI : MyMonoBehaviour
{
    /// <summary>
    /// Which drag, if any, is in progress; set when a touch starts and cleared to None when it
    /// ends.
    /// </summary>
    private State currentState;
    /// <summary>
    /// Width/height ratio for each cropper type; the Free entry is filled from the loaded image in
    /// InitUploadImage.
    /// </summary>
    private Dictionary<Bubbles_UI.UploadImage.CropperType, float> asepctRatioLookaside;
    private Image target;
    public RestIntegration.NodeModel Node;
    private GameObject Selector;
    private Scrollbar Zoom;
    private RectTransform SelectorRectTransform;
    private AspectRatioFitter aspectRatioFitter;
    private Vector2 previousMousePosition;
    private Bubbles_UI.UploadImage.CropperType DesiredAspectRatio = Bubbles_UI.UploadImage.CropperType.Free;
    /// <summary>
    /// Direction of the grabbed handle, read from HandleGrab and kept until the touch ends so the
    /// pivot shift can be undone.
    /// </summary>
    private Vector2 activeDirection;
    private RectTransform imageContainerRectTransform;
    /// <summary>
    /// Last zoom value applied to the selector scale; Update compares it with Zoom.value to detect
    /// a change.
    /// </summary>
    private float zoomVal = 1;
    private Bubbles_UI.UploadImage uploadImage;

    /// <summary>
    /// Finger distance in the previous pinch frame; null while no pinch runs, so the first pinch
    /// frame yields zero change.
    /// </summary>
    private float? pinchDistance;

    private enum State
    {
        None,
        CornerGrab,
        BarGrab,
        Pan
    }

    #region Input Handling

    private void Update()
    {
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    HandleTouchBegan(touch.position);
                    break;
                case TouchPhase.Moved:
                    HandleTouchMoved(touch.position);
                    break;
                case TouchPhase.Ended:
                    HandleTouchEnded(touch.position);
                    break;
                default:
                    break;
            }
        }
        else if (Input.touchCount == 2)
        {
            var pDist = pinchDistance ?? Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            pinchDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            float diagonal = Mathf.Sqrt(Mathf.Pow(target.rectTransform.rect.width, 2) + Mathf.Pow(target.rectTransform.rect.height, 2));

            // The pinch delta is scaled by the image diagonal: spreading the fingers 50 px on a
            // 300x400 image (diagonal 500) raises Zoom by 0.1.
            Zoom.value += (pinchDistance.Value - pDist) / diagonal;
            Zoom.value = Mathf.Clamp(Zoom.value, 0.01f, 1f);
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                HandleTouchBegan(Input.mousePosition);
            }
            if (Input.GetMouseButton(0))
            {
                HandleTouchMoved(Input.mousePosition);
            }
            if (Input.GetMouseButtonUp(0))
            {
                HandleTouchEnded(Input.mousePosition);
            }
        }

        // Zoom.value can be changed by a pinch, a corner drag or the scrollbar itself, and every
        // one of them reaches the selector here.
        if (zoomVal != Zoom.value)
        {
            HandleZoom();
        }

        // The handles are placed around the selector every frame, after all of this frame's
        // changes.
        aja.SendMessageImmediate("SetHandlesAroundRect", GetWorldRect(SelectorRectTransform));

        // The reset button shows only while the zoom differs from its initial value of 1.
        if (zoomVal == 1)
        {
            ResetButton.SetActive(false);
        }
        else
        {
            ResetButton.SetActive(true);
        }
    }

    [SerializeField]
    private GameObject ResetButton;
    /// <summary>
    /// Clears any rotation of the image and reruns the full layout reset.
    /// </summary>
    public void Reset()
    {
        target.rectTransform.eulerAngles = new Vector3(0, 0, 0);
        InitSize();
    }

    #endregion Input Handling

    #region EventHandlers

    /// <summary>
    /// Adds the zoom change to the selector scale rather than setting it, so from scale 1 the scale
    /// tracks the value: going from 1 to 0.6 gives a delta of -0.4 and a scale of 0.6. The image is
    /// then moved by the selector's overshoot so the selection stays on it.
    /// </summary>
    private void HandleZoom()
    {
        Zoom.value = Mathf.Max(0.01f, Zoom.value);
        var inverseZoomVal = Zoom.value - zoomVal;
        zoomVal = Zoom.value;
        SelectorRectTransform.localScale = new Vector3(SelectorRectTransform.localScale.x + inverseZoomVal, SelectorRectTransform.localScale.y + inverseZoomVal, 1);

        Rect selectorRect = GetWorldRect(SelectorRectTransform);
        Rect imageRect = GetWorldRect(target.rectTransform);
        Vector2 tempMove = MoveSelectionIntoImage(selectorRect, imageRect);
        ApplyOffsetToPosition(target.rectTransform, tempMove);
    }

    private void SetAspectRatio(float ratio)
    {
        if (aspectRatioFitter != null)
        {
            // Picks the driving axis that keeps the selector within the image: on an image with
            // ratio 2.0, a Square ratio of 1.0 is below it, so height drives width.
            aspectRatioFitter.aspectMode = (ratio < target.rectTransform.rect.width / target.rectTransform.rect.height) ? AspectRatioFitter.AspectMode.HeightControlsWidth : AspectRatioFitter.AspectMode.WidthControlsHeight;
            aspectRatioFitter.aspectRatio = ratio;
        }
    }

    /// <summary>
    /// Returns the selector rectangle in world units, measured from the image's bottom-left corner.
    /// </summary>
    private static Rect GetImageSelection(RectTransform imageRectTransform, RectTransform selectionRectTransform)
    {
        Rect selectorRect = GetWorldRect(selectionRectTransform);
        Rect image = GetWorldRect(imageRectTransform);

        return new Rect(selectorRect.min - image.min, selectorRect.size);
    }

    /// <summary>
    /// Converts the world-space selection to texture pixels, copies them into a new texture, sends
    /// it as PNG with "ROISelected" and closes the popup.
    /// </summary>
    public void ApplySelection()
    {
        Rect selectionRect = GetImageSelection(target.rectTransform, SelectorRectTransform);
        Rect croppedRect = target.sprite.rect;

        // Pixels per world unit on each axis: a 1000 px wide sprite shown 500 world units wide
        // gives 2, so a selection 100 units wide reads 200 pixels.
        Vector2 conversion = new Vector2(croppedRect.width / (target.rectTransform.lossyScale.x * target.rectTransform.rect.width), croppedRect.height / (target.rectTransform.lossyScale.y * target.rectTransform.rect.height));

        var selectedColors = target.sprite.texture.GetPixels((int)(selectionRect.xMin * conversion.x), (int)(selectionRect.yMin * conversion.y), (int)(selectionRect.width * conversion.x), (int)(selectionRect.height * conversion.y));

        var returnTex = new Texture2D((int)(selectionRect.width * conversion.x), (int)(selectionRect.height * conversion.y));
        returnTex.SetPixels(selectedColors);
        returnTex.Apply();

        aja.SendMessageImmediate("ROISelected", returnTex.EncodeToPNG());

        GetComponent<UIPopup>().CloseMe();
    }

    #endregion EventHandlers

    #region rectTransformHelpers

    /// <summary>
    /// Returns how far the selector sticks out of the image on each axis. The value is positive
    /// past the right or top edge and negative past the left or bottom edge, so moving the image by
    /// it covers the selector again. Example: a selector xMax of 110 over an image xMax of 100
    /// gives x = 10.
    /// </summary>
    private Vector2 MoveSelectionIntoImage(Rect selectorRect, Rect imageRect)
    {
        Vector2 returnVar = new Vector2(0, 0);
        if (imageRect.xMax < selectorRect.xMax)
        {
            returnVar.x += selectorRect.xMax - imageRect.xMax;
        }
        if (imageRect.yMax < selectorRect.yMax)
        {
            returnVar.y += selectorRect.yMax - imageRect.yMax;
        }
        if (imageRect.xMin > selectorRect.xMin)
        {
            returnVar.x += selectorRect.xMin - imageRect.xMin;
        }
        if (imageRect.yMin > selectorRect.yMin)
        {
            returnVar.y += selectorRect.yMin - imageRect.yMin;
        }

        return returnVar;
    }

    /// <summary>
    /// Moves the selector so its rect centre lands on containerPosition, and shifts the image by
    /// the selector's movement less rectOffset. With the pivot centred, rectOffset is zero and both
    /// move together, so the same part of the image stays selected. The animated path uses a 0.3
    /// second DOTween move.
    /// </summary>
    private static void CenterIn(RectTransform selector, RectTransform image, Vector3 containerPosition, bool animateMovement)
    {
        var rectOffset = selector.rect.center * selector.lossyScale;
        var selectionTargetPos = containerPosition - (Vector3)rectOffset;
        var imageOffset = image.position - ((Vector3)rectOffset + selector.position - selectionTargetPos);

        if (animateMovement)
        {
            image.transform.DOMove(imageOffset, .3f);
            selector.transform.DOMove(selectionTargetPos, .3f);
        }
        else
        {
            image.position = imageOffset;
            selector.position = selectionTargetPos;
        }
    }

    #endregion rectTransformHelpers

    #region UI Interpretting

    private GraphicRaycaster m_Raycaster;
    private PointerEventData m_PointerEventData;
    private EventSystem m_EventSystem;

    /// <summary>
    /// Raycasts the UI at the current mouse position and, only when no drag is active, starts a
    /// handle drag or a pan depending on the topmost hit.
    /// </summary>
    private void HandleTouchBegan(Vector2 position)
    {
        m_PointerEventData = new PointerEventData(m_EventSystem);
        m_PointerEventData.position = Input.mousePosition;
        List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
        m_Raycaster.Raycast(m_PointerEventData, results);
        if (results.Count > 0 && currentState == State.None)
        {
            if (results[0].gameObject.TryGetComponent(out HandleGrab grabber))
            {
                activeDirection = grabber.direction;
                // A direction longer than 1, such as (1,1), counts as a corner; an axis direction
                // such as (1,0) counts as a bar.
                if (activeDirection.magnitude > 1)
                {
                    currentState = State.CornerGrab;
                }
                else
                {
                    currentState = State.BarGrab;
                }
                // Moves the pivot half the direction toward the grabbed side, e.g. from (0.5,0.5)
                // to (1,0.5) for (1,0). The localPosition shifts by half the scaled size in the
                // same way, so the rectangle does not jump, and resizing then happens around that
                // edge. HandleTouchEnded undoes both shifts.
                SelectorRectTransform.pivot = SelectorRectTransform.pivot + (0.5f * activeDirection);
                SelectorRectTransform.localPosition = SelectorRectTransform.localPosition + (Vector3)(SelectorRectTransform.rect.size * SelectorRectTransform.localScale * 0.5f * activeDirection);
            }
            else if (results[0].gameObject.name == "[] Image Container")
            {
                currentState = State.Pan;
            }
        }
        // Recorded for every touch, so the first move gets its delta from the touch start.
        previousMousePosition = position;
    }

    /// <summary>
    /// Keeps a bar resize within the image, then derives the zoom from how much of the image the
    /// selector covers.
    /// </summary>
    private void ResizeSelectionAndSetZoom(Vector2 targetDirection)
    {
        Rect container = GetWorldRect(target.rectTransform);
        Rect selectorRect = GetWorldRect(SelectorRectTransform);
        Vector2 tempMove = MoveSelectionIntoImage(selectorRect, container);

        // The overshoot is in world units; dividing by the selector's lossy scale turns it into
        // sizeDelta units.
        tempMove = tempMove / SelectorRectTransform.lossyScale;

        SelectorRectTransform.sizeDelta += tempMove * targetDirection;

        // Zoom from coverage: an image 100 wide with a selector 80 wide gives 1 - (1.25 - 1) =
        // 0.75. The larger of the two axes is used, and never below 0.01.
        float widthZoom = 1 - ((container.width / selectorRect.width) - 1);
        float heightZoom = 1 - ((container.height / selectorRect.height) - 1);

        zoomVal = Mathf.Max(0.01f, Mathf.Max(widthZoom, heightZoom));
        // Both values are set equal so that Update skips HandleZoom and does not rescale the
        // selector again.
        Zoom.value = zoomVal;
    }

    private void HandleTouchMoved(Vector2 position)
    {
        Vector2 tempMove = position - previousMousePosition;
        switch (currentState)
        {
            case State.BarGrab:
                // Freeing the aspect ratio lets an edge drag change one axis on its own.
                aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.None;
                SelectorRectTransform.sizeDelta -= tempMove * activeDirection;
                ResizeSelectionAndSetZoom(activeDirection);
                break;

            case State.CornerGrab:
                float diagonal = Mathf.Sqrt(Mathf.Pow(target.rectTransform.rect.width, 2) + Mathf.Pow(target.rectTransform.rect.height, 2));
                // Dragging along the handle direction lowers Zoom and dragging against it raises
                // it, capped at 1. A move of half the image diagonal changes Zoom by a full 1, and
                // the 0.01 floor comes from HandleZoom.
                if (Vector2.Dot(tempMove, activeDirection) > 0)
                {
                    Zoom.value -= tempMove.magnitude / (diagonal / 2);
                }
                else
                {
                    Zoom.value += tempMove.magnitude / (diagonal / 2);
                    Zoom.value = Mathf.Min(Zoom.value, 1f);
                }
                break;

            case State.Pan:
                Rect selectorRect = GetWorldRect(SelectorRectTransform);
                // The image rect is measured as if already moved by the drag, so the correction
                // keeps the selector inside at the new position.
                Rect container = GetWorldRect(target.rectTransform, tempMove);
                tempMove = tempMove + MoveSelectionIntoImage(selectorRect, container);
                ApplyOffsetToPosition(target.rectTransform, tempMove);
                break;

            default:
                break;
        }
        previousMousePosition = position;
    }

    private void HandleTouchEnded(Vector2 position)
    {
        // After a resize the pivot returns to the centre, reversing the shift from
        // HandleTouchBegan, and the selector animates back to the container centre with the image
        // following.
        if (currentState == State.CornerGrab || currentState == State.BarGrab)
        {
            SelectorRectTransform.pivot = new Vector2(.5f, .5f);
            SelectorRectTransform.localPosition = SelectorRectTransform.localPosition - (Vector3)(SelectorRectTransform.rect.size * SelectorRectTransform.localScale * 0.5f * activeDirection);
            CenterIn(SelectorRectTransform, target.rectTransform, imageContainerRectTransform.position, true);
        }

        currentState = State.None;
        // Clearing this makes the next pinch start from zero change.
        pinchDistance = null;
    }

    #endregion UI Interpretting

    #region Inits

    public override void Awake()
    {
        // Components and the ratio table are resolved before base.Awake runs.
        InitializeMembers();
        base.Awake();
    }

    private void Start()
    {
        // Parameters 1 to 3 are the node, the cropper type and the image bytes, in that order; the
        // casts throw if other types were passed.
        var parameters = FendaTo.Framework.PopupManager.GetPopupParameters("CropUI", true);

        InitUploadImage((RestIntegration.NodeModel)parameters[1], (Bubbles_UI.UploadImage.CropperType)parameters[2], (byte[])parameters[3]);

        InitSize();
    }

    public void InitUploadImage(RestIntegration.NodeModel targetNode, Bubbles_UI.UploadImage.CropperType type, byte[] imageData)
    {
        uploadImage.cropperType = type;

        // A missing node, or one of type None, falls back to UserData's current node.
        if (targetNode == null || targetNode.Type == RestIntegration.NodeType.None)
        {
            Node = RestIntegration.UserData.CurrentNode;
        }
        else
        {
            Node = targetNode;
        }

        uploadImage.Init(Node);
        uploadImage.CurrentSprite.sprite = TextureManager.ConvertByteArray(imageData);
        target.GetComponent<AspectRatioHelper>().SetRatio();
        TextureManager.DestroyTextureByName("CroppingImage", true);

        DesiredAspectRatio = type;

        // Free uses the loaded image's own ratio and is refreshed on every call, while Card and
        // Square are fixed. A type with no entry makes the lookup below throw.
        if (asepctRatioLookaside.ContainsKey(Bubbles_UI.UploadImage.CropperType.Free))
        {
            asepctRatioLookaside[Bubbles_UI.UploadImage.CropperType.Free] = target.sprite.rect.width / target.sprite.rect.height;
        }
        else
        {
            asepctRatioLookaside.Add(Bubbles_UI.UploadImage.CropperType.Free, target.sprite.rect.width / target.sprite.rect.height);
        }

        SetAspectRatio(asepctRatioLookaside[DesiredAspectRatio]);

        aja.SendMessageImmediate("SetHandlesEnabled", DesiredAspectRatio);
    }

    private void InitializeMembers()
    {
        uploadImage = GetComponent<Bubbles_UI.UploadImage>();
        m_Raycaster = GetComponent<GraphicRaycaster>();
        // The leading slash looks up a root object named EventSystem in the scene.
        m_EventSystem = transform.Find("/EventSystem").GetComponent<EventSystem>();

        // Each reference is looked up in the prefab hierarchy only while unset, so repeated calls
        // keep existing values.
        if (target == null)
        {
            target = transform.Find("Frame (Background)/[] Image Container/ScalingLayer/Image").GetComponent<Image>();
            uploadImage.CurrentSprite = target;
        }

        if (Selector == null)
        {
            Selector = transform.Find("Frame (Background)/[] Image Container/ScalingLayer/Selection/InvertedMask").gameObject;
            aspectRatioFitter = Selector.GetComponent<AspectRatioFitter>();
            SelectorRectTransform = Selector.GetComponent<RectTransform>();
        }

        if (imageContainerRectTransform == null)
        {
            imageContainerRectTransform = transform.Find("Frame (Background)/[] Image Container/ScalingLayer").GetComponent<RectTransform>();
        }

        if (Zoom == null)
        {
            Zoom = transform.Find("Frame (Background)/[] Footer/Zoom/ScrollBar").GetComponent<Scrollbar>();
        }

        if (asepctRatioLookaside == null)
        {
            asepctRatioLookaside = new Dictionary<Bubbles_UI.UploadImage.CropperType, float>();
            asepctRatioLookaside.Add(Bubbles_UI.UploadImage.CropperType.Card, 1.84f);
            asepctRatioLookaside.Add(Bubbles_UI.UploadImage.CropperType.Square, 1.0f);
        }

        currentState = State.None;
    }

    /// <summary>
    /// Sets scale and zoom to 1 together, so HandleZoom sees no change and only moves the image
    /// under the selector. The selector is then centred without animation.
    /// </summary>
    public void InitSize()
    {
        SelectorRectTransform.localScale = new Vector3(1, 1, 1);
        Zoom.value = 1;
        zoomVal = 1;
        aja.SendMessageImmediate("SetYourSizeToMe", target.rectTransform);
        SetAspectRatio(asepctRatioLookaside[DesiredAspectRatio]);
        HandleZoom();
        CenterIn(SelectorRectTransform, target.rectTransform, imageContainerRectTransform.position, false);
    }

    #endregion Inits

    #region rectTransformHelpers

    public static Rect GetWorldRect(RectTransform rectTransform, Vector2 offset)
    {
        return GetWorldRect(rectTransform, offset.x, offset.y);
    }

    /// <summary>
    /// Builds an axis-aligned world rect. Its corner is the bottom-left one, the first returned by
    /// GetWorldCorners, and its size is the rect size times the lossy scale; the offset moves only
    /// the position.
    /// </summary>
    public static Rect GetWorldRect(RectTransform rectTransform, float offsetX = 0, float offsetY = 0)
    {
        Vector3[] vecs = new Vector3[4];
        rectTransform.GetWorldCorners(vecs);
        Vector2 pos = vecs[0];
        pos.x += offsetX;
        pos.y += offsetY;
        Vector2 size = new Vector2(rectTransform.lossyScale.x * rectTransform.rect.size.x, rectTransform.lossyScale.y * rectTransform.rect.size.y);
        return new Rect(pos, size);
    }

    /// <summary>
    /// Moves the transform in x and y, leaving z unchanged.
    /// </summary>
    private static void ApplyOffsetToPosition(RectTransform position, Vector2 direction)
    {
        Vector3 pos = position.position;
        pos.x += direction.x;
        pos.y += direction.y;
        position.position = pos;
    }

    #endregion rectTransformHelpers
}
