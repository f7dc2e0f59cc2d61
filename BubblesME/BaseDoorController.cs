/*
 * Stores a door node's configuration as object properties and keeps the door, key and
 * swing-projection transforms in line with it. Mechanism, handing, opening and keyed side are
 * saved as taxonomy attribute ids, each picked by indexing an id array with the enum value. Each
 * setter stores its value and then rotates, scales, moves or shows the child containers, often
 * re-reading the other stored values so all of them stay in step. Init reads the stored values
 * back through the same setters, and the static ShowDoorIcons flag, set by messages, is shared by
 * every door. When the sensor option is on, a sensor icon is created and the chosen sensor list is
 * kept as JSON under the "sensor" property.
 */
using FendaTo.Framework;
using Bubbles_ME;
using Estimates;
using Newtonsoft.Json;
using DraraVel.Eventing;
using Sensors;
using Taxonomy;
using UnityEngine;

public class BaseDoorController : BaseNodeController
{
    /// <summary>
    /// The setter and Init use the numeric value as an index into Door_HandingMechanismIds, so the
    /// order of these members must match that array.
    /// </summary>
    public enum OpeningMechanisms
    {
        None,
        Hinged,
        Hinged_DoubleAction,
        Sliding_Pocket,
        Sliding_BarnDoor,
        Sliding_Bypass,
        Folding,
        RollUp
    }

    /// <summary>
    /// Cast to int, these values index Door_HandingAttributeIds in the Handing setter. Only LH, RH,
    /// LHR and RHR have cases in UpdateHanding and UpdateOpening, so the other three leave the
    /// swing transforms as they were.
    /// </summary>
    public enum DoorHanding
    {
        LH, //Left, pull side of door. outswing, or single door open from the exterior
        LHR, //Left reverse, push side of door. push side opens maps right in plan. (Butts to the right)From exterio look l
        RH, //Right, push side of door. inswing or single door open from interior.
        RHR,//Right reverse, pull side of door. push side opens maps rught in plan. (Buttes to the left) From interiorvlookleft
        LS,
        RS,
        US
    }

    /// <summary>
    /// Cast to int, these values index Door_ConfigurationAttributeIds in the Opening setter and in
    /// the KeyedDoor getter.
    /// </summary>
    public enum DoorOpening
    {
        Single,
        Double,
        DoubleEgress
    }

    public enum ActiveSide
    {
        None,
        Left,
        Right,
        Both
    }

    /// <summary>
    /// The KeyedDoor setter turns this value into three yes/no properties: one for a single door
    /// and one for each leaf of a double door.
    /// </summary>
    public enum KeyedSide
    {
        None,
        Left,
        Right,
        Both
    }

    /// <summary>
    /// Set only by UpdateMechanism, which runs from the Mechanism setter.
    /// </summary>
    private OpeningMechanisms openingMechanism;

    [SerializeField]
    protected Transform DoorContainer;

    [SerializeField]
    protected Transform Key1Container;

    [SerializeField]
    protected Transform Key2Container;

    [SerializeField]
    protected Transform SwingContainer;

    [SerializeField]
    protected Transform DoubleSwingContainer;

    /// <summary>
    /// Records whether the swing containers are halved right now, so switching between single and
    /// double scales them only once. For example, z of 2 goes to 1 on Double, and Double again
    /// leaves it at 1.
    /// </summary>
    private bool IsDouble;
    /// <summary>
    /// Ratio used by UpdateProjectionContainers to stretch the swing depth. In Init it is the
    /// current x scale over BaseScaleX; after a resize it is the new x scale over the old one.
    /// </summary>
    private float BaseScaleXFactor = 1f;
    private bool showDoorSwingProjection = true;
    private bool showKeyProjection = true;
    public static string DefaultControllerType = "Door";
    public static bool ShowDoorIcons = true;
    private bool LeftDoorKeyed = true;
    private bool RightDoorKeyed;

    /// <summary>
    /// Reference width that Init divides the node's x scale by.
    /// </summary>
    [SerializeField] public float BaseScaleX = 1f;

    /// <summary>
    /// Picks which entry of the "SensorList" resource SetSensorType uses.
    /// </summary>
    [Header("Sensor")] [SerializeField] private SensorType SensorType;

