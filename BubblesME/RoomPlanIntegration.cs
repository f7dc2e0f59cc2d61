using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaTo.Framework;
using FendaTo.iOS.RoomPlanAPI;
using Bubbles;
using Newtonsoft.Json;
using RestIntegration;
using RestService;
using UnityEngine;

public sealed class RoomPlanIntegration : MyMonoBehaviour
{
    private enum TopLevelCategory
    {
        windows,
        doors,
        walls,
        openings,
        objects
    }

    private static string FilePath
    {
        get { 
            string path = Application.temporaryCachePath;
            // strip the cache folder suffix off the end of the path
            path = path.Substring(0, path.Length - 15);
            path = "private/"+path+"/tmp/room.json";
            return path;
        }
    }

    private static bool FileExists => File.Exists(FilePath);

    private static string Json =>
#if UNITY_IOS || LIB_VLC_ANDROID_64
        RoomPlanAPI.test;
#else
            "";
#endif    

    [SerializeField] private Sprite FloorImage;

    private bool _quit;
    private Coroutine _checkForExitCoroutine;

    private void Start()
    {
        // delete the file that the room plan view controller will be writing to before starting it up
        if (FileExists) File.Delete(FilePath);

        Debug.Log("[DEBUG] Launching RoomPlan");
        LaunchRoomPlan();
    }

    protected override void OnDestroy()
    {
        if (_checkForExitCoroutine != null) StopCoroutine(_checkForExitCoroutine);
        base.OnDestroy();
    }

    private void LaunchRoomPlan()
    {
#if UNITY_IOS || UNITY_ANDROID
        Debug.Log("[DEBUG] Going to try");
        RoomPlanAPI.testing();
        Debug.Log("[DEBUG] Tried");
        _checkForExitCoroutine = StartCoroutine(CheckForExit());
#endif
    }

    public void QuitEarly() => _quit = true;

    private IEnumerator CheckForExit()
    {
        while (!FileExists && !_quit) yield return null;

        Exit();
    }

    public void Exit()
    {
        CreateFloorUsingRoomPlanData(Json);
    }

    private static Vector3 PointToVec3(Bubbles_ME.Point p) => new Vector3(p.x, 0, p.y);
    private static Vector2 FindCenter(List<Bubbles_ME.WallPairs> nodes)
    {
        Vector2 max = new Vector2(float.NegativeInfinity,
            float.NegativeInfinity);
        Vector2 min = new Vector2(float.PositiveInfinity,
            float.PositiveInfinity);

        foreach (Bubbles_ME.Point p in nodes.SelectMany(wallPairs => wallPairs.WallPair.Points))
        {
            max.x = Mathf.Max(p.x, max.x);
            max.y = Mathf.Max(p.y, max.y);

            min.x = Mathf.Min(p.x, min.x);
            min.y = Mathf.Min(p.y, min.y);
        }

        return new Vector2((max.x + min.x) / 2, (max.y + min.y) / 2);
    }

    private static void GetFloorDirection(Bubbles_ME.Extruded_Json walls, Vector3 v, out Vector2 direction, out Vector2 position)
    {
        var primaryWall = walls.WallPosition.FirstOrDefault();
        if (primaryWall == null) throw new Exception("No Wall Position Found");

        var point1 = PointToVec3(primaryWall.WallPair.Points.FirstOrDefault());
        var point2 = PointToVec3(primaryWall.WallPair.Points.LastOrDefault());

        position = FindCenter(walls.WallPosition);
        var eCross = point1 - point2;

        eCross.Normalize();

        if (eCross.z > 0.0f)
            eCross *= -1.0f;

        var angle = ScaleCalculator.AngleBetween(new Vector2(eCross.x, eCross.z), new Vector2(v.x, v.z));

        if (Mathf.Abs(angle) > 45f && Mathf.Abs(angle) < 135f)
        {
            var verticalVector = new Vector3(0.0f, 1.0f, 0.0f);

            eCross = Vector3.Cross(eCross, verticalVector);
            eCross.Normalize();

            if (eCross.z > 0.0f)
                eCross *= -1.0f;
        }

        direction = new Vector2(eCross.x, eCross.z);
    }

    private static void TransformWallPairs(List<Bubbles_ME.WallPairs> wallPairs, Matrix4x4 transformation)
    {
        foreach (Bubbles_ME.WallPairs wall in wallPairs)
        {
            foreach (Bubbles_ME.Point point in wall.WallPair.Points)
            {
                Vector4 v = new Vector4(point.x, 0, point.y, 1);
                v = transformation * v;

                point.x = v.x / v.w;
                point.y = v.z / v.w;
            }
        }
    }
    
