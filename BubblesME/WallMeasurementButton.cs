/*
 * Floating label over a wall node that shows the wall's length or height and opens the
 * measurements popup when tapped. UpdateMeasurement places the label above the node's top edge and
 * multiplies MeasurementScale by the node's x scale, or its y scale for height. It divides lengths
 * by the world scale, then prints meters with two decimals or feet and inches. The label refreshes
 * on every ScaleUpdateComplete and, while visible, on every touch move. A tap that was not a
 * measurement drag sends the popup request with the current values.
 */
using UnityEngine;
using DraraVel.Eventing;

public class WallMeasurementButton : MyMonoBehaviour 
{
    public TMPro.TextMeshPro TMPMeasurement;
    public TMPro.TextMeshPro TMPMeasurement2;

    public float MeasurementScale;
    /// <summary>
    /// LengthScale, IsMeters and IsInches are static, so Init or UpdateMeasurement on one button
    /// changes them for every button.
    /// </summary>
    public static float LengthScale;

    public static bool IsMeters;
    public static bool IsInches;

    public bool IsHeight = false;

    /// <summary>
    /// This messenger hides the inherited one. The listeners added in Start go to it, and OnDestroy
    /// destroys it.
    /// </summary>
    protected new ODD_Messenger Messenger = new ODD_Messenger();

    public FendaTo.Framework.BaseNodeController WallNode;

    public Collider buttonCollider;

    public float tabHeight = 0;
    
    public float DefaultYPos = 0.2f;

    bool IsVisible;

    // Start is called before the first frame update
    void Start()
    {
        // WallNode must already be set here, from the inspector or Init, because its top edge
        // gives the start position.
        Vector3 pos = WallNode.PositionAtTopEdge;
        pos.y += DefaultYPos + tabHeight;
        this.gameObject.transform.position = pos;

        Messenger.AddMessageListener(OnSelectUp, "SELECT_OBJECT_UP", "WallMeasurementButton");
        Messenger.AddMessageListener(OnScaleUpdated, "ScaleUpdateComplete");
        Messenger.AddMessageListener(OnMoved, "TOUCH_MOVING");
    }

    void OnMoved(string eventFilter, object[] p)
    {
        if(IsVisible)
        {
            UpdateMeasurement();
        }
    }

    private void OnScaleUpdated(string eventFilter, object[] p)
    {
        UpdateMeasurement();
    }

    protected override void OnDestroy()
    {
        Messenger.Destroy();
    }

    public void Init(float measurementScale, FendaTo.Framework.BaseNodeController wallNode, bool isMeters, bool isInches)
    {
        Enable(true);
        MeasurementScale = measurementScale;
        WallNode = wallNode;
        IsMeters = isMeters;
        IsInches = isInches;

        UpdateMeasurement();
    }

    public void Enable(bool enable)
    {
        IsVisible = enable;
        this.gameObject.SetActive(enable);
    }

    public void SetIsHeight(bool isHeight)
    {
        IsHeight = isHeight;

        tabHeight = .5f;

        if (isHeight)
        {
            buttonCollider.enabled = true;
        }
        else
        {
            buttonCollider.enabled = true;
        }
    }

    void UpdateMeasurement()
    {
        Vector3 pos = WallNode.PositionAtTopEdge;
        pos.y += DefaultYPos + tabHeight;
        this.gameObject.transform.position = pos;

        float sceneScale = Bubbles.BubblesAppManager.CurrentWorldScale;

        if(IsHeight)
        {
            // Height ignores the world scale, so only lengths are divided by CurrentWorldScale.
            sceneScale = 1;
            LengthScale = WallNode.transform.localScale.y;
        }
        else
        {
            LengthScale = WallNode.transform.localScale.x;
        }

        // Example: MeasurementScale 39.37 and an x scale of 2 at world scale 1 give 78.74.
        float measureValue = MeasurementScale * LengthScale / sceneScale;

        if (IsMeters)
        {
            TMPMeasurement.text = measureValue.ToString("F2");
            TMPMeasurement2.text = measureValue.ToString("F2");
        }
        else
        {
            // Rounding before dividing keeps the inches below 12. A value of 71.7 rounds to 72,
            // giving 6 feet and round(-0.3)=0 inches, printed as 6'. A value of 65.4 gives 5 feet
            // 5 inches.
            int feet = Mathf.FloorToInt(Mathf.Round(measureValue) / 12f);

            int normalizedInches = Mathf.RoundToInt(measureValue - (feet * 12));

            if (normalizedInches > 0)
            {
                TMPMeasurement.text = string.Format("{0}'{1}\"", feet, normalizedInches);
                TMPMeasurement2.text = string.Format("{0}'{1}\"", feet, normalizedInches);
            }
            else
            {
                TMPMeasurement.text = string.Format("{0}'", feet);
                TMPMeasurement2.text = string.Format("{0}'{1}\"", feet, normalizedInches);
            }
        }
    }

    void OnSelectUp(string eventFilter, params object[] p)
    {
        bool wasMeasurementDrag = Messenger.ParseParam<bool>(p, 2);

        // if it was a returned measurement, don't let it open the popup that it actually cancels.
        if (wasMeasurementDrag == false)
        {
            // Refreshes first so that the shared LengthScale holds this wall's scale when the
            // popup request sends it. IsInches is used only in that request, not in the label.
            UpdateMeasurement();
            Messenger.SendMessage("DisableMenuBarHotKeys", true);
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ME-Measurements", LengthScale,
                IsMeters, IsInches, IsHeight, WallNode);
        }
    }
}