    [SerializeField] private GameObject SensorPrefab;

    public OpeningMechanisms Mechanism
    {
        get
        {
            // Falls back to the Hinged id when no mechanism is stored.
            string mechanismId = GetObjectProperty(
                TaxonomyHelper.Door_HandingMechanismId,
                TaxonomyHelper.Door_HandingMechanismIds[(int)OpeningMechanisms.Hinged]
            );
            return (OpeningMechanisms)EstimateData.GetOpeningOptionEnumValue(mechanismId);
        }

        set
        {
            // Storing the id first means UpdateMechanism and later reads see the new mechanism.
            SetObjectProperty(TaxonomyHelper.Door_HandingMechanismId,
                TaxonomyHelper.Door_HandingMechanismIds[(int)value]);
            UpdateMechanism(value);
        }
    }

    public DoorHanding Handing
    {
        get
        {
            // Falls back to the first handing id when none is stored.
            string handingId = GetObjectProperty<string>(TaxonomyHelper.Door_HandingId, TaxonomyHelper.Door_HandingAttributeIds[0]);
            return (DoorHanding)EstimateData.GetOpeningOptionEnumValue(handingId);
        }
        // Handing is stored under the same property the getter and Init read back.
        set
        {
            // Opening and KeyedDoor are both refreshed because the double-leaf offsets and the key
            // placement depend on handing.
            SetObjectProperty(TaxonomyHelper.Door_HandingId, TaxonomyHelper.Door_HandingAttributeIds[(int)value]);
            UpdateHanding(value);
            UpdateOpening(Opening);
            UpdateKeyedDoor(KeyedDoor, value, Opening);
        }
    }

    public DoorOpening Opening
    {
        get
        {
            // Falls back to the first configuration id, which the helper maps to an opening.
            string openingId = GetObjectProperty<string>(TaxonomyHelper.Door_ConfigurationId_HingedMechanisms,
                TaxonomyHelper.Door_ConfigurationAttributeIds[0]);
            return TaxonomyHelper.MapDoorConfigurationIdToDoorOpening(openingId);
        }
        set
        {
            // After storing, handing is re-applied because UpdateHanding rotates
            // DoubleSwingContainer differently for Double and DoubleEgress.
            SetObjectProperty(TaxonomyHelper.Door_ConfigurationId_HingedMechanisms,
                TaxonomyHelper.Door_ConfigurationAttributeIds[(int)value]);
            UpdateOpening(value);
            UpdateHanding(Handing);
            UpdateKeyedDoor(KeyedDoor, Handing, value);
        }
    }

    public KeyedSide KeyedDoor
    {
        get
        {
            // The configuration id of the current opening lets the helper choose between the
            // single-door value and the two double-door values.
            string doorConfig = TaxonomyHelper.Door_ConfigurationAttributeIds[(int)Opening];
            string singleKeyed = GetObjectProperty<string>(TaxonomyHelper.Door_HandingSingleKeyedId,
                TaxonomyHelper.Door_HandingKeyedAttributeIds[0]);
            string doubleKeyedLeft = GetObjectProperty<string>(TaxonomyHelper.Door_HandingDoubledKeyedLeftId,
                TaxonomyHelper.Door_HandingKeyedAttributeIds[0]);
            string doubleKeyedRight = GetObjectProperty<string>(TaxonomyHelper.Door_HandingDoubledKeyedRightId,
                TaxonomyHelper.Door_HandingKeyedAttributeIds[0]);
            return TaxonomyHelper.MapDoorHandingKeyedIdToDoorHandingKeyed(doorConfig, singleKeyed, doubleKeyedLeft,
                doubleKeyedRight);
        }
        set
        {
            // Id 0 means keyed and id 1 means not keyed. For example, Right stores single = 0,
            // left = 1, right = 0, and None stores 1 in all three.
            string keyedYes =
                value == KeyedSide.None
                    ? TaxonomyHelper.Door_HandingKeyedAttributeIds[1]
                    : TaxonomyHelper.Door_HandingKeyedAttributeIds[0];

            string doubleKeyedLeft = value == KeyedSide.Left || value == KeyedSide.Both
                ? TaxonomyHelper.Door_HandingKeyedAttributeIds[0]
                : TaxonomyHelper.Door_HandingKeyedAttributeIds[1];

            string doubleKeyedRight = value == KeyedSide.Right ||
                                      value == KeyedSide.Both
                ? TaxonomyHelper.Door_HandingKeyedAttributeIds[0]
                : TaxonomyHelper.Door_HandingKeyedAttributeIds[1];

            SetObjectProperty(TaxonomyHelper.Door_HandingSingleKeyedId, keyedYes);
            SetObjectProperty(TaxonomyHelper.Door_HandingDoubledKeyedLeftId, doubleKeyedLeft);
            SetObjectProperty(TaxonomyHelper.Door_HandingDoubledKeyedRightId, doubleKeyedRight);
            UpdateKeyedDoor(value, Handing, Opening);
        }
    }

