/*
 * Drives an annotation node: a TextMeshPro label inside an AnnotationFrame, whose text, font size,
 * colours, frame shape, visibility and size are stored as object properties and mirrored onto the
 * label, the frame and the collision box. Init reads those properties, registers message listeners
 * and applies everything through SetAnnotation. Messages, property updates and the edit popup all
 * end in SetAnnotation, which sets text and colours and then calls ResizeAnnotation.
 * ResizeAnnotation measures the text by briefly swapping the label's content, clamps the stored
 * size, writes it back to the properties and sizes the collider and frame from it. The static
 * ShowAnnotations flag is shared by every annotation instance.
 */
using DraraVel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Utilities;
using FendaTo.Framework;
using UnityEngine.EventSystems;
using Bubbles_ME;
using static Bubbles_ME.CollisionEffects;
using Annotations;

public class BaseAnnotationController : BaseNodeController
{
    public static string DefaultControllerType = "Annotation";
    /// <summary>
    /// Shared by all instances, so the most recent ShowAnnotation call on any annotation sets it;
    /// OnMEClosing puts it back to true.
    /// </summary>
    public static bool ShowAnnotations = true;

    /// <summary>
    /// Floor for GetMinWidth in label units: the measured width never drops below 4.12.
    /// </summary>
    public static float PreferredMinimumWidth = 4.12f;
    /// <summary>
    /// Fallback for GetMinHeight, used only when TextMeshPro reports a preferred height of zero; it
    /// is not a floor, so a short single line can measure below 2.82.
    /// </summary>
    public static float PreferredMinimumHeight = 2.82f;

    public static float UnitWidthConversion = 0.11764706f;
    public static float UnitHeightConversion = 0.11111111f;

    /// <summary>
    /// Padding added to the collider size; width gets the full 0.08, height gets 0.08 * 0.55 =
    /// 0.044.
    /// </summary>
    public static float BufferSize = 0.08f;

    [SerializeField, Header("Annotation Settings")] private BoxCollider BoxCollider;
    [SerializeField] private TextMeshPro TMP_Annotation = null;
    [SerializeField] private Camera Camera;

    public AnnotationFrame Frame;

    /// <summary>
    /// Width and height in label units; after ResizeAnnotation they are at least the measured
    /// minimums, and the collider uses them divided by 10.
    /// </summary>
    private float AnnotationWidth;
    private float AnnotationHeight;
    private float AnnotationBoundingWidth;
    private float AnnotationBoundingHeight;
    private float AnnotationMinWidth;
    private float AnnotationMinHeight;

    private string AnnotationTextColor;
    private string AnnotationBorderColor;
    private string AnnotationBackgroundColor;
    private int AnnotationFrameIndex;

    /// <summary>
    /// Label rect height captured before the width is applied, so only the rect's width changes
    /// during a resize.
    /// </summary>
    private float BaseRowHeight;

    /// <summary>
    /// One-shot flag: set by SnapTo on the first snap and cleared by the next AlignSnap.
    /// </summary>
    private bool SetSnapToParentMiddle;

