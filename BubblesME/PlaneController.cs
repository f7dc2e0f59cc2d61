/*
 * Each frame, Update filters the AR planes under the "Trackables" object down to those whose
 * classification matches detectionType, keeping them in currentPlanes and toggling their mesh
 * visualizers. While scanningLiDar is set, ExtrudeLiDar rebuilds the ExperienceHandler's content;
 * for walls, each plane becomes a floor-level left/right point pair passed to AddPlaneCorner and
 * drawn through WallLineRender. UI callbacks change the detection type and simplification
 * tolerance, and ResetPlanes resets the AR session and clears the experience.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using TMPro;

public class PlaneController : MonoBehaviour {


    /// <summary>
    /// Names must equal an ARPlane classification plus "_Plane", since GetPlanesWithType compares
    /// strings, and the order must follow the dropdown, whose index detectionModeChanged casts: 0
    /// Wall, 1 Ceiling, 2 Floor.
    /// </summary>
    public enum PlaneDetectionType
    {
        Wall_Plane,
        Ceiling_Plane,
        Floor_Plane
    }

    ExperienceHandler experience;
    public bool scanningLiDar;
    public GameObject detectedPlanesParent;

    public Camera miniCam;
    public TMP_Dropdown detectionModeSelect;
    public Slider smoothSlider;
    public LineRenderer WallLineRender;

    public PlaneDetectionType detectionType;

    /// <summary>
    /// Tolerance handed to LineUtility.Simplify and LineRenderer.Simplify; Range only bounds the
    /// inspector, so smoothSliderMoved can set up to three times the slider value for walls.
    /// </summary>
    [Range(0.0f, 2.0f)]
    public float lineSimplifyFactor = 0.15f;

    private List<GameObject> currentPlanes = new List<GameObject>();
    public List<GameObject> squashedPlanes = new List<GameObject>();

    public ARSession _ARSession;

    private Coroutine scanRoutine;

    /// <summary>
    /// Distances are multiplied by this before reaching AddPlaneCorner; a 2-unit wall is reported
    /// as 78.74.
    /// </summary>
    float measurementFactor = 39.37f;
    public float planeSDistance = 0.25f;

    void Start()
    {
        // Start needs scene objects named "Trackables" and "ExperienceHandler"; GameObject.Find
        // returns null when either is missing, and the next line then throws.
        detectedPlanesParent = GameObject.Find("Trackables");
        WallLineRender.gameObject.transform.parent = detectedPlanesParent.transform;
        experience = GameObject.Find("ExperienceHandler").GetComponent<ExperienceHandler>();
    }

    public bool devmode;

    #region Mesh Support Check
    public static bool IsMeshSubsystemSupported()
    {
        var meshSubsystems = new List<XRMeshSubsystem>();
        SubsystemManager.GetSubsystems(meshSubsystems);
        return meshSubsystems.Any();
    }
    #endregion


    private void GetPlanesWithType(PlaneDetectionType type)
    {
        // Unity's overloaded equality makes this true once the component has been destroyed, so
        // the method stops before touching detectedPlanesParent.
        if (this == null) { return; }

        foreach (Transform transform in detectedPlanesParent.GetComponentsInChildren<Transform>(true))
        {
            if (transform.gameObject.TryGetComponent(out ARPlane plane))
            {          

                // Wall gives "Wall_Plane" and Floor "Floor_Plane"; Window and Door count as walls,
                // and a classification such as None gives "None_Plane", which matches no mode.
                string planeType = plane.classification.ToString() + "_Plane";

                if (plane.classification.ToString() == "Window" || plane.classification.ToString() == "Door")
                {
                    planeType = "Wall_Plane";
                }

                if (planeType == type.ToString())
                {
                    // The Contains check prevents duplicates even though this runs every frame;
                    // the tag must be defined in the project, and the plane must carry an
                    // ARPlaneMeshVisualizer.
                    if (!currentPlanes.Contains(transform.gameObject))
                    {
                        currentPlanes.Add(transform.gameObject);
                        transform.gameObject.tag = planeType;
                        transform.gameObject.GetComponent<ARPlaneMeshVisualizer>().enabled = true;
                    }
                }
                else
                {
                    if (currentPlanes.Contains(transform.gameObject))
                    {
                        currentPlanes.Remove(transform.gameObject);
                    }
                    // In devmode non-matching planes keep their visualizers, so every detected
                    // plane stays visible.
                    if(!devmode)transform.gameObject.GetComponent<ARPlaneMeshVisualizer>().enabled = false;
                }
            }
        }
    }

    public void Scanning(bool scan)
    {
        // Turning scanning on only sets the flag Update checks; turning it off also stops
        // scanRoutine if a coroutine was stored there.
        if(scan)
        {

            scanningLiDar = true;
        }
        else
        {
            scanningLiDar = false;
            if (scanRoutine != null)
            {
                StopCoroutine(scanRoutine);
                scanRoutine = null;
            }
        }
    }

    public void ResetPlanes()
    {
        scanningLiDar = false;
        // The plane and experience cleanup below always runs.
        _ARSession.Reset();
        // GetPlanesWithType still finds the disabled ARPlane components below, so the next Update
        // refills this list.
        currentPlanes = new List<GameObject>();
        foreach (Transform transform in detectedPlanesParent.GetComponentsInChildren<Transform>(true))
        {
            if (transform.gameObject.TryGetComponent<ARPlane>(out var plane))
            {
                plane.enabled = false;
            }
        }
        experience.DeleteEverything();
    }

    private void SquashPlanes(List<GameObject> planes)
    {
    }

    public void smoothSliderMoved()
    {
        // Walls get three times the slider value: a slider at 0.2 gives 0.6 for walls and 0.2
        // otherwise.
        if (detectionType == PlaneDetectionType.Wall_Plane) { 
            lineSimplifyFactor = 3 * smoothSlider.value;
        }
        else
        {
            lineSimplifyFactor = smoothSlider.value;
        }
    }

    public void detectionModeChanged()
    {
        experience.DeleteEverything();
        detectionType = (PlaneDetectionType)detectionModeSelect.value;
        // Only wall mode recomputes the tolerance here; ceiling and floor keep the previous value
        // until the slider moves.
        if(detectionType == PlaneDetectionType.Wall_Plane)
        {
            lineSimplifyFactor = 3 * smoothSlider.value;
        }
        currentPlanes = new List<GameObject>();

    }    


    void ConvertPlanesToLines()
    {
        switch (detectionType)
        {
            case PlaneDetectionType.Wall_Plane:
                break;

            case PlaneDetectionType.Ceiling_Plane:
                break;

            case PlaneDetectionType.Floor_Plane:
                break;
        }
    }

    void Update()
    {
        // Runs whether or not scanning is on, so the list and visualizers follow newly detected or
        // reclassified planes.
        GetPlanesWithType(detectionType);

        if (scanningLiDar)
        {
            ExtrudeLiDar();
        }

    }

    /// <summary>
    /// Orders wall segments so that each one starts nearest to where the previous one ended, then simplifies the resulting line.
    /// </summary>
    Vector3[] WallPointsInOrder(List<Vector3[]> planePoints)
    {
        // Greedy chaining: each pass appends the remaining segment with an endpoint nearest the
        // current end, reversed when its second endpoint is nearer. With A=(0,0,0)-(1,0,0) and
        // B=(3,0,0)-(1.1,0,0), the order becomes x 0, 1, 1.1, 3.
        var orderedList = new List<Vector3>();

        float closestDistance = 9999;
        Vector3[] closestPoints = new Vector3[2];
        Vector3 prevPoint = Vector3.zero;

        // An empty list throws here, and the caller's list is consumed, with every entry removed
        // by the end.
        orderedList.Add(planePoints[0][0]);
        orderedList.Add(planePoints[0][1]);

        prevPoint = planePoints[0][1];

        //remove first item as thats the starting point
        planePoints.RemoveAt(0);
        int counter = 0;

        int IndexOfClosestPoint = 0;

        while (planePoints.Count > 0) {
            closestDistance = 9999;

            // Strict comparisons make a tie keep the earlier candidate, which is the higher index
            // since the loop runs backwards, and the [0] endpoint over the [1].
            for (int i = planePoints.Count - 1; i >= 0; i--)
            {
                float measuredDistance = Vector3.Distance(prevPoint, planePoints[i][0]);
                if (measuredDistance < closestDistance)
                {
                    closestDistance = measuredDistance;
                    closestPoints[0] = planePoints[i][0];
                    closestPoints[1] = planePoints[i][1];

                    IndexOfClosestPoint = i;
                }

                measuredDistance = Vector3.Distance(prevPoint, planePoints[i][1]);
                if (measuredDistance < closestDistance)
                {
                    closestDistance = measuredDistance;
                    closestPoints[0] = planePoints[i][1];
                    closestPoints[1] = planePoints[i][0];

                    IndexOfClosestPoint = i;
                }
            }

            //Add to list
            orderedList.Add(closestPoints[0]);
            orderedList.Add(closestPoints[1]);

            //remove planepoint line
            planePoints.RemoveAt(IndexOfClosestPoint);

            counter += 2;

            prevPoint = closestPoints[1];
        }

        var result = new List<Vector3>();
        // Drops points lying within lineSimplifyFactor of the simplified line, so a larger factor
        // leaves fewer corners.
        LineUtility.Simplify(orderedList, lineSimplifyFactor, result);

        return result.ToArray();

    }

    /// <summary>
    /// Gets the corner points of a wall plane.
    /// </summary>
    Vector3[] WallPlaneEndPoints(Vector3[] planePoints, RectTransform planeTranform) {
        //Make the size of the expected return
        Vector3[] furthestPoints = new Vector3[2];

        // Only x components are used, as distances along planeTranform.right from its position: x
        // values -1.2 and 0.8 give points 1.2 units left and 0.8 units right of the plane.
        float furthestPointRight = 0f;
        float furthestPointLeft = 9999;


        //Find the furthest right and left x side of the line renderer
        for (int i = 0; i < planePoints.Length; i++)
        {
            if (planePoints[i].x > furthestPointRight)
            {
                furthestPointRight = planePoints[i].x;
            }
        }
        for (int i = 0; i < planePoints.Length; i++)
        {
            if (planePoints[i].x < furthestPointLeft)
            {
                furthestPointLeft = planePoints[i].x;
            }
        }

        //Get the position of the 2 points using the right and left x side
        Vector3 planeLeft = planeTranform.transform.position + planeTranform.right * furthestPointLeft;
        // Flattening y puts both ends at height zero, so later distances between them are
        // horizontal lengths.
        planeLeft.y = 0;
        Vector3 planeRight = planeTranform.transform.position + planeTranform.right * furthestPointRight ;
        planeRight.y = 0;
        
        //Fill the make up points
        furthestPoints[0] = planeLeft;
        furthestPoints[1] = planeRight;

        return furthestPoints;
    }

    void SquashPlanes()
    {
        foreach (GameObject currentPlane in currentPlanes)
        {
            for (int i = currentPlanes.Count - 1; i <= 0; i--)
            {
                if (currentPlane == null)
                {
                    currentPlanes.RemoveAt(i);
                }
                else if (Vector3.Distance(currentPlane.transform.position, currentPlanes[i].transform.position) < planeSDistance)
                {
                    currentPlanes.RemoveAt(i);
                }
            }
        }
    }

    public void ExtrudeLiDar()
    {

        // Ceiling and floor modes clear the experience, simplify the first plane's boundary line
        // in place and read its points, then return before the wall code.
        if (detectionType == PlaneDetectionType.Ceiling_Plane || detectionType == PlaneDetectionType.Floor_Plane)
        {
            experience.DeleteEverything();
       
            if (currentPlanes.Count == 0 || currentPlanes[0] == null) { return; }

            //Using only the first item.
            if (!currentPlanes[0].TryGetComponent(out ARPlane one)) {
                return;
            }

            var lineRenderer = currentPlanes[0].GetComponent<LineRenderer>();
            lineRenderer.Simplify(lineSimplifyFactor);
            var positions = new Vector3[lineRenderer.positionCount];
            lineRenderer.GetPositions(positions);

            Vector3 prevPoint = positions[0];

            bool even = false;
            print(positions.Length);
            for (int i = 0; i < positions.Length; i++)
            {
                float measuredDistance = Vector3.Distance(prevPoint, positions[i]);
                float testingDistance = measuredDistance * measurementFactor;
                even = !even;
                prevPoint = positions[i];
            }


            float measuredStartToEndDistance = Vector3.Distance(positions[positions.Length - 1], positions[0]);
            float testingDistance2 = measuredStartToEndDistance * measurementFactor;

            return;
        }

        if (detectionType == PlaneDetectionType.Wall_Plane) {

            experience.DeleteEverything();

            List<Vector3> allpoints = new List<Vector3>();

            List<Vector3[]> wallPoints = new List<Vector3[]>(); //Stores the start and end points of all the wall planes

            //foreach plane in list
            int index = 0;
            foreach (GameObject plane in currentPlanes) {
                // Skips planes destroyed since GetPlanesWithType last ran.
                if (plane == null) continue;
                if (plane.TryGetComponent(out ARPlane two))
                {
                    //get the line renderer
                    Vector3[] allLRPoints;
                    allLRPoints = new Vector3[plane.GetComponent<LineRenderer>().positionCount];
                    plane.GetComponent<LineRenderer>().GetPositions(allLRPoints);

                    //get the start and end point and put them in a list of startend points
                    var pointsInOrder = WallPlaneEndPoints(allLRPoints, plane.GetComponent<RectTransform>());

                    allpoints.Add(pointsInOrder[0]);
                    allpoints.Add(pointsInOrder[1]);

                    wallPoints.Add(pointsInOrder);

                    index++;
                    
                }

            }

            if (allpoints.Count == 0) { return; }

            var sortedPoints = allpoints.ToArray();

            Vector3 prevPoint = sortedPoints[0];

            bool xpoint = true;
            // Points come in per-plane pairs: with [L0,R0,L1,R1], i=1 passes L0–R0 and i=3 passes
            // L1–R1, so AddPlaneCorner is called once per wall plane.
            for (int i = 1; i < sortedPoints.Length; i += 2)
            {
                float measuredDistance = Vector3.Distance(sortedPoints[i - 1], sortedPoints[i]) * measurementFactor;
                experience.AddPlaneCorner(sortedPoints[i - 1], sortedPoints[i], measuredDistance, true);
                
                xpoint = !xpoint;
            }

            // The renderer joins all points in currentPlanes order, so it also draws from each
            // plane's right end to the next plane's left end.
            WallLineRender.positionCount = sortedPoints.Length;
            WallLineRender.SetPositions(sortedPoints);
        }
    }

}