    /// <summary>
    /// Reading this property forces CollisionFX to vertical alignment whenever it exists, so it
    /// returns true exactly when CollisionFX is not null. Assigned values are ignored.
    /// </summary>
    public override bool VerticalAligned
    {
        get
        {
            if (CollisionFX != null)
                CollisionFX.ScaleAlignment = CollisionEffects.Alignment.Vertical;

            return CollisionFX != null && CollisionFX.ScaleAlignment == CollisionEffects.Alignment.Vertical;
        }
        set { }
    }

    public bool ForwardAxisFlipped
    {
        get { return GetObjectProperty<bool>("ForwardAxisFlipped"); }
        set
        {
            SetObjectProperty("ForwardAxisFlipped", value);
            if (DoorContainer != null)
            {

                // A 180° turn about Y puts the door on the other face of its host.
                if (value)
                    DoorContainer.localRotation = Quaternion.Euler(0f, 180f, 0f);
                else
                    DoorContainer.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }
        }
    }

    public bool KeySideFlipped
    {
        get { return GetObjectProperty<bool>("KeySideFlipped"); }
        set
        {
            SetObjectProperty("KeySideFlipped", value);
            DoorHanding handing = Handing;
            // When the key side is not flipped, the reverse handings keep the base rotation. When
            // it is flipped, LH and RH keep it. LS, RS and US always get the 180° X rotation.
            // UpdateKeyedDoor uses the same rule, and this setter changes only rotation, not
            // visibility.
            bool useBaseRotation = value
                ? (handing == DoorHanding.LH || handing == DoorHanding.RH)
                : (handing == DoorHanding.RHR || handing == DoorHanding.LHR);
            if (Key1Container != null)
            {
                if (useBaseRotation)
                    Key1Container.localRotation = Quaternion.Euler(0f, 0f, 0f);
                else
                    Key1Container.localRotation = Quaternion.Euler(180f, 0f, 0f);
            }

            if (Key2Container != null)
            {
                if (useBaseRotation)
                    Key2Container.localRotation = Quaternion.Euler(0f, 0f, 0f);
                else
                    Key2Container.localRotation = Quaternion.Euler(180f, 0f, 0f);
            }
        }
    }

    public void FlipDoorFrame()
    {
        ForwardAxisFlipped = !ForwardAxisFlipped;
    }

    public void FlipKeySide()
    {
        KeySideFlipped = !KeySideFlipped;
    }

    public bool ShowDoorSwingProjection
    {
        get { return showDoorSwingProjection; }
        set
        {
            // Re-running UpdateOpening applies the new flag to both swing containers.
            showDoorSwingProjection = value;
            UpdateOpening(Opening);
        }
    }

