/*
 * Measures a selected node and draws lines and labels through LineRenderer and TextMeshPro arrays
 * assigned in the inspector. Callbacks that read CallbackObject.PassThruData set isVisible, while
 * ApplianceSelected and ApplianceUnSelected set SelectedObject. FixedUpdate measures on every
 * physics step while both are set. For a LowerIsland-tagged node on layer 0, it spans lines
 * between the node's child mesh renderers; other nodes go to MeasureCardinalDistances. Hiding sets
 * each line's position count to zero and deactivates each label.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using FendaTo.Framework;
using Bubbles_ME_UI;
using DraraVel;
using DraraVel.Context;
using DraraVel.Eventing;

public class RaycastMeasure : MyMonoBehaviour
{
    #region Variables

    float InchesScale = 39.37008f;

    public LineRenderer[] LineMeasurements = new LineRenderer[4];
    public TextMeshPro[] TextMesurements;

    public BaseNodeController SelectedObject = null;
    public static RaycastMeasure Instance;

    bool isVisible;

	public LayerMask layerMask;

    //variables used for showing the island mesh bounding box measuremetnts
	
    List<GameObject> TapLines;

    #endregion

	
    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    void Start ()
    {
        // Each entry is used directly, so all four must be assigned before Start.
        foreach (LineRenderer line in LineMeasurements)
        {
            line.widthMultiplier = 0.04f;
        }
	}

    /// <summary>
    /// Shows the masurements if the settings to measure is on
    /// </summary>
    public void ShowMeasurements()
    {
        bool visible;
        // Text that is not a bool leaves isVisible unchanged. This method only hides the lines,
        // and FixedUpdate redraws them once visible.
        if(bool.TryParse(CallbackObject.PassThruData, out visible))
        {
            isVisible = visible;
        }

        if (!isVisible)
        {
            foreach (TextMeshPro text in TextMesurements)
            {
                text.gameObject.SetActive(false);
            }

            foreach (LineRenderer line in LineMeasurements)
            {
                line.positionCount = 0;
            }
        }
    }
    /// <summary>
    /// Toggles the distance measurements on and off
    /// </summary>
    public void ToggleDistanceMeasurements()
    {
        // Only an exact match turns measurements on; any other text, including null, turns them
        // off.
        if (CallbackObject.PassThruData == "distance")
        {
            isVisible = true;
        }
        else
        {
            isVisible = false;
        }

        if (!isVisible)
        {
            foreach (TextMeshPro text in TextMesurements)
            {
                text.gameObject.SetActive(false);
            }

            foreach (LineRenderer line in LineMeasurements)
            {
                line.positionCount = 0;
            }
        }
    }

    public void ApplianceSelected(GameObject selectedObj)
    {
        // GetComponent reads the same GameObject, so the layer check below and the one in
        // FixedUpdate test the same object.
        SelectedObject = selectedObj.GetComponent<BaseNodeController>();

        //if we have a spacepacking island with the lower island layer
        if(SelectedObject != null && SelectedObject.tag == "LowerIsland" && selectedObj.layer == 0)
        {
            if(TapLines == null)
            {
                TapLines = new List<GameObject>();
            }
            TapLines.Clear();
            // Refills on every selection. ShowSpacePackingMeasurement reads entries 0 to 3, so at
            // least four renderers must have been added.
            foreach (MeshRenderer go in SelectedObject.GetComponentsInChildren<MeshRenderer>())
            {
                TapLines.Add(go.gameObject);
            }
        }
    }

    public void ApplianceUnSelected()
    {
        SelectedObject = null;
        foreach (TextMeshPro text in TextMesurements)
        {
            text.gameObject.SetActive(false);
        }

        foreach (LineRenderer line in LineMeasurements)
        {
            line.positionCount = 0;
        }
    }

    void FixedUpdate()
    {
        if (SelectedObject == null || !isVisible)
            return;

        
        if (SelectedObject.tag == "LowerIsland" && SelectedObject.gameObject.layer == 0)
        {
            MeasureSpacePackingSpace();
        }
        else
        {
            MeasureCardinalDistances();
        }
        
    }


    void MeasureCardinalDistances()
    {
    }


    void MeasureSpacePackingSpace()
    {
        // Spans TapLines 1 to 0 for the z size, then 3 to 2 for the x size. The first result, in
        // feet, is passed as the length used for the second label's SF and CU figures.
        float measuredLength = ShowSpacePackingMeasurement(1, SelectedObject.transform.localScale.z, -SelectedObject.transform.localScale.z, 0);
        ShowSpacePackingMeasurement(3, SelectedObject.transform.localScale.x, -SelectedObject.transform.localScale.x, measuredLength);
    }


    float ShowSpacePackingMeasurement(int index, float start, float end, float length)
    {
        // Uses entries index and index-1 of TapLines and entry index of both measurement arrays,
        // so only indices 1 and 3 of those arrays are drawn here.
        Vector3 point1 = TapLines[index].transform.position;
        Vector3 point2 = TapLines[index - 1].transform.position;

        LineMeasurements[index].positionCount = 2;
        LineMeasurements[index].SetPositions(
            new Vector3[2] { point1, point2 });

        TextMesurements[index].gameObject.SetActive(true);
        // Places the label at the segment midpoint raised by 0.25, and the label at index 3 is
        // also shifted 0.5 along z.
        TextMesurements[index].transform.position = (point1 - point2) / 2 + point2;
        Vector3 vect = TextMesurements[index].transform.position;
        vect.y += 0.25f;

        if (index > 1)
        {
            vect.z += 0.5f;
        }


        TextMesurements[index].transform.position = vect;

        // The distance between size/2 and -size/2 on one axis equals the scale magnitude, not the
        // world distance between the points. With localScale.z of 2 this gives 2 × 39.37008 / 12 =
        // 6.56 ft.
        Vector3 convertedStart = new Vector3(0, 0, start / 2);
        Vector3 convertedEnd = new Vector3(0, 0, end / 2);
        float actualMeasurement = 0;

        if (UIManager.IsInches)
        {
            float measure = (Vector3.Distance(convertedStart , convertedEnd) * InchesScale / 12f);
            actualMeasurement = measure;
            var measText = measure.ToString("0.00");
            if (index > 1)
            {
                // With z of 2 and x of 3, the x label reads 9.84, with SF 6.56 × 9.84 = 65 and CU
                // 581.
                float measSF = (length * measure);
                float measureCU = measSF * 9f;

                measText += $"\nSF:{measSF.ToString("0")}, CU:{measureCU.ToString("0")}";
            }
            TextMesurements[index].text = measText;
        }
        else
        {
            // Metric text uses the world distance between the points and leaves the return value
            // at 0.
            TextMesurements[index].text = System.Math.Round(Vector3.Distance(point1, point2), 3).ToString() + "m";
        }

        return actualMeasurement;
    }
}
