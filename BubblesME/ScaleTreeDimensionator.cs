/*
 * Draws a measurement annotation each time a "ScaleCalculated" message arrives: a line between two
 * points, a line from each point to its pole, and a text label at the middle turned to follow the
 * given direction. Each annotation is a clone of DimensionatorPrefab parented under this object,
 * and a "DestroyTheDimensionators" message removes all of them. Message data is copied into fields
 * first, and SpawnDimentionator then reads those fields, so the two run in that order for each
 * message.
 */
using UnityEngine;
using TMPro;
using DraraVel.Eventing;
using System;


public class ScaleTreeDimensionator : MyMonoBehaviour
{
    /// <summary>
    /// Its clone needs at least four children in this order: the main line, the left line, the
    /// right line, each with a LineRenderer, and the label with a TextMeshPro.
    /// </summary>
    [SerializeField]
    private GameObject DimensionatorPrefab;


    private Vector3 StartPole;
    private Vector3 EndPole;
    private Vector3 StartPoint;
    private Vector3 EndPoint;
    private string MeasurementValue;
    private GameObject MeasurementTextObject;
    private TextMeshPro MeasurementText;
    private GameObject PrimaryLineObject;
    private GameObject LeftLineObject;
    private GameObject RightLineObject;
    private Vector3 Direction;


    private void Awake()
    {
        aja.AddMessageListener(UpdateStoredData, "ScaleCalculated");
        aja.AddMessageListener(DestroyTheDimension, "DestroyTheDimensionators");
    }

    private void DestroyTheDimension(string filter, object[] parameters)
    {
        // Every child of this object is destroyed, which includes every clone spawned here.
        foreach(Transform child in this.transform)
        {
            Destroy(child.gameObject);
        }
    }


    private void UpdateStoredData(string filter, object[] parameters)
    {
        // parameters must hold a Vector3 array of at least four entries (start pole, end pole,
        // start point, end point), the label string, and a Vector2 direction whose y becomes world
        // z.
        Vector3[] PoleMeasurement = (Vector3[])parameters[0];
        string Value = (string)parameters[1];
        Vector2 Dir = (Vector2)parameters[2];
        Direction = new Vector3(Dir.x, 0f, Dir.y);
        MeasurementValue = Value;
        StartPole = PoleMeasurement[0];
        EndPole = PoleMeasurement[1];
        StartPoint = PoleMeasurement[2];
        EndPoint = PoleMeasurement[3];

        SpawnDimentionator();
    }

    private void SpawnDimentionator()
    {
        GameObject HoizontalComponent = Instantiate(DimensionatorPrefab, this.gameObject.transform);
        PrimaryLineObject = HoizontalComponent.transform.GetChild(0).gameObject;
        LeftLineObject = HoizontalComponent.transform.GetChild(1).gameObject;
        RightLineObject = HoizontalComponent.transform.GetChild(2).gameObject;
        MeasurementTextObject = HoizontalComponent.transform.GetChild(3).gameObject;
        MeasurementText = MeasurementTextObject.GetComponent<TextMeshPro>();
        UpdateDimentionatorObject();
        UpdateAndAlignText();
    }

    private Tuple<Vector3,Vector3> ShiftPointPairTowardEachother(Vector3 pointFirst, Vector3 pointSecond)
    {
        Tuple<Vector3, Vector3> pair = new Tuple<Vector3, Vector3>(pointFirst, pointSecond);

        return pair;
    }

    private void UpdateDimentionatorObject()
    {
        Tuple<Vector3, Vector3> startPair = ShiftPointPairTowardEachother(StartPoint, EndPoint);
        Tuple<Vector3, Vector3> polePair = ShiftPointPairTowardEachother(StartPole, EndPole);

        LineRenderer PrimaryLine = PrimaryLineObject.GetComponent<LineRenderer>();
        // World space is set so the positions are used as given rather than relative to the
        // clone's transform.
        PrimaryLine.useWorldSpace = true;
        PrimaryLine.SetPosition(0, startPair.Item1);
        PrimaryLine.SetPosition(1, startPair.Item2);

        // The left line joins the start point to the start pole, and the right line joins the end
        // point to the end pole.
        LineRenderer LeftLine = LeftLineObject.GetComponent<LineRenderer>();
        LeftLine.useWorldSpace = true;
        LeftLine.SetPosition(0, startPair.Item1);
        LeftLine.SetPosition(1, polePair.Item1);

        LineRenderer RightLine = RightLineObject.GetComponent<LineRenderer>();
        RightLine.useWorldSpace = true;
        RightLine.SetPosition(0, startPair.Item2);
        RightLine.SetPosition(1, polePair.Item2);
    }

    private static float AngleBetween(Vector3 a, Vector3 b)
    {
        // Gives the signed turn in the x–z plane from a to b: a = (1, 0, 0) and b = (0, 0, 1) give
        // π/2 - 0, which becomes 90 degrees.
        float angle = MathF.Atan2(b.z, b.x) - MathF.Atan2(a.z, a.x);

        // If |angle| > π, it returns (angle - 2π) if the angle is greater than π, or (angle + 2π) if the angle is less than or equal to -π.
        // This is done to ensure that the resulting angle is at most π in absolute value.
        if (angle > MathF.PI)
            angle -= 2 * MathF.PI;
        else if (angle <= -MathF.PI)
            angle += 2 * MathF.PI;

        return angle * 57.2958f; // Convert to degrees
    }

    private void UpdateAndAlignText()
    {
        MeasurementText.text = MeasurementValue;
        // The label sits at the x–z midpoint of the two points at the start point's height, pushed
        // along Direction by half the label rect's height.
        float x = (StartPoint.x + EndPoint.x) / 2f;
        float z = (StartPoint.z + EndPoint.z) / 2f;


        RectTransform TextRect = MeasurementTextObject.GetComponent<RectTransform>();
        Vector3 TextPosition = new Vector3(x, StartPoint.y, z);
        float OffsetBias = 0.5f;
        MeasurementTextObject.transform.position = TextPosition + Direction.normalized * OffsetBias* TextRect.rect.height;
        

        Vector3 normalizedDirection = new Vector3(0, 0, 1);

        // These flips change the stored Direction field itself, after it has already been used for
        // the offset above.
        if (Vector3.Dot(new Vector3(1, 0, 0), Direction) > 0 && Direction.IsVectorMajX())
            Direction = Direction * -1;

        if (Vector3.Dot(new Vector3(0, 0, -1), Direction) > 0 && !Direction.IsVectorMajX())
            Direction = Direction * -1;


        float zRotationAngle = AngleBetween(Direction, normalizedDirection);

        Vector3 crossProduct = Vector3.Cross(Direction, normalizedDirection);
        float product = Vector3.Dot(new Vector3(0, -1, 0), crossProduct);


        Vector3 eulerRotation = MeasurementTextObject.transform.eulerAngles;
        // The angle is added to the clone's existing yaw, so the prefab's own label rotation is
        // the base it turns from.
        eulerRotation.y += zRotationAngle;
        MeasurementTextObject.transform.eulerAngles = eulerRotation;
    }
}