    private async void CreateFloorUsingRoomPlanData(string capturedRoomJson)
    {
        try
        {
            BubblesAppManager.performBurnInOnMELoad = true;

            await BubblesAppManager.Instance.CloseAR();

            if (string.IsNullOrEmpty(capturedRoomJson))
            {
                Debug.LogError("Invalid Room JSON detected");
                return;
            }

            var capturedRoomData = JsonConvert.DeserializeObject<CapturedRoom>(capturedRoomJson);

            // For each enum (int) definition in the iOS Plugin Binary, a corresponding String must be filled in
            ParseEnumsInplace(capturedRoomData);

            var data = RoomPlanToExtrusionMapping(capturedRoomData, 0, 0);
            var extrusionData = NewToOldExtrusionDataMapper(data);

            // Find direction of floor
            Vector3 floorOrigin = new Vector3(0.0f, 0.0f, -1.0f);

            // if wall falls along x-axis, then we need to reverse the slope of the vector
            GetFloorDirection(extrusionData, floorOrigin, out var floorDirection, out var floorPosition);

            var centerOffset = new Vector3(-1.0f * floorPosition.x, 0.0f, -1.0f * floorPosition.y);

            var rotAngleVector = new Vector3(0.0f, ScaleCalculator.AngleBetween(floorDirection, new Vector2(floorOrigin.x, floorOrigin.z)), 0.0f);

            Vector4 v = new Vector4(floorDirection.x, 0, floorDirection.y, 1);
            v = Matrix4x4.Rotate(Quaternion.Euler(rotAngleVector)) * v;

            Vector3 floorDir = new Vector3(v.x / v.w, v.y / v.w, v.z / v.w);
            floorDir.Normalize();

            if (!Mathf.Approximately(Vector3.Dot(floorOrigin, floorDir), 1.0f))
                rotAngleVector *= -1.0f;

            var transformation = Matrix4x4.Rotate(Quaternion.Euler(rotAngleVector)) * Matrix4x4.Translate(centerOffset);

            TransformWallPairs(extrusionData.WallPosition, transformation);
            TransformWallPairs(extrusionData.DoorPosition, transformation);
            TransformWallPairs(extrusionData.WindowPosition, transformation);

            NodeModel node = UserData.CurrentNode;
            node.ExtrusionData = JsonConvert.SerializeObject(extrusionData);
            ExtrusionToAssets.ConvertExtrusionToAssets(node);
            var imageBytes = FloorImage.texture.EncodeToPNG();
            await UserData.CurrentNode.SetNewImage(imageBytes);

            aja.SendMessage("RoomScanComplete");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private static NewExtrusionData RoomPlanToExtrusionMapping(CapturedRoom capturedRoomData, float imageHeightInMeters, float imageWidthInMeters)
    {
        NewExtrusionData data = new NewExtrusionData { ImgHeight = imageHeightInMeters, ImgWidth = imageWidthInMeters };

        if (capturedRoomData.walls != null)
        {
            data.WallData = new List<Wall>();
            // Add walls to extrusion data
            foreach (var w in capturedRoomData.walls)
            {
                Wall wallData = GetWallData(w);
                if (wallData != null) data.WallData.Add(wallData);
            }
        }

        if (capturedRoomData.windows != null)
        {
            data.WindowData = new List<Wall>();
            // Add windows to extrusion data
            foreach (var w in capturedRoomData.windows)
            {
                Wall wallData = GetWallData(w);
                if (wallData != null) data.WindowData.Add(wallData);
            }
        }

        if (capturedRoomData.doors != null)
        {
            data.DoorData = new List<Wall>();
            // Add doors to extrusion data
            foreach (var door in capturedRoomData.doors)
            {
                Wall doorData = GetWallData(door);
                if (doorData != null) data.DoorData.Add(doorData);
            }
        }

        if (capturedRoomData.objects == null) return data;

        data.ApplianceData = new List<Appliance>();

        // Add objects to extrusion data
        foreach (var obj in capturedRoomData.objects)
        {
            Appliance applianceData = GetApplianceData(obj);
            data.ApplianceData.Add(applianceData);
        }

        return data;
    }

    private static Matrix4x4 GetDhMatrix(float[] matrixData)
    {
        Matrix4x4 matrix = new Matrix4x4();

        // Populate the matrix with the values from the flattened array
        matrix.SetColumn(0, new Vector4(matrixData[0], matrixData[1], matrixData[2], matrixData[3]));
        matrix.SetColumn(1, new Vector4(matrixData[4], matrixData[5], matrixData[6], matrixData[7]));
        matrix.SetColumn(2, new Vector4(matrixData[8], matrixData[9], matrixData[10], matrixData[11]));
        matrix.SetColumn(3, new Vector4(matrixData[12], matrixData[13], matrixData[14], matrixData[15]));

        return matrix;
    }

    private static Wall GetWallData(CapturedRoom.Surface wall)
    {
        var transform = GetDhMatrix(wall.transform);

        var widthWall = wall.dimensions[0];
        var depthWall = wall.dimensions[1];

        if (widthWall == 0 || depthWall == 0) return null;

        // Convert DH Transform to Unity Transform
        // Calculate wall start and end points, and wall height

        // Center of Wall Surface
        Vector3 wallPosition = transform.GetPosition();
        wallPosition = new Vector3(-wallPosition.x, wallPosition.y, wallPosition.z);

        Quaternion wallRotation = transform.rotation;
        wallRotation.ToAngleAxis(out float angleInDegrees, out Vector3 wallRotationAxis);
        var wallRot = Quaternion.AngleAxis(angleInDegrees, new Vector3(wallRotationAxis.x, -wallRotationAxis.y, wallRotationAxis.z));

        var startPoint = wallPosition + (wallRot * (Vector3.right * (widthWall / 2)));
        var endPoint = wallPosition + (wallRot * (Vector3.left * (widthWall / 2)));

        Bubbles_ME.Point start = new Bubbles_ME.Point(0, 0) { x = -startPoint.x, y = startPoint.z };
        Bubbles_ME.Point end = new Bubbles_ME.Point(0, 0) { x = -endPoint.x, y = endPoint.z };

        return new Wall
        {
            Points = new List<Bubbles_ME.Point>
            {
                start,
                end
            },
            Height = depthWall
        };
    }

    private static Appliance GetApplianceData(CapturedRoom.Object appliance)
    {
        var transform = GetDhMatrix(appliance.transform);

        // Convert DH Transform to Unity Transform
        Vector3 applianceLengths = new Vector3(appliance.dimensions[0], appliance.dimensions[1], appliance.dimensions[2]);

        // Center point of Object
        Vector3 applianceCenter = transform.GetPosition();
        applianceCenter = new Vector3(-applianceCenter.x, applianceCenter.y, applianceCenter.z);

        Quaternion rotation = transform.rotation;
        rotation.ToAngleAxis(out float angleInDegrees, out Vector3 objRotAxis);
        var rotOff = Quaternion.AngleAxis(angleInDegrees, new Vector3(objRotAxis.x, -objRotAxis.y, objRotAxis.z));

        // BL
        Vector3 corner1 = applianceCenter + (rotOff * (Vector3.left * (applianceLengths.x / 2) + Vector3.forward * (applianceLengths.z /2 )));
        // BR
        Vector3 corner2 = applianceCenter + (rotOff * (Vector3.right * (applianceLengths.x / 2) + Vector3.forward * (applianceLengths.z /2 )));
        // TL
        Vector3 corner3 = applianceCenter + (rotOff * (Vector3.left * (applianceLengths.x / 2) + Vector3.back * (applianceLengths.z /2 )));
        // TR
        Vector3 corner4 = applianceCenter + (rotOff * (Vector3.right * (applianceLengths.x / 2) + Vector3.back * (applianceLengths.z /2 )));

        Bubbles_ME.Point BL = new Bubbles_ME.Point(0, 0) { x = -corner1.x, y = corner1.z };
        Bubbles_ME.Point BR = new Bubbles_ME.Point(0, 0) { x = -corner2.x, y = corner2.z };
        Bubbles_ME.Point TL = new Bubbles_ME.Point(0, 0) { x = -corner3.x, y = corner3.z };
        Bubbles_ME.Point TR = new Bubbles_ME.Point(0, 0) { x = -corner4.x, y = corner4.z };

        return new Appliance
        {
            Name = appliance.categoryEnum.ToString(),
            Points = new List<Bubbles_ME.Point>{BL, BR, TL, TR },
            Height = applianceLengths.y
        };
    }

    private static Bubbles_ME.Extruded_Json NewToOldExtrusionDataMapper(NewExtrusionData extrusionData)
    {
        var extrusionDataReturn = new Bubbles_ME.Extruded_Json
        {
            ImgHeight = extrusionData.ImgHeight,
            ImgWidth = extrusionData.ImgWidth,
            Ext = false,
        };

        if (extrusionData.WallData != null)
        {
            extrusionDataReturn.WallPosition = new List<Bubbles_ME.WallPairs>();
            foreach (var wallPairs in extrusionData.WallData.Select(wall => new Bubbles_ME.WallPairs
            {
                WallPair = new Bubbles_ME.WallPair
                {
                    Points = wall.Points,
                    WallHeight = wall.Height
                }
            }))
            {
                extrusionDataReturn.WallPosition.Add(wallPairs);
            }
        }

        if (extrusionData.DoorData != null)
        {
            extrusionDataReturn.DoorPosition = new List<Bubbles_ME.WallPairs>();
            foreach (var doorPairs in extrusionData.DoorData.Select(door => new Bubbles_ME.WallPairs
            {
                WallPair = new Bubbles_ME.WallPair
                {
                    Points = door.Points,
                    WallHeight = door.Height
                }
            }))
            {
                extrusionDataReturn.DoorPosition.Add(doorPairs);
            }
        }

        if (extrusionData.WindowData == null) return extrusionDataReturn;

        extrusionDataReturn.WindowPosition = new List<Bubbles_ME.WallPairs>();
        foreach (var windowPairs in extrusionData.WindowData.Select(window => new Bubbles_ME.WallPairs
        {
            WallPair = new Bubbles_ME.WallPair
            {
                Points = window.Points,
                WallHeight = window.Height
            }
        }))
        {
            extrusionDataReturn.WindowPosition.Add(windowPairs);
        }

        return extrusionDataReturn;
    }

    private static void ParseEnumsInplace(CapturedRoom capturedRoomData)
    {
        if (capturedRoomData.windows != null)
        {
            for(int i = 0; i < capturedRoomData.windows.Length; ++i)
            {
                var surface = capturedRoomData.windows[i];
                
                var extractedVal = MonoTester.ExtractEnumString(surface.category.ToString());
                surface.categoryEnum = (CapturedRoom.Surface.Category)Enum.Parse(typeof(CapturedRoom.Surface.Category), extractedVal);
                surface.category = null;

                extractedVal = MonoTester.ExtractEnumString(surface.confidence.ToString());
                surface.confidenceEnum = (CapturedRoom.Confidence)Enum.Parse(typeof(CapturedRoom.Confidence), extractedVal);
                surface.confidence = null;

                capturedRoomData.windows[i] = surface;
            }
        }

        if (capturedRoomData.walls != null)
        {
            for(int i = 0; i < capturedRoomData.walls.Length; ++i)
            {
                var surface = capturedRoomData.walls[i];
                
                var extractedVal = MonoTester.ExtractEnumString(surface.category.ToString());
                surface.categoryEnum = (CapturedRoom.Surface.Category)Enum.Parse(typeof(CapturedRoom.Surface.Category), extractedVal);
                surface.category = null;

                extractedVal = MonoTester.ExtractEnumString(surface.confidence.ToString());
                surface.confidenceEnum = (CapturedRoom.Confidence)Enum.Parse(typeof(CapturedRoom.Confidence), extractedVal);
                surface.confidence = null;

                capturedRoomData.walls[i] = surface;
            }
        }

        if (capturedRoomData.doors != null)
        {
            for(int i = 0; i < capturedRoomData.doors.Length; ++i)
            {
                var surface = capturedRoomData.doors[i];
                
                var extractedVal = MonoTester.ExtractEnumString(surface.category.ToString());
                surface.categoryEnum = (CapturedRoom.Surface.Category)Enum.Parse(typeof(CapturedRoom.Surface.Category), extractedVal);
                surface.category = null;

                extractedVal = MonoTester.ExtractEnumString(surface.confidence.ToString());
                surface.confidenceEnum = (CapturedRoom.Confidence)Enum.Parse(typeof(CapturedRoom.Confidence), extractedVal);
                surface.confidence = null;

                capturedRoomData.doors[i] = surface;
            }
        }

        if (capturedRoomData.openings != null)
        {
            for(int i = 0; i < capturedRoomData.openings.Length; ++i)
            {
                var surface = capturedRoomData.openings[i];
                
                var extractedVal = MonoTester.ExtractEnumString(surface.category.ToString());
                surface.categoryEnum = (CapturedRoom.Surface.Category)Enum.Parse(typeof(CapturedRoom.Surface.Category), extractedVal);
                surface.category = null;

                extractedVal = MonoTester.ExtractEnumString(surface.confidence.ToString());
                surface.confidenceEnum = (CapturedRoom.Confidence)Enum.Parse(typeof(CapturedRoom.Confidence), extractedVal);
                surface.confidence = null;

                capturedRoomData.openings[i] = surface;
            }
        }

        if (capturedRoomData.objects != null)
        {
            for(int i = 0; i < capturedRoomData.objects.Length; ++i)
            {
                var surface = capturedRoomData.objects[i];
                
                var extractedVal = MonoTester.ExtractEnumString(surface.category.ToString());
                surface.categoryEnum = (CapturedRoom.Object.Category)Enum.Parse(typeof(CapturedRoom.Object.Category), extractedVal);
                surface.category = null;

                extractedVal = MonoTester.ExtractEnumString(surface.confidence.ToString());
                surface.confidenceEnum = (CapturedRoom.Confidence)Enum.Parse(typeof(CapturedRoom.Confidence), extractedVal);
                surface.confidence = null;

                capturedRoomData.objects[i] = surface;
            }
        }
    }
}