    public bool ShowKeyProjection
    {
        get { return showKeyProjection; }
        set
        {
            showKeyProjection = value;
            // Both key containers are switched on here, and UpdateKeyedDoor then switches off any
            // that the keyed side and opening do not show.
            Key1Container.gameObject.SetActive(value);
            Key2Container.gameObject.SetActive(value);
            UpdateKeyedDoor(KeyedDoor, Handing, Opening);
        }
    }

    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
    {
        // These are set before base.Init so the base initialisation sees the door values.
        OffsetYPosition = 1.016f;
        ControllerType = "Door";
        base.Init(factory, uniqueID, templateName, newNode);
        Messenger.AddMessageListener(OnShowDoorSwingProjection, "ShowDoorSwingProjection");
        Messenger.AddMessageListener(OnShowDoorKeyProjection, "ShowDoorKeyProjection");
        Messenger.AddMessageListener(OnShowDoorIcons, "ShowDoorIcons");


        // Computed before UpdateProjectionContainers below, which multiplies the swing depth by
        // it. For example, x scale 2 with BaseScaleX 1 doubles the swing z scale.
        BaseScaleXFactor = transform.localScale.x / BaseScaleX;

        string handingId = "";
        // Assigning the stored values back through the setters applies their container rotations.
        ForwardAxisFlipped = GetObjectProperty<bool>("ForwardAxisFlipped");
        KeySideFlipped = GetObjectProperty<bool>("KeySideFlipped");

        handingId = GetObjectProperty(TaxonomyHelper.Door_HandingId, TaxonomyHelper.Door_HandingAttributeIds[0]);
        // Handing is set before Opening. Its setter already runs UpdateOpening with the stored
        // opening, and the Opening setter then re-applies handing to the double swing container.
        Handing = TaxonomyHelper.MapDoorHandingIdToDoorHanding(handingId);

        handingId = GetObjectProperty<string>(TaxonomyHelper.Door_ConfigurationId_HingedMechanisms,
            TaxonomyHelper.Door_ConfigurationAttributeIds[0]);
        Opening = TaxonomyHelper.MapDoorConfigurationIdToDoorOpening(handingId);

        handingId = GetObjectProperty<string>(TaxonomyHelper.Door_HandingMechanismId,
            TaxonomyHelper.Door_HandingMechanismIds[(int)OpeningMechanisms.Hinged]);
        // Mechanism is applied last among these three, and for any mechanism except Hinged it
        // turns off the swing projection.
        Mechanism = TaxonomyHelper.MapDoorMechanismIdToOpeningMechanism(handingId);

        string singleKeyed = GetObjectProperty<string>(TaxonomyHelper.Door_HandingSingleKeyedId,
            TaxonomyHelper.Door_HandingKeyedAttributeIds[0]);
        string doubleKeyedLeft = GetObjectProperty<string>(TaxonomyHelper.Door_HandingDoubledKeyedLeftId,
            TaxonomyHelper.Door_HandingKeyedAttributeIds[0]);
        string doubleKeyedRight = GetObjectProperty<string>(TaxonomyHelper.Door_HandingDoubledKeyedRightId,
            TaxonomyHelper.Door_HandingKeyedAttributeIds[0]);
        // The configuration id of the current opening is passed here as the first argument.
        KeyedDoor =
            TaxonomyHelper.MapDoorHandingKeyedIdToDoorHandingKeyed(
                TaxonomyHelper.Door_ConfigurationAttributeIds[(int)Opening], singleKeyed, doubleKeyedLeft,
                doubleKeyedRight);

        // Runs once in Init and once after each resize in DoScaleAndMove, so the swing z scale
        // builds up as the product of the ratios.
        UpdateProjectionContainers();

        if (newNode)
        {
            // For new nodes both projection flags follow the shared ShowDoorIcons, which overrides
            // the swing flag that Mechanism set.
            ShowDoorSwingProjection = ShowKeyProjection = ShowDoorIcons;
        }

        if (SensorEnabled)
        {
            InitSensor(newNode);
        }
    }

    private void OnShowDoorIcons(string eventFilter, params object[] p)
    {
        // Stores the shared flag and applies it to this door's swing and key projections.
        ShowDoorIcons = Messenger.ParseParam<bool>(p, 0);
        ShowDoorSwingProjection = ShowKeyProjection = ShowDoorIcons;
    }

    private void OnShowDoorSwingProjection(string eventFilter, params object[] p)
    {
        ShowDoorSwingProjection = Messenger.ParseParam<bool>(p, 0);
    }

    private void OnShowDoorKeyProjection(string eventFilter, params object[] p)
    {
        ShowKeyProjection = Messenger.ParseParam<bool>(p, 0);
    }