    /// <summary>
    /// ControllerType is assigned before base.Init runs. Listeners registered with UniqueId as the
    /// third argument are scoped to this node; those with an empty string are not, and the
    /// background and border handlers check the event type against Node.UuId themselves.
    /// </summary>
    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
    {
        // set the default controller type
        ControllerType = "Annotation";

        // execute the base init
        base.Init(factory, uniqueID, templateName, newNode);

        // disable collision fx painting
        CollisionFX.Paintable = false;

        // add message handlers
        Messenger.AddMessageListener(OnAnnotationUpdate, "AnnotationUpdate", UniqueId, "");
        Messenger.AddMessageListener(OnShowAnnotations, "ShowAnnotations", "", "");
        Messenger.AddMessageListener(OnAnnotationCreated, "AnnotationCreated", "", "");
        Messenger.AddMessageListener(ActivateCamera, "ActivateCamera", UniqueId, "");
        Messenger.AddMessageListener(UpdateProjectionSize, "UpdateProjectionSize", UniqueId, "");
        Messenger.AddMessageListener(OnShowAnnotationBackground, "ShowAnnotationBackground", "", "");
        Messenger.AddMessageListener(OnShowAnnotationBorder, "ShowAnnotationBorder", "", "");
        Messenger.AddMessageListener(OnSetBackgroundColor, "SetAnnotationBackgroundColor", UniqueId, "");
        Messenger.AddMessageListener(OnSetBorderColor, "SetAnnotationBorderColor", UniqueId, "");
        Messenger.AddMessageListener(OnSetTextColor, "SetAnnotationTextColor", UniqueId, "");
        Messenger.AddMessageListener(OnEditAnnotation, "EditAnnotation", UniqueId, "");
        Messenger.AddMessageListener(OnCloseEditAnnotation, "CloseEditAnnotation", UniqueId, "");
        Messenger.AddMessageListener(OnAnnotationShapeChange, "AnnotationShapeChange", UniqueId, "");

        Messenger.AddMessageListener(OnObjectPropertiesUpdated, "ObjectPropertiesUpdated", UniqueId, "");

        // grab the custom values from properties
        string annotationText = GetObjectProperty<string>("AnnotationText", "Text");
        // Defaults of "Text" and size 24 apply when no property is stored; SyncProperties uses the
        // same defaults.
        float fontSize = GetObjectProperty<float>("AnnotationFontSize", 24);
        bool showAnnotationBackground = GetObjectProperty<bool>("ShowAnnotationBackground", true);
        bool showAnnotationBorder = GetObjectProperty<bool>("ShowAnnotationBorder", true);

        // set the annotation text
        TMP_Annotation.text = annotationText;
        TMP_Annotation.fontSize = fontSize;

        // get custom working values
        AnnotationWidth = GetObjectProperty<float>("AnnotationWidth", GetMinWidth());
        AnnotationHeight = GetObjectProperty<float>("AnnotationHeight", GetMinHeight());
        // Colours are kept as hex strings; defaults are black text, black border and white
        // background.
        AnnotationTextColor = GetObjectProperty<string>("AnnotationTextColor", ColorModifier.ToHtmlStringRGBA(Color.black));
        AnnotationBorderColor = GetObjectProperty<string>("AnnotationBorderColor", ColorModifier.ToHtmlStringRGBA(Color.black));
        AnnotationBackgroundColor = GetObjectProperty<string>("AnnotationBackgroundColor", ColorModifier.ToHtmlStringRGBA(Color.white));
        AnnotationFrameIndex = GetObjectProperty<int>("AnnotationFrameIndex", 0);

        // Edge drags on this node resize the annotation through AdjustBaseControllerScale instead
        // of scaling the transform.
        SetDragScaleDelegate(AdjustBaseControllerScale);

        // set the annotation frame properties
        if (Frame != null)
        {
            // Frame shape and visibility come only from properties here; the colours follow in
            // SetAnnotation.
            Frame.SetBackgroundIndex(AnnotationFrameIndex);
            Frame.ShowBackground(showAnnotationBackground);
            Frame.ShowBorder(showAnnotationBorder);
        }

        // set the annotation
        SetAnnotation(annotationText, fontSize, AnnotationTextColor, AnnotationBorderColor, AnnotationBackgroundColor, AnnotationFrameIndex);

        // tell everyone we created an annotation
        Messenger.SendMessage("OnAnnotationCreate");

        // update the node scale with the now set properties
        Messenger.SendMessageImmediate("UpdateNodeScale", UniqueId);

        // Only a new node broadcasts AnnotationCreated with true; every annotation listens with an
        // empty filter and calls ShowAnnotation(true) in response.
        if (newNode)
        {
            Messenger.SendMessage("AnnotationCreated", true, UniqueId);
        }

    }

    /// <summary>
    /// The flag is raised only when the node is not yet snapped, so re-snapping an already snapped
    /// annotation keeps the base alignment.
    /// </summary>
    public override void SnapTo(BaseNodeController snapObject, Vector3 snapPoint, Vector3 snapForward, BaseSnapPoint proxy = null)
    {
        if (SnappedParent == null)
        {
            SetSnapToParentMiddle = true;
        }

        base.SnapTo(snapObject, snapPoint, snapForward, proxy);
    }

    public override Vector3 AlignSnap(Vector3 snapPoint)
    {
        snapPoint = base.AlignSnap(snapPoint);

        // After base alignment the height is taken from the parent's position once, which centres
        // the first snap vertically on the parent; later alignments keep the base result.
        if (SetSnapToParentMiddle)
        {
            SetSnapToParentMiddle = false;
            snapPoint.y = SnappedParent.transform.position.y;
        }

        return snapPoint;
    }

