/*
 * Turns an extrusion record of two-point wall, window and door segments into placeable scene
 * assets, either BaseNodeModel records tied to a floor or MENodeAsset records. Each segment
 * becomes a box centred on the midpoint of its points with X negated. Its length is the segment's
 * span, and its Y rotation follows the segment's direction, while windows and doors get fixed
 * sizes and heights. Walls are sorted into horizontal, vertical and other buckets, and each window
 * or door on a horizontal or vertical line calls MergeWalls to join the nearest wall pieces on
 * either side of it. ConvertExtrusionToAssets keeps its result in a static list until
 * SetExtrusionAssetToNull clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Bubbles_ME;
using RestIntegration;

namespace Extrusion_Raw2Type
{
    public class ExtrusionToAssets
    {
        /// <summary>
        /// Default heights and sizes in scene units. 2.7432 is the default wall height and 1.3716
        /// is half of it, so a default-height box centred at DefaultYPosition spans Y 0 to 2.7432.
        /// </summary>
        private static float DefaultYPosition = 1.3716f;
        private static float DefaultDoorYPosition = 1.051f;
        /// <summary>
        /// Serves three roles: the wall thickness, the span a segment must exceed to count as
        /// running along an axis, and the band within which MergeWalls treats pieces as lying on
        /// one line.
        /// </summary>
        private static float DefaultWallWidth = 0.1524f;
        private static float DefaultWindowDoorXScale = 1f;
        private static float DefaultWindowYScale = 1.5f;
        private static float DefaultDoorYScale = 2.04f;
        private static float DefaultYScale = 2.7432f;

        /// <summary>
        /// Holds the result of the last ConvertExtrusionToAssets call and is shared by every
        /// caller. It is null before the first call and after SetExtrusionAssetToNull.
        /// </summary>
        private static List<BaseNodeModel> Assets; 

        public static List<BaseNodeModel> GetExtrusionAssets()
        {
            return Assets;
        }

        public static void SetExtrusionAssetToNull()
        {
            Assets = null;
        }

        /// <summary>
        /// When no record is passed, floor.lineZJson is deserialized instead. floor must be
        /// non-null either way, because its id is always read, and the new list replaces any
        /// earlier one.
        /// </summary>
        public static void ConvertExtrusionToAssets(BaseNodeModel floor, Extruded_Json extrusion = null)
        {
            if (extrusion == null)
            {
                extrusion = JsonConvert.DeserializeObject<Extruded_Json>(floor.lineZJson);
            }
            Assets = ConvertExtrusionRecord(extrusion,  floor.id);
        }
        /// <summary>
        /// Builds a floor's assets in this order: windows and doors in input order, then
        /// horizontal, vertical and other walls. A null position list is skipped.
        /// </summary>
        public static List<BaseNodeModel> ConvertExtrusionRecord(Extruded_Json extrusion, string floorUuId)
        {
            List<BaseNodeModel> assets = new List<BaseNodeModel>();
            // Despite their names, these three lists are passed as assetsH, assetsV and assetsO,
            // so they collect horizontal, vertical and other walls. Windows and doors go straight
            // into assets.
            List<BaseNodeModel> wallAssets = new List<BaseNodeModel>();
            List<BaseNodeModel> windowAssets = new List<BaseNodeModel>();
            List<BaseNodeModel> doorAssets = new List<BaseNodeModel>();

            // Walls are converted first because MergeWalls only sees wall pieces already in the
            // buckets. A window processed before its walls would merge nothing.
            if (extrusion.WallPosition != null)
            {
                ConvertWallPairs(ref assets, ref wallAssets, ref windowAssets, ref doorAssets, extrusion.WallPosition,
                "Wall", floorUuId, extrusion.WallPosition.Count);
            }
            if (extrusion.WindowPosition != null)
            {
                ConvertWallPairs(ref assets, ref wallAssets, ref windowAssets, ref doorAssets, extrusion.WindowPosition,
                "Window", floorUuId, extrusion.WindowPosition.Count);
            }
            if (extrusion.DoorPosition != null)
            {
                ConvertWallPairs(ref assets, ref wallAssets, ref windowAssets, ref doorAssets, extrusion.DoorPosition,
                "Door", floorUuId, extrusion.DoorPosition.Count);
            }

            // The wall buckets are appended after the windows and doors, so any merges made during
            // the window and door passes already show in these pieces.
            foreach (BaseNodeModel area in wallAssets)
            {
                assets.Add(area);
            }
            foreach (BaseNodeModel area in windowAssets)
            {
                assets.Add(area);
            }
            foreach (BaseNodeModel area in doorAssets)
            {
                assets.Add(area);
            }
            return assets;
        }

        /// <summary>
        /// Converts each entry but reads only its first two points, so every WallPair needs at
        /// least two, and maxCount must not exceed pairsData.Count. The counter i restarts at 1 on
        /// each call, so each type gets its own "Wall 1", "Window 1" and so on.
        /// </summary>
        public static void ConvertWallPairs(ref List<BaseNodeModel> assets, ref List<BaseNodeModel> assetsH, ref List<BaseNodeModel> assetsV,
        ref List<BaseNodeModel> assetsO, List<WallPairs> pairsData, string type, string floorUuId, int maxCount)
        {
            BaseNodeModel asset;
            float xSub, scaleX, scaleY, scaleZ, positionX, positionY, positionZ;
            int max;

            int i = 1;
            string prefabName = type ?? "";

            for (int j = 0; j < maxCount; j++)
            {
                WallPairs data = pairsData[j];

                // Every piece starts as a post that is one wall thickness wide on both horizontal
                // axes, before the spans decide its length.
                xSub = 0;
                scaleX = DefaultWallWidth;
                scaleY = DefaultYScale;
                scaleZ = DefaultWallWidth;

                positionX = 0;
                positionY = DefaultYPosition;
                positionZ = 0;
                max = 0;
                bool maxX = false;
                bool maxZ = false;
                // max indexes the point with the smaller x, or the second point on a tie, so the
                // centre is that x plus half the span. For example, x values 6 and 2 give a span
                // of 4, a centre of 4 and a length of 4.
                xSub = Mathf.Abs(data.WallPair.Points[0].x - data.WallPair.Points[1].x);
                max = data.WallPair.Points[0].x < data.WallPair.Points[1].x ? 0 : 1;
                if (xSub != 0)
                {
                    positionX = xSub / 2 + data.WallPair.Points[max].x;
                    scaleX = xSub;
                    // A span no wider than the wall thickness is still used as the box size, but
                    // it does not count as running along x.
                    if (xSub > DefaultWallWidth) { maxX = true; }
                }
                else { positionX = data.WallPair.Points[0].x; }
                
                // The points' y values are used as scene Z, and the midpoint is found the same way
                // as for x.
                float zSub = Mathf.Abs(data.WallPair.Points[0].y - data.WallPair.Points[1].y);
                max = data.WallPair.Points[0].y < data.WallPair.Points[1].y ? 0 : 1;
                if (zSub != 0)
                {
                    positionZ = zSub / 2 + data.WallPair.Points[max].y;
                    // The length comes from the z span only when the x span is no more than the
                    // wall thickness. A diagonal gets its full diagonal length below.
                    if (scaleX <= DefaultWallWidth) { scaleX = zSub; }
                    if (zSub > DefaultWallWidth) { maxZ = true; }
                }
                else { positionZ = data.WallPair.Points[0].y; }
                // Example: points (0,0) and (3,4) give spans 3 and 4, a centre of (1.5, 2) and a
                // length of 5.
                if (maxX && maxZ) { scaleX = Mathf.Sqrt(xSub * xSub + zSub * zSub); }


                // Atan2 uses the spans, with the x span negated when both coordinates change in the
                // same direction, so the angle lies between -90 and 90 degrees before the 90-degree
                // offset. A line running along x gives 180 degrees, one along z gives 90, and a 3-4
                // diagonal gives about 126.9 or 53.1 depending on its slope.
                float slope = (data.WallPair.Points[0].x - data.WallPair.Points[1].x) * (data.WallPair.Points[0].y - data.WallPair.Points[1].y);
                float rotY = Mathf.Atan2(slope > 0 ? -xSub : xSub, zSub) * 180 / Mathf.PI + 90;
                Quaternion rotation = Quaternion.Euler(0, rotY,0);
                
                // X is negated here, and the Point3 and Point4 wrappers round position, rotation
                // and scale to six significant digits before they reach the record.
                Point3 titlePos = new Point3(-positionX, positionY, positionZ);
                Point4 titleRot = new Point4(rotation.x,rotation.y,rotation.z,rotation.w);
                Point3 titleScale = new Point3(scaleX,scaleY,scaleZ);

                // Windows and doors keep the position and rotation taken from their points but get
                // a fixed size: 1 unit wide, 1.5 tall for windows or 2.04 for doors, and one wall
                // thickness deep. Doors sit at Y 1.051 and windows at 1.3716.
                if(type != "Wall")
                {
                    float newScaleY = type == "Window" ? DefaultWindowYScale : DefaultDoorYScale;
                    titleScale = new Point3(DefaultWindowDoorXScale, newScaleY, DefaultWallWidth);
                    titlePos.y = type == "Door" ? DefaultDoorYPosition : DefaultYPosition;
                }

                // The record is parented to the floor through both floorId and parentUuId, and it
                // gets a fresh id and sync timestamp from Encode.
                asset = new BaseNodeModel
                {
                    name = string.Format("{0} {1}", type, i++),                              
                    
                    PositionX = titlePos.x,
                    PositionY = titlePos.y,
                    PositionZ = titlePos.z,
                    RotationX =  titleRot.x,
                    RotationY =  titleRot.y,
                    RotationZ =  titleRot.z,
                    RotationW =  titleRot.w,
                    ScaleX = titleScale.x,
                    ScaleY = titleScale.y,
                    ScaleZ = titleScale.z,
                    prefabName = prefabName,
                    id = Encode.GetNewUUID(),
                    floorId = floorUuId,
                    type = "Asset",
                    lastSync = Encode.GetUTCTimeStamp(),
                    parentUuId = floorUuId,
                    parentType = "Floor",
                    isLocal = true,

                };
                // A span over the wall thickness on x only makes a piece horizontal, and on z only
                // makes it vertical. Anything else, diagonal or shorter than the thickness both
                // ways, goes to the other bucket. Walls are stored in their bucket, while a window
                // or door is kept in assets and then merges the walls on its line.
                if (maxX && !maxZ)
                {
                    if (type == "Wall"){
                        assetsH.Add(asset);
                    }
                    else
                    {
                        assets.Add(asset);
                        MergeWalls(ref assetsH, asset, maxX, maxZ);
                    }
                        
                }
                else if (!maxX && maxZ)
                {
                    if (type == "Wall"){
                        assetsV.Add(asset);
                    }
                    else
                    {
                        assets.Add(asset);
                        MergeWalls(ref assetsV, asset, maxX, maxZ);
                    }
                }
                else
                {
                    if (type == "Wall"){
                        assetsO.Add(asset);
                    }
                    else
                    {
                        // Windows and doors in the other bucket trigger no merge.
                        assets.Add(asset);
                    }
                }
            }
        }
        /// <summary>
        /// This function checks if walls can be merged together
        /// It finds the nearest wall pieces on either side of the asset along the same line
        /// and merges them into a single piece
        /// </summary>
        public static void MergeWalls(ref List<BaseNodeModel> wallAssets, BaseNodeModel asset, bool horizontal, bool vertical)
        {
            // prevAsset and next end up as the nearest same-line pieces on the lower and higher
            // side of asset, and minPrev and minNext hold their distances. If either side has no
            // piece, nothing is merged.
            List<BaseNodeModel> prev = new List<BaseNodeModel>();
            BaseNodeModel next = null;
            BaseNodeModel prevAsset = null;
            float max = 0;
            float dist = 0;
            float minPrev = 0;
            float minNext = 0;
            for (int i = 0; i < wallAssets.Count; i++)
            {
                BaseNodeModel loopAsset = wallAssets[i];
                // Horizontal case: a piece is on the same line when its Z is strictly within one
                // wall thickness of the asset's Z. For example, a piece at Z 2.0 matches a window
                // at 2.1, because the band runs from 1.8476 to 2.1524.
                if (horizontal && !vertical)
                {
                    float min = loopAsset.PositionZ - DefaultWallWidth;
                    max = loopAsset.PositionZ + DefaultWallWidth;
                    if (min < asset.PositionZ && max > asset.PositionZ)
                    {
                        prev.Add(loopAsset);
                        // A piece whose X equals the asset's counts as the lower side.
                        if (loopAsset.PositionX > asset.PositionX)
                        {
                            if (next == null)
                            {
                                next = loopAsset;
                                minNext = Mathf.Abs(next.PositionX - asset.PositionX);
                            }
                            else
                            {
                                dist = Mathf.Abs(loopAsset.PositionX - asset.PositionX);
                                if (dist < minNext)
                                {
                                    next = loopAsset;
                                    minNext = dist;
                                }
                            }
                        }
                        else
                        {
                            if (prevAsset == null)
                            {
                                prevAsset = loopAsset;
                                minPrev = Mathf.Abs(prevAsset.PositionX - asset.PositionX);
                            }
                            else
                            {
                                dist = Mathf.Abs(loopAsset.PositionX - asset.PositionX);
                                if (dist < minPrev)
                                {
                                    prevAsset = loopAsset;
                                    minPrev = dist;
                                }
                            }
                        }
                    }
                    // This check runs inside the loop but only on the last piece, so a merge
                    // happens once every piece has been seen. Both outer ends go into
                    // next; for example, next spanning 4 to 6 and prev spanning 0 to 2 become a
                    // single piece centred at 3 with length 6.
                    if (i == wallAssets.Count - 1 && next != null && prevAsset != null)
                    {
                        dist = (next.PositionX + (next.ScaleX / 2)) - (prevAsset.PositionX - (prevAsset.ScaleX / 2));
                        float avg = (next.PositionX + (next.ScaleX / 2)) + (prevAsset.PositionX - (prevAsset.ScaleX / 2));
                        // next is changed in place, so the bucket keeps the merged piece and only
                        // prevAsset is removed.
                        next.PositionX = avg / 2;
                        next.ScaleX = dist;
                        wallAssets.Remove(prevAsset);
                    }
                }
                else if (!horizontal)
                {
                    // Vertical case: the same search with X and Z swapped. Length is still read
                    // from ScaleX, because vertical pieces store their z span there.
                    if (vertical)
                    {
                        float min = loopAsset.PositionX - DefaultWallWidth;
                        max = loopAsset.PositionX + DefaultWallWidth;
                        if (min < asset.PositionX && max > asset.PositionX)
                        {
                            prev.Add(loopAsset);
                            if (loopAsset.PositionZ > asset.PositionZ)
                            {
                                if (next == null)
                                {
                                    next = loopAsset;
                                    minNext = Mathf.Abs(next.PositionZ - asset.PositionZ);
                                }
                                else
                                {
                                    dist = Mathf.Abs(loopAsset.PositionZ - asset.PositionZ);
                                    if (dist < minNext)
                                    {
                                        next = loopAsset;
                                        minNext = dist;
                                    }
                                }
                            }
                            else
                            {
                                if (prevAsset == null)
                                {
                                    prevAsset = loopAsset;
                                    minPrev = Mathf.Abs(prevAsset.PositionZ - asset.PositionZ);
                                }
                                else
                                {
                                    dist = Mathf.Abs(loopAsset.PositionZ - asset.PositionZ);
                                    if (dist < minPrev)
                                    {
                                        prevAsset = loopAsset;
                                        minPrev = dist;
                                    }
                                }
                            }
                        }
                        if (i == wallAssets.Count - 1 && next != null && prevAsset != null)
                        {
                            // The merged piece runs from prevAsset's lower Z end to next's upper Z
                            // end.
                            dist = (next.PositionZ + (next.ScaleX / 2)) - (prevAsset.PositionZ - (prevAsset.ScaleX / 2));
                            float avg = (next.PositionZ + (next.ScaleX / 2)) + (prevAsset.PositionZ - (prevAsset.ScaleX / 2));
                            next.PositionZ = avg / 2;
                            next.ScaleX = dist;
                            wallAssets.Remove(prevAsset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same conversion for MENodeAsset records, without floor ids. All three
        /// position lists must be non-null, because their Count is read directly. The output order
        /// is windows, doors, then horizontal, vertical and other walls.
        /// </summary>
        public static List<MENodeAsset> ConvertExtrusion(Extruded_Json extrusion)
        {
            List<MENodeAsset> assets = new List<MENodeAsset>();
            List<MENodeAsset> wallAssets = new List<MENodeAsset>();
            List<MENodeAsset> windowAssets = new List<MENodeAsset>();
            List<MENodeAsset> doorAssets = new List<MENodeAsset>();


            // Walls go first so that the window and door merges can see them.
            ConvertWallPairs(ref assets, ref wallAssets, ref windowAssets, ref doorAssets, extrusion.WallPosition
                , "Wall", extrusion.WallPosition.Count);
            ConvertWallPairs(ref assets, ref wallAssets, ref windowAssets, ref doorAssets, extrusion.WindowPosition,
                "Window", extrusion.WindowPosition.Count);
            ConvertWallPairs(ref assets, ref wallAssets, ref windowAssets, ref doorAssets, extrusion.DoorPosition,
                "Door", extrusion.DoorPosition.Count);

            foreach (MENodeAsset area in wallAssets)
            {
                assets.Add(area);
            }
            foreach (MENodeAsset area in windowAssets)
            {
                assets.Add(area);
            }
            foreach (MENodeAsset area in doorAssets)
            {
                assets.Add(area);
            }
            return assets;
        }

        /// <summary>
        /// As in the BaseNodeModel overload, a piece that runs along both axes gets the true
        /// diagonal length here. Position X is negated when the record is built instead of through
        /// Point3, so nothing is rounded.
        /// </summary>
        public static void ConvertWallPairs(ref List<MENodeAsset> assets, ref List<MENodeAsset> assetsH, ref List<MENodeAsset> assetsV,
        ref List<MENodeAsset> assetsO, List<WallPairs> pairsData, string type, int maxCount)
        {
            MENodeAsset asset;
            float xSub, scaleX, scaleY, scaleZ, positionX, positionY, positionZ;
            int max;

            int i = 1;
            string prefabName = type ?? "";

            for (int j = 0; j < maxCount; j++)
            {
                WallPairs data = pairsData[j];

                xSub = 0;
                scaleX = DefaultWallWidth;
                scaleY = DefaultYScale;
                scaleZ = DefaultWallWidth;

                positionX = 0;
                positionY = DefaultYPosition;
                positionZ = 0;
                max = 0;
                bool maxX = false;
                bool maxZ = false;
                // The centre and length are found exactly as in the BaseNodeModel overload,
                // including the tie rule that picks the second point.
                xSub = Mathf.Abs(data.WallPair.Points[0].x - data.WallPair.Points[1].x);
                max = data.WallPair.Points[0].x < data.WallPair.Points[1].x ? 0 : 1;
                if (xSub != 0)
                {
                    positionX = xSub / 2 + data.WallPair.Points[max].x;
                    scaleX = xSub;
                    if (xSub > DefaultWallWidth) { maxX = true; }
                }
                else { positionX = data.WallPair.Points[0].x; }

                float zSub = Mathf.Abs(data.WallPair.Points[0].y - data.WallPair.Points[1].y);
                max = data.WallPair.Points[0].y < data.WallPair.Points[1].y ? 0 : 1;
                if (zSub != 0)
                {
                    positionZ = zSub / 2 + data.WallPair.Points[max].y;
                    if (scaleX <= DefaultWallWidth) { scaleX = zSub; }
                    if (zSub > DefaultWallWidth) { maxZ = true; }
                }
                else { positionZ = data.WallPair.Points[0].y; }

                if (maxX)
                {
                    if (maxZ)
                    {
                        float x = xSub * xSub;
                        float z = zSub * zSub;
                        scaleX = Mathf.Sqrt(x + z);
                    }
                }
                // The x span is negated for the angle when both coordinates change in the same direction.
                if ((data.WallPair.Points[0].x - data.WallPair.Points[1].x) * (data.WallPair.Points[0].y - data.WallPair.Points[1].y) > 0) { xSub = -xSub; }

                // xSub is negated only after scaleX has been taken from it, so the length keeps
                // the positive span. A run along x gives 180 degrees and a run along z gives 90.
                float rotY = Mathf.Atan2(xSub, zSub) * 180 / Mathf.PI + 90;

                Quaternion rotation = Quaternion.Euler(0, rotY, 0);
                // Windows and doors replace the computed size and height with fixed values, as in
                // the other overload.
                if (type != "Wall")
                {
                    scaleX = DefaultWindowDoorXScale;
                    scaleY = type == "Window" ? DefaultWindowYScale : DefaultDoorYScale;
                    scaleZ = DefaultWallWidth;
                    positionY = type == "Door" ? DefaultDoorYPosition : DefaultYPosition;
                }

                // Unlike the BaseNodeModel path, this record sets no id, floor, parent or sync
                // fields.
                asset = new MENodeAsset
                {
                    Title = string.Format("{0} {1}",type, i++),
                    PositionX = -positionX,
                    PositionY = positionY,
                    PositionZ = positionZ,
                    PrefabName = prefabName,
                    RotationX = rotation.x,
                    RotationY = rotation.y,
                    RotationZ = rotation.z,
                    RotationW = rotation.w,
                    ScaleX = scaleX,
                    ScaleY = scaleY,
                    ScaleZ = scaleZ
                };
                // Uses the same bucketing and merge rules as the BaseNodeModel overload.
                if (maxX && !maxZ)
                {
                    if (type == "Wall")
                    {
                        assetsH.Add(asset);
                    }
                    else
                    {
                        assets.Add(asset);
                        MergeWalls(ref assetsH, asset, maxX, maxZ);
                    }
                }
                else if (!maxX && maxZ)
                {
                    if (type == "Wall")
                    {
                        assetsV.Add(asset);
                    }
                    else
                    {
                        assets.Add(asset);
                        MergeWalls(ref assetsV, asset, maxX, maxZ);
                    }
                }
                else
                {
                    if (type == "Wall")
                    {
                        assetsO.Add(asset);
                    }
                    else
                    {
                        assets.Add(asset);
                    }
                }
            }
        }
        /// <summary>
        /// This function checks if walls can be merged together
        /// It finds the nearest wall pieces on either side of the asset along the same line
        /// and merges them into a single piece
        /// </summary>
        public static void MergeWalls(ref List<MENodeAsset> wallAssets, MENodeAsset asset, bool horizontal, bool vertical)
        {
            // Performs the same nearest-piece search and merge as the BaseNodeModel overload, on
            // MENodeAsset positions.
            List<MENodeAsset> prev = new List<MENodeAsset>();
            MENodeAsset next = null;
            MENodeAsset prevAsset = null;
            float max = 0;
            float dist = 0;
            float minPrev = 0;
            float minNext = 0;
            for (int i = 0; i < wallAssets.Count; i++)
            {
                MENodeAsset loopAsset = wallAssets[i];
                if (horizontal && !vertical)
                {
                    float min = loopAsset.PositionZ - DefaultWallWidth;
                    max = loopAsset.PositionZ + DefaultWallWidth;
                    if (min < asset.PositionZ && max > asset.PositionZ)
                    {
                        prev.Add(loopAsset);
                        if (loopAsset.PositionX > asset.PositionX)
                        {
                            if (next == null)
                            {
                                next = loopAsset;
                                minNext = Mathf.Abs(next.PositionX - asset.PositionX);
                            }
                            else
                            {
                                dist = Mathf.Abs(loopAsset.PositionX - asset.PositionX);
                                if (dist < minNext)
                                {
                                    next = loopAsset;
                                    minNext = dist;
                                }
                            }
                        }
                        else
                        {
                            if (prevAsset == null)
                            {
                                prevAsset = loopAsset;
                                minPrev = Mathf.Abs(prevAsset.PositionX - asset.PositionX);
                            }
                            else
                            {
                                dist = Mathf.Abs(loopAsset.PositionX - asset.PositionX);
                                if (dist < minPrev)
                                {
                                    prevAsset = loopAsset;
                                    minPrev = dist;
                                }
                            }
                        }
                    }
                    // As in the other overload, the merge runs only after the last piece has been
                    // seen. next is widened in place and prevAsset is removed.
                    if (i == wallAssets.Count - 1 && next != null && prevAsset != null)
                    {
                        dist = (next.PositionX + (next.ScaleX / 2)) - (prevAsset.PositionX - (prevAsset.ScaleX / 2));
                        float avg = (next.PositionX + (next.ScaleX / 2)) + (prevAsset.PositionX - (prevAsset.ScaleX / 2));
                        next.PositionX = avg / 2;
                        next.ScaleX = dist;
                        wallAssets.Remove(prevAsset);
                    }
                }
                else if (!horizontal)
                {
                    if (vertical)
                    {
                        float min = loopAsset.PositionX - DefaultWallWidth;
                        max = loopAsset.PositionX + DefaultWallWidth;
                        if (min < asset.PositionX && max > asset.PositionX)
                        {
                            prev.Add(loopAsset);
                            if (loopAsset.PositionZ > asset.PositionZ)
                            {
                                if (next == null)
                                {
                                    next = loopAsset;
                                    minNext = Mathf.Abs(next.PositionZ - asset.PositionZ);
                                }
                                else
                                {
                                    dist = Mathf.Abs(loopAsset.PositionZ - asset.PositionZ);
                                    if (dist < minNext)
                                    {
                                        next = loopAsset;
                                        minNext = dist;
                                    }
                                }
                            }
                            else
                            {
                                if (prevAsset == null)
                                {
                                    prevAsset = loopAsset;
                                    minPrev = Mathf.Abs(prevAsset.PositionZ - asset.PositionZ);
                                }
                                else
                                {
                                    dist = Mathf.Abs(loopAsset.PositionZ - asset.PositionZ);
                                    if (dist < minPrev)
                                    {
                                        prevAsset = loopAsset;
                                        minPrev = dist;
                                    }
                                }
                            }
                        }
                        // For vertical pieces, the merged piece runs from prevAsset's lower Z end
                        // to next's upper Z end.
                        if (i == wallAssets.Count - 1 && next != null && prevAsset != null)
                        {
                            dist = (next.PositionZ + (next.ScaleX / 2)) - (prevAsset.PositionZ - (prevAsset.ScaleX / 2));
                            float avg = (next.PositionZ + (next.ScaleX / 2)) + (prevAsset.PositionZ - (prevAsset.ScaleX / 2));
                            next.PositionZ = avg / 2;
                            next.ScaleX = dist;
                            wallAssets.Remove(prevAsset);
                        }
                    }
                }
            }
        }
    }
}