    public override Vector3 AlignSnap(Vector3 snapPoint)
    {
        if (snapPoint != Vector3.zero)
        {
            // A zero snap point, or one equal to the current position, leaves the flip unchanged.
            if (transform.position != snapPoint)
            {
                // The sign tells which side of the snapped parent's forward axis the door lies on.
                // For example, parent forward (0,0,1), position (0,0,-0.1) and snap (0,0,0) give
                // -0.1, so the door is flipped.
                float dot = Vector3.Dot(transform.position - snapPoint, SnappedParent.transform.forward);
                if (dot < 0)
                {
                    ForwardAxisFlipped = true;
                }
                else
                {
                    ForwardAxisFlipped = false;
                }
            }
        }

        return base.AlignSnap(snapPoint);
    }

    private void UpdateMechanism(OpeningMechanisms mechanism)
    {
        openingMechanism = mechanism;
        // Only hinged doors show a swing. Going through the property setter also refreshes the
        // containers through UpdateOpening.
        ShowDoorSwingProjection = openingMechanism == OpeningMechanisms.Hinged;
    }

    private void UpdateHanding(DoorHanding handing)
    {
        // With no swing container nothing is rotated, including DoubleSwingContainer.
        if (SwingContainer == null) return;
        switch (handing)
        {
            case DoorHanding.LH:
                SwingContainer.localRotation = Quaternion.Euler(0f, 180, 180f);
                if (DoubleSwingContainer != null)
                {
                    // The second leaf is rotated only for the two double openings. For Single it
                    // keeps its old rotation, but UpdateOpening hides it.
                    if (Opening == DoorOpening.Double)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(180f, 0f, 180f);
                    else if (Opening == DoorOpening.DoubleEgress)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(0f, 0f, 180f);
                }

                break;
            case DoorHanding.RH:
                SwingContainer.localRotation = Quaternion.Euler(0f, 180f, 0f);
                if (DoubleSwingContainer != null)
                {
                    if (Opening == DoorOpening.Double)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(0f, 180f, 180f);
                    else if (Opening == DoorOpening.DoubleEgress)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(0f, 0f, 0f);
                }

                break;
            case DoorHanding.LHR:
                SwingContainer.localRotation = Quaternion.Euler(0f, 0f, 0f);
                if (DoubleSwingContainer != null)
                {
                    if (Opening == DoorOpening.Double)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(0f, 0f, 180f);
                    else if (Opening == DoorOpening.DoubleEgress)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(180f, 0f, 180f);
                }

                break;
            case DoorHanding.RHR:
                SwingContainer.localRotation = Quaternion.Euler(0f, 0f, 180f);
                if (DoubleSwingContainer != null)
                {
                    if (Opening == DoorOpening.Double)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    else if (Opening == DoorOpening.DoubleEgress)
                        DoubleSwingContainer.localRotation = Quaternion.Euler(180f, 0f, 0f);
                }

                break;
        }
    }