    /// <summary>
    /// Changes only the frame's visuals; the index is persisted later when OnAnnotationUpdate reads
    /// Frame.BackgroundIndex back.
    /// </summary>
    private void OnAnnotationShapeChange(string eventFilter, object[] p)
    {
        if (Frame != null)
        {
            int index = Messenger.ParseParam<int>(p, 0);
            Frame.SetBackgroundIndex(index);
        }
        
    }

    /// <summary>
    /// Opens the annotation popup with this controller as its target and hides the other UI
    /// canvases while editing.
    /// </summary>
    private void OnEditAnnotation(string eventFilter, object[] p)
    {
        EditingAnnotation = true;
        Messenger.SendMessage("ShowPopup", "", "", "Annotations", "", this);
        Messenger.SendMessage("ShowUICanvases", "", "", false);
    }

    private void OnCloseEditAnnotation(string eventFilter, object[] p)
    {
        EditingAnnotation = false;
    }

    /// <summary>
    /// Width becomes scale.x times the current rect width, which ResizeAnnotation set to
    /// AnnotationWidth; with a width of 5 and scale.x of 1.5 the result is 7.5. Height is
    /// multiplied by scale.z, and ResizeAnnotation then raises both back to the minimums if needed.
    /// </summary>
    private void AnnotationScale(Vector3 scale, bool update = true, bool notify = true)
    {
        // update the size of the annotation
        TMP_Annotation.ForceMeshUpdate();
        AnnotationWidth = scale.x * TMP_Annotation.rectTransform.rect.width;
        AnnotationHeight = scale.z * AnnotationHeight;

        // refresh annotation
        ResizeAnnotation();
    }

    /// <summary>
    /// Size changes are taken into AnnotationWidth and AnnotationHeight; position changes are
    /// applied with Move.
    /// </summary>
    private void AdjustBaseControllerScale(Vector3 newCenter, Vector3 newScale, EdgeType dragEdge, bool update = true)
    {
        Vector3 oldPosition = transform.position;

        // when scale changes
        if (transform.localScale != newScale)
        {
            AnnotationScale(newScale, update, false);
        }

        // enforce freeform along the current edge
        if (IsSnappedVertical)
        {
            // For a vertically snapped node the new centre is projected onto a line through the
            // current position: left and right drags slide along transform.forward, up and down
            // drags along transform.right.
            switch (dragEdge)
            {
                case EdgeType.LEFT:
                case EdgeType.RIGHT:
                    newCenter = TrigUtilities.NearestPointOnLine(transform.position, transform.forward, newCenter);
                    break;
                case EdgeType.UP:
                case EdgeType.DOWN:
                    newCenter = TrigUtilities.NearestPointOnLine(transform.position, transform.right, newCenter);
                    break;
            }
        }

        // when position of controller changes
        if (newCenter != oldPosition)
        {
            // localScale is reset to one so the size lives in the collider and frame rather than
            // the transform scale; the reset and the sync update happen only when the centre
            // actually moved.
            Move(newCenter, false);
            transform.localScale = Vector3.one;
            UpdateSyncData(false);
        }
    }

    private void OnShowAnnotationBackground(string eventFilter, object[] p)
    {
        // get the event type
        string ev = Messenger.ParseEventType(eventFilter);

        // An empty event type applies to every annotation; otherwise only the node whose Node.UuId
        // matches reacts.
        if (string.IsNullOrEmpty(ev) || ev == Node.UuId)
        {
            // get the parameters
            bool show = Messenger.ParseParam<bool>(p, 0);

            // set the background visibility
            SetObjectProperty<bool>("ShowAnnotationBackground", show, true);

            if (Frame != null)
            {
                Frame.ShowBackground(show);
            }
        }
    }

    private void OnShowAnnotationBorder(string eventFilter, object[] p)
    {
        // get the event type
        string ev = Messenger.ParseEventType(eventFilter);

        if (string.IsNullOrEmpty(ev) || ev == Node.UuId)
        {
            // get the parameters
            bool show = Messenger.ParseParam<bool>(p, 0);

            // set the border visibility
            SetObjectProperty<bool>("ShowAnnotationBorder", show, true);

            if (Frame != null)
            {
                Frame.ShowBorder(show);
            }
        }
    }

