/*
 * Gathers the renderable meshes of walls, door and window casements, and asset-layer nodes into
 * MeshObject lists. ExportUtilities turns these lists, or the whole scene, into USDA or OBJ text.
 * GetSceneObjects merges the three gatherers in a fixed order: walls, then casements, then assets.
 * Each gatherer skips a child mesh if its object is named exactly Boolean, is inactive, has no
 * enabled MeshRenderer, or has no readable mesh. After the export, the progress bar popup is
 * hidden. RequestSaveAndShareExport then opens a save panel on standalone builds and in the
 * Windows editor. On other platforms it writes to persistent storage and opens the native share
 * sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Bubbles;
using Bubbles.Helpers;
using FendaTo.Framework;
using Layers;
using DraraVel;
using DraraVel.Context;
using DraraVel.Utilities;
using RestIntegration;
using SFB;
using UnityEngine;


public class SceneExport
{
    /// <summary>
    /// Builds OBJ text for the whole scene, passing an empty string argument. Unlike
    /// ExportSceneToExternalFormat, it starts the save step even when the text is empty.
    /// </summary>
    public static string ExportSceneToOBJ()
    {
        // Get mesh objects in scene
        List<MeshObject> sceneObjects = GetSceneObjects();

        // Use ODD Framework Export Utility To Create .obj
        string exportResult = ExportUtilities.ExportSceneToOBJ("");

        // cleanup UI
        BasicContext.SendMessageImmediate("HidePopup", "ProgressBar");

        // Save and share export
        RequestSaveAndShareExport(exportResult, "obj");

        return exportResult;
    }

    /// <summary>
    /// Format matching is case-insensitive through ToUpper, so usd or Obj also match. A null format
    /// throws at the first ToUpper. Any other format leaves the result empty: the progress bar is
    /// still hidden, but nothing is saved.
    /// </summary>
    public static async Task<string> ExportSceneToExternalFormat(string formatType = "USD")
    {
        string exportResult = "";
        if (formatType.ToUpper() == "USD")
        {
            // Get mesh objects in scene
            List<MeshObject> sceneObjects = GetSceneObjects();
            // Scene objects are gathered only for USD, because the OBJ route lets ExportUtilities
            // read the scene itself. The multiplier 100 is passed through unchanged.
            exportResult = await AsyncExportUSD(sceneObjects.ToArray(), 100);
        }
        else if (formatType.ToUpper() == "OBJ")
        {
            exportResult = await AsyncExportSceneOBJ();
        }

        // cleanup UI
        BasicContext.SendMessageImmediate("HidePopup", "ProgressBar");

        // save and share file
        if (!string.IsNullOrEmpty(exportResult))
        {
            // formatType is passed with its original casing. The save step lowercases it for the
            // file extension and uppercases it for the filter label.
            RequestSaveAndShareExport(exportResult, formatType);
        }

        return exportResult;
    }

    /// <summary>
    /// Synchronous form of the same USDA export.
    /// </summary>
    static string DoExport(MeshObject[] sceneObjects, int scaleMultiplier)
    {
        return ExportUtilities.ExportToUSDA(sceneObjects, scaleMultiplier);
    }

    /// <summary>
    /// Contains no await, so the export runs synchronously on the caller's thread and the returned
    /// task is already complete. The same holds for AsyncExportSceneOBJ.
    /// </summary>
    static async Task<string> AsyncExportUSD(MeshObject[] sceneObjects, int scaleMultiplier)
    {
        return ExportUtilities.ExportToUSDA(sceneObjects, scaleMultiplier);
    }

    static async Task<string> AsyncExportSceneOBJ()
    {
        return ExportUtilities.ExportSceneToOBJ("");
    }

    static void OnAsyncExportComplete(string eventFilter, object[] p)
    {
    }

    /// <summary>
    /// Each group numbers its names from zero on its own, so walls, casements and assets are told
    /// apart by name prefix rather than by a shared counter.
    /// </summary>
    static List<MeshObject> GetSceneObjects()
    {
        // Get scene wall objects
        List<MeshObject> wallObjects = GetWallObjects();

        // Get scene casement objects
        List<MeshObject> casementObjects = GetCasementObjects();

        // Get scene base assets (things like soffits)
        List<MeshObject> sceneBaseAssetObjects = GetBaseAssetObjects();

        // Combine all mesh objects
        List<MeshObject> sceneObjects = new List<MeshObject>();
        sceneObjects.AddRange(wallObjects);
        sceneObjects.AddRange(casementObjects);
        sceneObjects.AddRange(sceneBaseAssetObjects);
        return sceneObjects;
    }

    static List<MeshObject> GetWallObjects()
    {
        List<MeshObject> WallObjects = new List<MeshObject>();
        // Candidates come from wall controllers and are narrowed further to TemplateName Wall. A
        // node that is inactive in the hierarchy is dropped together with all its children.
        IEnumerable<BaseNodeController> nodes = BaseNodeController.GetBaseNodes<BaseWallController>();
        foreach (BaseNodeController node in nodes)
        {
            if (node.TemplateName != "Wall")
            {
                continue;
            }
            if (!node.gameObject.activeInHierarchy)
            {
                continue;
            }

            // Get node mesh and export data
            MeshFilter[] childMeshFilters = node.gameObject.GetComponentsInChildren<MeshFilter>();
            // GetComponentsInChildren also returns a MeshFilter on the node's own object, so a
            // mesh sitting directly on the wall node is exported too.
            if (childMeshFilters == null || childMeshFilters.Length == 0)
            {
                continue;
            }
            // An object named exactly Boolean is skipped here. A name that merely contains Boolean
            // is kept and later given unit scale.
            foreach (MeshFilter childMeshFilter in childMeshFilters)
            {
                // ignore boolean subtraction objects
                if (childMeshFilter.gameObject.name == "Boolean")
                {
                    continue;
                }

                // Don't export inactive objects or objects that have their renderer disabled
                if (!childMeshFilter.gameObject.activeInHierarchy)
                {
                    continue;
                }
                MeshRenderer mr = childMeshFilter.gameObject.GetComponent<MeshRenderer>();
                if (mr == null || !mr.enabled)
                {
                    continue;
                }

                // Mesh
                Mesh mesh = childMeshFilter.mesh;
                // Reading triangles, vertices and normals needs a readable mesh, so unreadable
                // meshes are left out.
                if (mesh == null || !mesh.isReadable)
                {
                    continue;
                }

                // Transform info
                Vector3 scale = node.transform.localScale;

                // prevent double scale applied to boolean subtraction objects
                if (childMeshFilter.gameObject.name.Contains("Boolean"))
                {
                    // Scale comes from the wall node rather than the child, while position and
                    // rotation are the child's world values. A child whose name contains Boolean,
                    // such as Boolean_1, gets unit scale instead.
                    scale = Vector3.one;
                }

                // Create mesh object
                MeshObject meshObject = new MeshObject(
                    string.Format("Wall_{0}", WallObjects.Count),
                    mesh.isReadable,
                    mesh.triangles,
                    mesh.vertexCount,
                    mesh.vertices,
                    mesh.normals,
                    mesh.bounds.min,
                    mesh.bounds.max,
                    childMeshFilter.transform.position,
                    childMeshFilter.transform.rotation,
                    scale);

                // Track
                WallObjects.Add(meshObject);
            }
        }

        // Names run Wall_0, Wall_1 and so on, using the count of meshes already added. Skipped
        // meshes leave no gaps, and one wall node can contribute several numbered entries.
        return WallObjects;
    }

    /// <summary>
    /// Adds one MeshObject for each qualifying child mesh of a casement piece to the caller's list,
    /// using the same filters as walls. Every child takes the piece's localScale. Names continue as
    /// Casement_N from the shared list's count, so numbering runs across all pieces and all door
    /// and window nodes.
    /// </summary>
    static void AddCasementObject(Transform casement, Vector3 position, List<MeshObject> CasementObjects)
    {
        // Get casement mesh and export data
        MeshFilter[] childMeshFilters = casement.GetComponentsInChildren<MeshFilter>();
        if (childMeshFilters == null || childMeshFilters.Length == 0)
        {
            return;
        }
        foreach (MeshFilter childMeshFilter in childMeshFilters)
        {
            // ignore boolean subtraction objects
            if (childMeshFilter.gameObject.name == "Boolean")
            {
                continue;
            }

            // Don't export inactive objects or objects that have their renderer disabled
            if (!childMeshFilter.gameObject.activeInHierarchy)
            {
                continue;
            }
            MeshRenderer mr = childMeshFilter.gameObject.GetComponent<MeshRenderer>();
            if (mr == null || !mr.enabled)
            {
                continue;
            }

            // Mesh
            Mesh mesh = childMeshFilter.mesh;
            if (mesh == null || !mesh.isReadable)
            {
                continue;
            }

            // Transform info
            Vector3 scale = casement.localScale;

            // Create mesh object
            MeshObject meshObject = new MeshObject(
                string.Format("Casement_{0}", CasementObjects.Count),
                mesh.isReadable,
                mesh.triangles,
                mesh.vertexCount,
                mesh.vertices,
                mesh.normals,
                mesh.bounds.min,
                mesh.bounds.max,
                childMeshFilter.transform.position,
                childMeshFilter.transform.rotation,
                scale);

            // Track
            CasementObjects.Add(meshObject);
        }
    }

    static List<MeshObject> GetCasementObjects()
    {
        List<MeshObject> CasementObjects = new List<MeshObject>();
        // Scans every base node and keeps active Door or Window controllers that have a Casement.
        // Up to eight pieces per node are added in a fixed order: top, bottom, left, right, then
        // the four corner caps. Pieces that are absent are skipped.
        IEnumerable<BaseNodeController> nodes = BaseNodeController.BaseNodes;
        foreach (BaseNodeController node in nodes)
        {
            // Grab anything that is Door or Window type
            if (node.ControllerType != "Door" && node.ControllerType != "Window")
            {
                continue;
            }

            // Only Export Customer Viewable Objects (Layers visible in 3DScene)
            if (!node.gameObject.activeInHierarchy)
            {
                continue;
            }

            // Query casement obj and pieces
            NodeCasement casementObj = node.Casement;
            if (casementObj == null)
            {
                continue;
            }
            if (casementObj.Top != null)
            {
                AddCasementObject(casementObj.Top, node.transform.position, CasementObjects);
            }
            if (casementObj.Bottom != null)
            {
                AddCasementObject(casementObj.Bottom, node.transform.position, CasementObjects);
            }
            if (casementObj.Left != null)
            {
                AddCasementObject(casementObj.Left, node.transform.position, CasementObjects);
            }
            if (casementObj.Right != null)
            {
                AddCasementObject(casementObj.Right, node.transform.position, CasementObjects);
            }
            if (casementObj.TopLeftCap != null)
            {
                AddCasementObject(casementObj.TopLeftCap, node.transform.position, CasementObjects);
            }
            if (casementObj.TopRightCap != null)
            {
                AddCasementObject(casementObj.TopRightCap, node.transform.position, CasementObjects);
            }
            if (casementObj.BottomLeftCap != null)
            {
                AddCasementObject(casementObj.BottomLeftCap, node.transform.position, CasementObjects);
            }
            if (casementObj.BottomRightCap != null)
            {
                AddCasementObject(casementObj.BottomRightCap, node.transform.position, CasementObjects);
            }
        }

        return CasementObjects;
    }

    /// <summary>
    /// Nodes come from the custom layer named Asset and are then filtered again on ControllerType
    /// Asset, so only nodes meeting both conditions are exported.
    /// </summary>
    static List<MeshObject> GetBaseAssetObjects()
    {
        // Get Asset layer nodes
        IEnumerable<BaseNodeController> baseNodes = Layer.GetNodesByLayer("Asset", Layer.LayerType.Custom);

        // Create list to track assets
        List<MeshObject> AssetObjects = new List<MeshObject>();

        // Loop all asset nodes and get their mesh scale and transforms
        foreach (var baseNode in baseNodes)
        {
            // Only Export Asset nodes
            if (baseNode.ControllerType != "Asset")
            {
                continue;
            }

            // Only Export Customer Viewable Objects (Layers visible in 3DScene)
            if (!baseNode.gameObject.activeInHierarchy)
            {
                continue;
            }

            // Get node mesh and export data
            MeshFilter[] childMeshFilters = baseNode.gameObject.GetComponentsInChildren<MeshFilter>();
            if (childMeshFilters == null || childMeshFilters.Length == 0)
            {
                continue;
            }
            foreach (MeshFilter childMeshFilter in childMeshFilters)
            {
                // ignore boolean subtraction objects
                if (childMeshFilter.gameObject.name == "Boolean")
                {
                    continue;
                }

                // Don't export inactive objects or objects that have their renderer disabled
                if (!childMeshFilter.gameObject.activeInHierarchy)
                {
                    continue;
                }
                MeshRenderer childRenderer = childMeshFilter.gameObject.GetComponent<MeshRenderer>();
                if (childRenderer == null || !childRenderer.enabled)
                {
                    continue;
                }

                // Mesh
                Mesh mesh = childMeshFilter.mesh;
                if (mesh == null || !mesh.isReadable)
                {
                    continue;
                }

                // Transform info
                Vector3 scale = childRenderer.transform.lossyScale;

                // prevent double scale applied to boolean subtraction objects
                if (childMeshFilter.gameObject.name.Contains("Boolean"))
                {
                    // Assets use the child renderer's world lossyScale, whereas walls and
                    // casements use the node's or piece's localScale. Names containing Boolean
                    // again fall back to unit scale.
                    scale = Vector3.one;
                }

                // Create mesh object
                MeshObject meshObject = new MeshObject(
                    string.Format("{0}_{1}", baseNode.TemplateName, AssetObjects.Count),
                    mesh.isReadable,
                    mesh.triangles,
                    mesh.vertexCount,
                    mesh.vertices,
                    mesh.normals,
                    mesh.bounds.min,
                    mesh.bounds.max,
                    childMeshFilter.transform.position,
                    childMeshFilter.transform.rotation,
                    scale);

                // Track
                AssetObjects.Add(meshObject);
            }
        }

        // Names join the node's TemplateName with the running count of all asset meshes. If two
        // meshes were added before, the next mesh from a node with TemplateName T becomes T_2.
        return AssetObjects;
    }

    /// <summary>
    /// On standalone builds and in the Windows editor, the text goes to a file the user picks.
    /// Elsewhere it is written to persistentDataPath under the current floor's title and then
    /// shared.
    /// </summary>
    public static void RequestSaveAndShareExport(string file, string extension = "usd")
    {
        // Get Export Name
        string exportName = UserData.CurrentFloorNode.Title;

        if (DeviceHelper.IsStandalone || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Query documents folder
            string folderPath = "";
            // The save panel opens in the user's Documents folder, suggests the floor title as the
            // file name, and offers filters for the export extension and for all files.
            folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            // define extension
            ExtensionFilter[] extensions = new ExtensionFilter[] {
                new ExtensionFilter (extension.ToUpper(), extension.ToLower()),
                new ExtensionFilter ("All Files", "*")
            };


            // Launch Native File Save Panel
            string path = StandaloneFileBrowser.SaveFilePanel("Save Scene Export",
                folderPath,
                exportName,
                extensions);

            // append missing extension
            if (!string.IsNullOrEmpty(path))
            {
                // Any dot anywhere in the returned path counts as an extension already present.
                // Otherwise the lowercase extension is appended, so plan becomes plan.usd.
                if (!path.Contains("."))
                {
                    path += "." + extension.ToLower();
                }
            }

            // Persist export
            long length = path.Length;
            // Only a non-empty path is written. File.WriteAllText replaces any existing file at
            // that path.
            if (length > 0)
            {
                File.WriteAllText(path, file);
            }
        }

        else
        {
            // Save export
            exportName = Application.persistentDataPath + "/" + exportName + "." + (extension ?? "usd").ToLower();
            // A null extension falls back to usd in this branch only. Because the name is the
            // floor title, a later export of the same floor with the same extension overwrites the
            // earlier file before sharing.
            File.WriteAllText(exportName, file);

            // Launch Native Share
            NativeShare nativeShare = new NativeShare();
            nativeShare.AddFile(exportName);
            // ResultCallback only logs the share outcome and target. Nothing is cleaned up after
            // sharing.
            nativeShare.SetCallback(new NativeShare.ShareResultCallback(ResultCallback));
            nativeShare.Share();
        }
    }

    public static void ResultCallback(NativeShare.ShareResult result, string shareTarget)
    {
        Debug.Log(string.Format("Export Share Result [{0}]", result));
        Debug.Log("Export Share Target [" + shareTarget + "]");
    }
}