    private void UpdateOpening(DoorOpening opening)
    {
        // Both containers are needed. If either is missing, IsDouble, scale, position and
        // visibility all stay unchanged.
        if (DoubleSwingContainer == null || SwingContainer == null) return;

        switch (opening)
        {
            case DoorOpening.Single:
                // Restores the doubled scale from a double opening. For example, z 1 goes back to
                // 2.
                if (IsDouble)
                {
                    IsDouble = false;
                    SwingContainer.localScale = Vector3.Scale(SwingContainer.localScale, new Vector3(2f, 1f, 2f));
                    DoubleSwingContainer.localScale =
                        Vector3.Scale(DoubleSwingContainer.localScale, new Vector3(2f, 1f, 2f));
                }

                DoubleSwingContainer.gameObject.SetActive(false);
                SwingContainer.gameObject.SetActive(showDoorSwingProjection);

                Vector3 singleDoorLocalPosition = SwingContainer.localPosition;
                Vector3 singleDoorLocalPositionDouble = DoubleSwingContainer.localPosition;

                singleDoorLocalPosition.x = 0f;
                singleDoorLocalPositionDouble.x = 0f;

                SwingContainer.localPosition = singleDoorLocalPosition;
                DoubleSwingContainer.localPosition = singleDoorLocalPositionDouble;
                break;
            case DoorOpening.Double:
            case DoorOpening.DoubleEgress:
                // A double opening halves x and z, so each leaf's swing spans half the width.
                if (!IsDouble)
                {
                    IsDouble = true;
                    SwingContainer.localScale = Vector3.Scale(SwingContainer.localScale, new Vector3(0.5f, 1f, 0.5f));
                    DoubleSwingContainer.localScale =
                        Vector3.Scale(DoubleSwingContainer.localScale, new Vector3(0.5f, 1f, 0.5f));
                }

                DoubleSwingContainer.gameObject.SetActive(showDoorSwingProjection);
                SwingContainer.gameObject.SetActive(showDoorSwingProjection);

                Vector3 doubleDoorLocalPosition = SwingContainer.localPosition;
                Vector3 doubleDoorLocalPositionDouble = DoubleSwingContainer.localPosition;

                // Each leaf is moved 0.25 in local x to opposite sides. Left handings put the main
                // swing at +0.25, right handings at -0.25, and other handings keep their previous
                // x.
                switch (Handing)
                {
                    case DoorHanding.LH:
                    case DoorHanding.LHR:
                        doubleDoorLocalPosition.x = 0.25f;
                        doubleDoorLocalPositionDouble.x = -0.25f;

                        SwingContainer.localPosition = doubleDoorLocalPosition;
                        DoubleSwingContainer.localPosition = doubleDoorLocalPositionDouble;
                        break;
                    case DoorHanding.RH:
                    case DoorHanding.RHR:
                        doubleDoorLocalPosition.x = -0.25f;
                        doubleDoorLocalPositionDouble.x = 0.25f;

                        SwingContainer.localPosition = doubleDoorLocalPosition;
                        DoubleSwingContainer.localPosition = doubleDoorLocalPositionDouble;
                        break;
                }

                break;
        }
    }

    private void UpdateKeyedDoor(KeyedSide keyedDoor, DoorHanding handing, DoorOpening opening)
    {
        // For DoubleEgress with a right-hand handing, key 1 follows the right leaf; in every other
        // case it follows the left. A Single opening shows key 1 for any keyed side except None.
        // For example, Double, LH, Right hides key 1.
        bool showKey1 = opening == DoorOpening.DoubleEgress &&
                        (handing == DoorHanding.RHR || handing == DoorHanding.RH)
            ? (((keyedDoor == KeyedSide.Right || keyedDoor == KeyedSide.Both) || opening == DoorOpening.Single) &&
               keyedDoor != KeyedSide.None)
            : ((((keyedDoor == KeyedSide.Left || keyedDoor == KeyedSide.Both) || opening == DoorOpening.Single) &&
                keyedDoor != KeyedSide.None));

        // Key 2 is the other leaf and is never shown for Single. For example, Double, LH, Right
        // shows key 2, and DoubleEgress, RH, Right hides it.
        bool showKey2 = opening == DoorOpening.DoubleEgress &&
                        (handing == DoorHanding.RHR || handing == DoorHanding.RH)
            ? ((keyedDoor == KeyedSide.Left || keyedDoor == KeyedSide.Both) && opening != DoorOpening.Single &&
               keyedDoor != KeyedSide.None)
            : ((keyedDoor == KeyedSide.Right || keyedDoor == KeyedSide.Both) && opening != DoorOpening.Single &&
               keyedDoor != KeyedSide.None);

        // Same rotation rule as the KeySideFlipped setter, applied every time visibility is
        // recomputed.
        bool useBaseRotation = KeySideFlipped
            ? (handing == DoorHanding.LH || handing == DoorHanding.RH)
            : (handing == DoorHanding.RHR || handing == DoorHanding.LHR);

        if (Key1Container != null)
        {
            Key1Container.gameObject.SetActive(showKey1 && ShowKeyProjection);
            Key1Container.localRotation = useBaseRotation
                ? Quaternion.Euler(0f, 0f, 0f)
                : Quaternion.Euler(180f, 0f, 0f);
        }

        if (Key2Container != null)
        {
            Key2Container.gameObject.SetActive(showKey2 && ShowKeyProjection);
            Key2Container.localRotation = useBaseRotation
                ? Quaternion.Euler(0f, 0f, 0f)
                : Quaternion.Euler(180f, 0f, 0f);
        }
    }