    private void OnSetBorderColor(string eventFilter, object[] p)
    {
        // Like the other colour handlers this changes only the visuals; OnAnnotationUpdate later
        // reads the live colours back and stores them as properties.
        string hex = Messenger.ParseParam<string>(p, 0);

        // A bare value such as "FF0000FF" becomes "#FF0000FF" so that
        // ColorUtility.TryParseHtmlString accepts it; if parsing fails the colour is left
        // unchanged.
        if (!hex.Contains("#"))
        {
            hex = "#" + hex;
        }

        if (ColorUtility.TryParseHtmlString(hex, out Color color))
        {
            Frame.SetBorderColor(color);
        }
    }

    private void OnSetBackgroundColor(string eventFilter, object[] p)
    {
        string hex = Messenger.ParseParam<string>(p, 0);

        if(!hex.Contains("#"))
        {
            hex = "#" + hex;
        }

        if (ColorUtility.TryParseHtmlString(hex, out Color color))
        {
            Frame.SetBackgroundColor(color);
        }
    }

    private void OnSetTextColor(string eventFilter, object[] p)
    {
        // get the text color
        string hex = Messenger.ParseParam<string>(p, 0);

        // validated the hex string
        if(!hex.Contains("#"))
        {
            hex = "#" + hex;
        }

        // parse the hex string
        if (ColorUtility.TryParseHtmlString(hex, out Color color))
        {
            TMP_Annotation.color = color;
        }
    }

    /// <summary>
    /// Width and height default to their current values, so a missing property keeps the present
    /// size, while missing colours and frame index fall back to the fixed defaults.
    /// </summary>
    private void SyncProperties()
    {
        TMP_Annotation.text = GetObjectProperty<string>("AnnotationText", "Text");
        TMP_Annotation.fontSize = GetObjectProperty<float>("AnnotationFontSize", 24);
        AnnotationWidth = GetObjectProperty<float>("AnnotationWidth", AnnotationWidth);
        AnnotationHeight = GetObjectProperty<float>("AnnotationHeight", AnnotationHeight);
        AnnotationTextColor = GetObjectProperty<string>("AnnotationTextColor", ColorModifier.ToHtmlStringRGBA(Color.black));
        AnnotationBorderColor = GetObjectProperty<string>("AnnotationBorderColor", ColorModifier.ToHtmlStringRGBA(Color.black));
        AnnotationBackgroundColor = GetObjectProperty<string>("AnnotationBackgroundColor", ColorModifier.ToHtmlStringRGBA(Color.white));
        AnnotationFrameIndex = GetObjectProperty<int>("AnnotationFrameIndex", 0);

        if (Frame != null)
        {
            Frame.SetBackgroundIndex(AnnotationFrameIndex);
            bool show = GetObjectProperty<bool>("ShowAnnotationBackground", true);
            Frame.ShowBackground(show);
            show = GetObjectProperty<bool>("ShowAnnotationBorder", true);
            Frame.ShowBorder(show);
        }
    }

    /// <summary>
    /// Re-applies the stored properties without pushing sync data, since updateSync stays false.
    /// </summary>
    public void OnObjectPropertiesUpdated(string eventFilter, object[] p)
    {
        // update local properties
        SyncProperties();

        // set the annotation properties
        SetAnnotation(TMP_Annotation.text, TMP_Annotation.fontSize, AnnotationTextColor, AnnotationBorderColor,
                    AnnotationBackgroundColor, AnnotationFrameIndex);
    }

    // called by event "AnnotationUpdate" - gets called when editing the annotation in the PEWS
    public void OnAnnotationUpdate(string filter, object[] p)
    {
        // get the text text
        string text = Messenger.ParseParam<string>(p, 0);

        // get font size
        float fontSize = Messenger.ParseParam<float>(p, 1);

        // show background
        bool showBackground = Messenger.ParseParam<bool>(p, 2);

        // get colors
        AnnotationTextColor = ColorModifier.ToHtmlStringRGBA(TMP_Annotation.color);
        // Colours are read back from the live label and frame, so changes made by the
        // SetAnnotation*Color messages during editing are the ones that get stored.
        AnnotationBorderColor = ColorModifier.ToHtmlStringRGBA(Frame.BorderColor);
        AnnotationBackgroundColor = ColorModifier.ToHtmlStringRGBA(Frame.BackgroundColor);

        // update annotation attributes (allow sync).
        UpdateAnnotationProperties(text, fontSize, AnnotationTextColor, AnnotationBorderColor, AnnotationBackgroundColor,
            Frame.BackgroundIndex);

        // The properties are written before SetAnnotation, and updateSync true then pushes the
        // change to the sync service.
        SetAnnotation(text, fontSize, AnnotationTextColor, AnnotationBorderColor, AnnotationBackgroundColor,
            Frame.BackgroundIndex, true);
    }