    protected override void DoScaleAndMove(Vector3 newCenter, Vector3 newScale, CollisionEffects.EdgeType dragEdge,
        bool update = true)
    {
        // The ratio is taken before base.DoScaleAndMove changes the scale. For example, resizing
        // from x 1.5 to 3 gives 2, so the swing depth doubles.
        BaseScaleXFactor = newScale.x / transform.localScale.x;
        base.DoScaleAndMove(newCenter, newScale, dragEdge, update);
        UpdateProjectionContainers();
    }

    private void UpdateProjectionContainers()
    {
        // Key containers get a fixed x scale of 0.75 each time, while swing containers have their
        // z scale multiplied, so repeated calls change only the swing containers.
        Vector3 localScale = Vector3.one;

        if (Key1Container != null)
        {
            localScale = Key1Container.localScale;
            localScale.x = 0.75f;
            Key1Container.localScale = localScale;
        }

        if (Key2Container != null)
        {
            localScale = Key2Container.localScale;
            localScale.x = 0.75f;
            Key2Container.localScale = localScale;
        }

        if (SwingContainer != null)
        {
            localScale = SwingContainer.localScale;
            localScale.z *= BaseScaleXFactor;
            SwingContainer.localScale = localScale;
        }

        if (DoubleSwingContainer != null)
        {
            localScale = DoubleSwingContainer.localScale;
            localScale.z *= BaseScaleXFactor;
            DoubleSwingContainer.localScale = localScale;
        }
    }

    protected override void OnMEClosing(string eventFilter, params object[] p)
    {
        // Resets the flag shared by all doors before the base handler runs.
        ShowDoorIcons = true;
        base.OnMEClosing(eventFilter, p);
    }

    public bool SensorEnabled
    {
        // Defaults to false, so doors with no stored value create no sensor in Init.
        get { return GetObjectProperty("SensorEnabled", false); }
        set { SetObjectProperty("SensorEnabled", value); }
    }

    public int SensorStates
    {
        // Holds 0, 1 or 2. SensorIconHideShow stores 2 or 0, and OnShowNodeDescriptors shows the
        // descriptor icon only for 1 and the sensor icon only for 2.
        get { return GetObjectProperty("SensorStates", 1); }
        set { this.SetObjectProperty("SensorStates", value); }
    }

    public bool DescriptorState
    {
        // Defaults to true. The key string is used exactly as written, and changing it would stop
        // existing values being read.
        get { return GetObjectProperty("DesriptorState", true); }
        set { SetObjectProperty("DesriptorState", value); }
    }

    public SensorModel Sensor;

    public SensorModels SensorList;
    public GameObject SensorIcon;

    public void InitSensor(bool newNode)
    {
        // The icon is a sibling of the door at the same position and starts hidden until messages
        // show it.
        SensorIcon = Instantiate(SensorPrefab, gameObject.transform.parent);
        SensorIcon.transform.position = gameObject.transform.position;
        SensorIcon.name = gameObject.name + " - DoorSensor";
        SensorIcon.SetActive(false);
        SensorIconAsset_Sensor sensor = SensorIcon.GetComponent<SensorIconAsset_Sensor>();

        string sensorProperty = GetObjectProperty<string>("sensor");
        // A new node, or one with no stored sensor JSON, gets a fresh list from the resource.
        // Otherwise the stored list is restored and its CurrentSensor index chooses Sensor.
        if (newNode || string.IsNullOrEmpty(sensorProperty))
        {
            SetSensorType();
        }
        else
        {
            if (!string.IsNullOrEmpty(sensorProperty))
            {
                SensorList = JsonConvert.DeserializeObject<SensorModels>(sensorProperty);
                Sensor = SensorList.SensorTypes[SensorList.CurrentSensor];
            }
        }

        // These three listeners are filtered by this door's UniqueId. The hide/show listener is
        // registered with an empty filter instead.
        Messenger.AddMessageListener(UpdateSensorTolerance, "UpdateSensorTolerance", UniqueId);
        Messenger.AddMessageListener(UpdateSensorCurrentValue, "UpdateSensorCurrentValue", UniqueId);
        Messenger.AddMessageListener(SetActiveSensor, "SetActiveSensor", UniqueId);

        Messenger.AddMessageListener(SensorIconHideShow, "SensorIconHideShow", "");
        Messenger.AddMessageListener(OnShowNodeDescriptors, "ShowNodeDescriptors", UniqueId, "");

        Messenger.AddMessageListener(OnShowLayer, "OnShowLayer", UniqueId, "");

        // Called last so the icon component sees Sensor and SensorList already set.
        sensor.Init(this, newNode);
    }