    /// <summary>
    /// Persists every edited attribute except the size, which ResizeAnnotation stores itself.
    /// </summary>
    private void UpdateAnnotationProperties(string text, float fontSize, string textColor, string borderColor,
                                                string backgroundColor, int backgroundIndex)
    {
        SetObjectProperty<string>("AnnotationText", text, true);
        SetObjectProperty<float>("AnnotationFontSize", fontSize, true);
        SetObjectProperty<string>("AnnotationTextColor", textColor, true);
        SetObjectProperty<string>("AnnotationBorderColor", borderColor, true);
        SetObjectProperty<string>("AnnotationBackgroundColor", backgroundColor, true);
        SetObjectProperty<int>("AnnotationFrameIndex", backgroundIndex, true);
    }

    /// <summary>
    /// Text and font size must be set before ResizeAnnotation, because the resize measures the
    /// label's current content.
    /// </summary>
    public void SetAnnotation(string text, float fontSize, string textColor, string borderColor, 
                                                string backgroundColor, int backgroundIndex, bool updateSync = false)
    {
        // set the annotation root
        TMP_Annotation.text = text;
        TMP_Annotation.fontSize = fontSize;

        // set the target color
        SetTextColor(textColor);

        // set the annotation border color
        SetBorderColor(borderColor);

        // set the annotation background color
        SetBackgroundColor(backgroundColor);

        // readjust the annotation size
        ResizeAnnotation();

        // update the position in the sync serivce
        if (updateSync)
        {
            UpdateSyncData(false);
        }
    }

    /// <summary>
    /// Same "#" prefixing as the message handlers; an invalid string leaves the colour unchanged.
    /// </summary>
    private void SetTextColor(string colorHex)
    {
        if(!colorHex.Contains("#"))
        {
            colorHex = "#" + colorHex;
        }

        // set the label color
        if (ColorUtility.TryParseHtmlString(colorHex, out Color color))
        {
            TMP_Annotation.color = color;
        }
    }

    private void SetBorderColor(string colorHex)
    {
        if(!colorHex.Contains("#"))
        {
            colorHex = "#" + colorHex;
        }

        // set the border color
        if (ColorUtility.TryParseHtmlString(colorHex, out Color color))
        {
            Frame.SetBorderColor(color);
        }
    }

    private void SetBackgroundColor(string colorHex)
    {
        if(!colorHex.Contains("#"))
        {
            colorHex = "#" + colorHex;
        }

        // set the background color
        if (ColorUtility.TryParseHtmlString(colorHex, out Color color))
        {
            Frame.SetBackgroundColor(color);
        }
    }

    /// <summary>
    /// Returns the preferred width of the widest single word, never less than 4.12. For "a
    /// longword" with widths 1.5 and 6.0 the result is 6.0; if every word is narrower than 4.12 the
    /// result is 4.12. The label text is swapped word by word and then restored.
    /// </summary>
    private float GetMinWidth()
    {
        TMP_Annotation.ForceMeshUpdate();

        string origional_dialogue = TMP_Annotation.text;

        // Empty text is measured as "text" so an empty label still gets a usable width.
        string text = origional_dialogue == "" ? "text" : origional_dialogue;

        float preferredWidth = PreferredMinimumWidth;

        string[] paragraphs = text.Split('\n');

        foreach (string paragraph in paragraphs)
        {
            // Only spaces and newlines split words, so tabs stay inside a word, and a double space
            // yields an empty word that measures as zero.
            string[] words = paragraph.Split(' ');

            foreach (string word in words)
            {
                TMP_Annotation.text = word;
                if (TMP_Annotation.preferredWidth > preferredWidth)
                {
                    preferredWidth = TMP_Annotation.preferredWidth;
                }
            }
        }

        // when the preferred width is not smaller than the default minimum width
        preferredWidth = preferredWidth > PreferredMinimumWidth ? preferredWidth : PreferredMinimumWidth;

        // set the text
        TMP_Annotation.text = origional_dialogue;

        return preferredWidth;
    }