    public void DestroySensor()
    {
        // Clears the icon and the model references; the stored "sensor" property is kept.
        Destroy(SensorIcon);
        Sensor = null;
        SensorList = null;
    }

    private void SensorIconHideShow(string eventFilter, params object[] p)
    {
        bool show = Messenger.ParseParam<bool>(p, 0);
        // Records the choice so later OnShowNodeDescriptors calls know which icon to show.
        SensorStates = show ? 2 : 0;


        // The original parameters are forwarded only when descriptors are on and the door is
        // active in the hierarchy; otherwise the sensor icon is hidden.
        if (DescriptorState && gameObject.activeInHierarchy)
        {
            Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, "", p);
        }
        else
            Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, "", false);
    }

    private void OnShowNodeDescriptors(string eventFilter, params object[] p)
    {
        bool descriptors = Messenger.ParseParam<bool>(p, 0);
        // Any state other than 0, 1 or 2 sends no message, but the descriptor flag is still
        // stored.
        switch (SensorStates)
        {
            case 0:
                Messenger.SendMessage("Sensor_IconHideShow", UniqueId, "", false);
                Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, "", false);
                break;
            case 1:
                Messenger.SendMessage("Sensor_IconHideShow", UniqueId, "", descriptors);
                Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, "", false);
                break;
            case 2:
                Messenger.SendMessage("Sensor_IconHideShow", UniqueId, "", false);
                Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, "", descriptors);
                break;
        }

        DescriptorState = descriptors;
    }

    private void OnShowLayer(string eventFilter, params object[] p)
    {
        bool enabled = Messenger.ParseParam<bool>(p, 0);
        // The sensor icon is shown only when both the incoming layer flag and the
        // "SensorIconHideShow" layer are on.
        bool sensorEnabled = Layers.Layers.GetLayerState("SensorIconHideShow");

        Messenger.SendMessage("Sensor_SensorIconHideShow", UniqueId, "", enabled && sensorEnabled);
    }

    private void SetSensorType()
    {
        string json = Resources.Load<TextAsset>("SensorList").text;
        SensorList sList = JsonConvert.DeserializeObject<SensorList>(json);
        // Only the first entry whose SensorType matches the serialized field is used.
        foreach (SensorModels sensorModel in sList.SensorModels)
        {
            if (sensorModel.SensorType == SensorType)
            {
                SensorList = sensorModel;
                break;
            }
        }

        // A fresh list always starts on its first sensor, and it is saved right away so a later
        // Init restores it instead of reloading the resource.
        SensorList.CurrentSensor = 0;
        Sensor = SensorList.SensorTypes[SensorList.CurrentSensor];
        SetProperty();
    }

    private void SetProperty()
    {
        // The whole list, including CurrentSensor, is written as JSON to the "sensor" property
        // that InitSensor reads back.
        var json = JsonConvert.SerializeObject(SensorList);
        SetObjectProperty("sensor", json);
    }

    private void UpdateSensorTolerance(string eventFilter, params object[] p)
    {
        // Re-saves SensorList to the "sensor" property; the message parameters are not read.
        // UpdateSensorCurrentValue below does the same.
        SetProperty();
    }

    private void UpdateSensorCurrentValue(string eventFilter, params object[] p)
    {
        SetProperty();
    }

    private void SetActiveSensor(string eventFilter, params object[] p)
    {
        // The index from the message selects both the stored CurrentSensor and Sensor, then the
        // change is announced and saved.
        SensorList.CurrentSensor = Messenger.ParseParam<int>(p, 0);
        Sensor = SensorList.SensorTypes[SensorList.CurrentSensor];
        Messenger.SendMessage("SetSensorController", UniqueId);
        SetProperty();
    }
}