    /// <summary>
    /// Measures the full text at the label's current rect width; ResizeAnnotation sets that width
    /// first, so the height reflects wrapping at the new width.
    /// </summary>
    private float GetMinHeight()
    {
        string origional_dialogue = TMP_Annotation.text;

        string text = origional_dialogue == "" ? "t" : origional_dialogue;

        float preferredHeight = PreferredMinimumHeight;

        // set the text
        if (string.IsNullOrEmpty(origional_dialogue))
        {
            TMP_Annotation.text = text;
        }

        // The mesh update comes after the possible text swap so preferredHeight reflects the
        // measured text.
        TMP_Annotation.ForceMeshUpdate();

        // calculate the height
        preferredHeight = TMP_Annotation.preferredHeight == 0f ? preferredHeight : TMP_Annotation.preferredHeight;

        // set the text
        TMP_Annotation.text = origional_dialogue;

        return preferredHeight;
    }

    /// <summary>
    /// Resizes in order: minimum width, clamp, apply the width to the rect, minimum height at that
    /// width, clamp, store, then size the collider and frame.
    /// </summary>
    private void ResizeAnnotation()
    {
        TMP_Annotation.ForceMeshUpdate();

        // resize the width
        AnnotationMinWidth = GetMinWidth();
        AnnotationWidth = AnnotationWidth > AnnotationMinWidth ? AnnotationWidth : AnnotationMinWidth;

        // store the default transform height
        BaseRowHeight = TMP_Annotation.rectTransform.sizeDelta.y;
        // The width must be applied before GetMinHeight, otherwise the height would be measured at
        // the old wrapping width.
        TMP_Annotation.rectTransform.sizeDelta = new Vector2(AnnotationWidth, BaseRowHeight);

        // resize the height
        AnnotationMinHeight = GetMinHeight();
        AnnotationHeight = AnnotationHeight > AnnotationMinHeight ? AnnotationHeight : AnnotationMinHeight;

        // set properties
        SetObjectProperty<float>("AnnotationWidth", AnnotationWidth, true);
        SetObjectProperty<float>("AnnotationHeight", AnnotationHeight, true);

        // resize the collider
        float frameWidth = 0;
        float frameHeight = 0;

        // Only x and z are replaced, so the collider keeps its existing y size. With width 6 and
        // height 3 the size becomes 0.68 by 0.344.
        Vector3 update = CollisionFX.SelfCol.size;
        update.x = BufferSize + (AnnotationWidth / 10);
        update.z = (BufferSize * 0.55f) + (AnnotationHeight / 10);
        CollisionFX.SelfCol.size = update;

        // find local scale to get bounding box
        frameWidth = update.x;
        frameHeight = update.z;

        if (Frame != null)
        {
            // The frame gets the same size as the collider so the visuals match the clickable
            // area.
            Frame.Resize(frameWidth, frameHeight, 0f);
        }
    }

    /// <summary>
    /// Registered with an empty filter, so this broadcast shows or hides every annotation at once.
    /// </summary>
    public void OnShowAnnotations(string filter, object[] p)
    {
        bool show = Messenger.ParseParam<bool>(p, 0);
        ShowAnnotation(show);
    }

    public void OnAnnotationCreated(string filter, object[] p)
    {
        // A true value shows the annotation; a false value would hide it through the same path.
        bool newNode = Messenger.ParseParam<bool>(p, 0);
        ShowAnnotation(newNode);
    }

    public void ShowAnnotation(bool show = true)
    {
        ShowAnnotations = show;
        TMP_Annotation.gameObject.SetActive(show);

        if (Frame != null)
        {
            // The box collider is toggled only when a frame exists.
            BoxCollider.enabled = show;
            Frame.gameObject.SetActive(show);
        }

        // A selected node is selected again with the new visibility, so its selection state
        // follows the annotation.
        if (IsSelected)
        {
            SelectNode(ShowAnnotations, false);
        }
    }

    public void ActivateCamera(string filter, object[] p)
    {
        bool activate = Messenger.ParseParam<bool>(p, 0);
        Camera.gameObject.SetActive(activate);
    }

    public void UpdateProjectionSize(string filter, object[] p)
    {
        // A true parameter widens the orthographic view by 0.1 and false narrows it by 0.1; the
        // size is not clamped.
        float zoom = Messenger.ParseParam<bool>(p, 0) ? 0.1f : -0.1f;
        Camera.orthographicSize += zoom;
    }

    protected override void OnMEClosing(string eventFilter, object[] p)
    {
        // Resets the shared flag so annotations start visible the next time.
        ShowAnnotations = true;
        base.OnMEClosing(eventFilter, p);
    }
}
