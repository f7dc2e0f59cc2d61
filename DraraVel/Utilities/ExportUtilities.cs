/*
 * Turns meshes into text in two formats: USDA, through ExportToUSDA and ConvertMeshToUSDA, and
 * OBJ, through GetMeshOBJ, the ExportObjectToOBJ overloads and ExportSceneToOBJ. The USDA path
 * mirrors positions, normals and rotations on the X axis before writing, and it formats numbers
 * with the invariant culture so the output does not depend on locale. The OBJ path bakes each
 * object's local-to-world matrix into its vertices and normals; for a whole scene it first merges
 * the visible meshes into one. OptimizeMesh stands apart from both and merges vertices that share
 * a position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text;
using System.Globalization;
using UnityEngine.SceneManagement;

namespace DraraVel.Utilities
{
    public class ExportUtilities
    {
        /// <summary>
        /// The header opens the Root and Floor prims but leaves Floor open. Each readable mesh is
        /// appended as a child of Floor, and the trailing text closes both prims. scaleMultiplier
        /// scales vertex positions and translations but not the Scale values.
        /// </summary>
        public static string ExportToUSDA(MeshObject[] sceneObjects, int scaleMultiplier = 1)
        {
            var USDA = new StringBuilder();

            USDA.Append(@"#usda 1.0
(
	customLayerData = {
		dictionary renderSettings = {
			float3 ""rtx:debugView:pixelDebug:textColor"" = (0, 1e18, 0)
			float3 ""rtx:fog:fogColor"" = (0.75, 0.75, 0.75)
			float3 ""rtx:post:backgroundZeroAlpha:backgroundDefaultColor"" = (0, 0, 0)
			float3 ""rtx:post:colorcorr:contrast"" = (1, 1, 1)
			float3 ""rtx:post:colorcorr:gain"" = (1, 1, 1)
			float3 ""rtx:post:colorcorr:gamma"" = (1, 1, 1)
			float3 ""rtx:post:colorcorr:offset"" = (0, 0, 0)
			float3 ""rtx:post:colorcorr:saturation"" = (1, 1, 1)
			float3 ""rtx:post:colorgrad:blackpoint"" = (0, 0, 0)
			float3 ""rtx:post:colorgrad:contrast"" = (1, 1, 1)
			float3 ""rtx:post:colorgrad:gain"" = (1, 1, 1)
			float3 ""rtx:post:colorgrad:gamma"" = (1, 1, 1)
			float3 ""rtx:post:colorgrad:lift"" = (0, 0, 0)
			float3 ""rtx:post:colorgrad:multiply"" = (1, 1, 1)
			float3 ""rtx:post:colorgrad:offset"" = (0, 0, 0)
			float3 ""rtx:post:colorgrad:whitepoint"" = (1, 1, 1)
			float3 ""rtx:post:lensDistortion:lensFocalLengthArray"" = (10, 30, 50)
			float3 ""rtx:post:lensFlares:anisoFlareFalloffX"" = (450, 475, 500)
			float3 ""rtx:post:lensFlares:anisoFlareFalloffY"" = (10, 10, 10)
			float3 ""rtx:post:lensFlares:cutoffPoint"" = (2, 2, 2)
			float3 ""rtx:post:lensFlares:haloFlareFalloff"" = (10, 10, 10)
			float3 ""rtx:post:lensFlares:haloFlareRadius"" = (75, 75, 75)
			float3 ""rtx:post:lensFlares:isotropicFlareFalloff"" = (50, 50, 50)
			float3 ""rtx:post:tonemap:whitepoint"" = (1, 1, 1)
			float3 ""rtx:raytracing:inscattering:singleScatteringAlbedo"" = (0.9, 0.9, 0.9)
			float3 ""rtx:raytracing:inscattering:transmittanceColor"" = (0.5, 0.5, 0.5)
			float3 ""rtx:sceneDb:ambientLightColor"" = (0.1, 0.1, 0.1)
		}
	}
	defaultPrim = ""Root""
	upAxis = ""Y""
)

def Xform ""Root""
{
	def DomeLight ""DomeLight"" (
		prepend apiSchemas = [""ShapingAPI""]
	)
	{
		float intensity = 1000
		float shaping:cone:angle = 180
		float shaping:cone:softness
		float shaping:focus
		color3f shaping:focusTint
		asset shaping:ies:file
		token texture:format = ""latlong""
		double3 xformOp:rotateXYZ = (270, 0, 0)
		double3 xformOp:scale = (1, 1, 1)
		double3 xformOp:translate = (0, 0, 0)
		uniform token[] xformOpOrder = [""xformOp:translate"", ""xformOp:rotateXYZ"", ""xformOp:scale""]
	}
	def Xform ""Floor""
	{
		token ui:displayGroup = ""Material Graphs""
		token ui:displayName = ""Floor""
		int ui:order = 1024
		float3 xformOp:rotateXYZ = (0, -0, 0)
		float3 xformOp:scale = (1, 1, 1)
		double3 xformOp:translate = (0, 0, 0)
		uniform token[] xformOpOrder = [""xformOp:translate"", ""xformOp:rotateXYZ"", ""xformOp:scale""]
");

            // Meshes whose IsReadable is false are skipped, both here and in ConvertMeshToUSDA.
            foreach (var mesh in sceneObjects)
            {
                if (mesh.IsReadable)
                    USDA.Append("\r\n" + ConvertMeshToUSDA(mesh, false, scaleMultiplier));
            }

            USDA.Append(@"
	}
}");
            return USDA.ToString();
        }

        public static string ConvertMeshToUSDA(MeshObject mesh, bool doubleSided = false, int scaleMultiplier = 1)
        {
            // Mirroring and the euler conversion run before the readability check. An unreadable
            // mesh still gets the empty string.
            var pos = MirrorVector(mesh.Position);
            var outString = "";
            var rot = MirrorRotation(mesh.Rotation);
            var euler = rot.eulerAngles;
            var useDoubleSided = doubleSided ? "1" : "0";

            if (!mesh.IsReadable)
                return outString;

            var indexCount = mesh.Triangles.Length;
            var triCount = indexCount / 3;
            var index = 0;

            // The four arrays are built side by side and each is closed with "]" after both loops.
            var facesCount = new StringBuilder("int[] faceVertexCounts = [");
            var faces = new StringBuilder("int[] faceVertexIndices = [");
            var points = new StringBuilder("point3f[] points = [");
            var normals = new StringBuilder("normal3f[] normals = [");

            // The loop is unrolled to two triangles per pass, and a comma follows each value
            // except the last. Trace for 6 indices: at index 0 it writes "3," and t0, t1, t2. At
            // index 3, the test 3+3<6 fails, so the second "3" gets no comma, then t3, t4, t5 are
            // written with no trailing comma. The result is counts [3,3] and six indices.
            for (index = 0; index < indexCount;)
            {
                facesCount.Append("3");
                if (index + 3 < indexCount)
                    facesCount.Append(",");

                faces.Append($"{mesh.Triangles[index]}");
                if (++index < indexCount)
                    faces.Append(",");
                else
                    break;

                faces.Append($"{mesh.Triangles[index]}");
                if (++index < indexCount)
                    faces.Append(",");
                else
                    break;

                faces.Append($"{mesh.Triangles[index]}");
                if (++index < indexCount)
                    faces.Append(",");
                else
                    break;

                facesCount.Append("3");
                if (index + 3 < indexCount)
                    facesCount.Append(",");

                faces.Append($"{mesh.Triangles[index]}");
                if (++index < indexCount)
                    faces.Append(",");
                else
                    break;

                faces.Append($"{mesh.Triangles[index]}");
                if (++index < indexCount)
                    faces.Append(",");
                else
                    break;

                faces.Append($"{mesh.Triangles[index]}");
                if (++index < indexCount)
                    faces.Append(",");
            }

            // This loop is unrolled to three vertices per pass with the same comma rule. Normals
            // is read at the same index as Vertices, so it must have at least VertexCount entries.
            for (index = 0; index < mesh.VertexCount; index++)
            {
                /* Setup Points. */

                Vector3 v = MirrorVector(mesh.Vertices[index]);
                // FormatVector prints "(x, y, z)" at full precision, which matches the USD tuple
                // syntax.
                points.Append(FormatVector(v * scaleMultiplier));

                /* Setup Normals. */
                Vector3 n = MirrorVector(mesh.Normals[index]);
                normals.Append(FormatVector(n));

                if (index + 1 < mesh.VertexCount)
                {
                    points.Append(",");
                    normals.Append(",");
                }
                else
                    break;

                v = MirrorVector(mesh.Vertices[++index]);
                points.Append(FormatVector(v * scaleMultiplier));

                n = MirrorVector(mesh.Normals[index]);
                normals.Append(FormatVector(n));

                if (index + 1 < mesh.VertexCount)
                {
                    points.Append(",");
                    normals.Append(",");
                }
                else
                    break;

                v = MirrorVector(mesh.Vertices[++index]);
                points.Append(FormatVector(v * scaleMultiplier));

                n = MirrorVector(mesh.Normals[index]);
                normals.Append(FormatVector(n));

                if (index + 1 < mesh.VertexCount)
                {
                    points.Append(",");
                    normals.Append(",");
                }
            }

            facesCount.Append("]");
            faces.Append("]");
            points.Append("]");
            normals.Append("]");

            // Doubled braces in the interpolated strings produce literal braces. Normals use
            // vertex interpolation, one per point. The transform ops apply translate, then rotate,
            // then scale, in the order xformOpOrder lists.
            outString = new StringBuilder($@"		def Mesh ""{mesh.Name}""
		{{
			uniform bool doubleSided = {useDoubleSided}
			" + string.Format("float3[] extent = [{0}, {1}]", FormatVector(mesh.MinBounds), FormatVector(mesh.MaxBounds)) + $@"
			{facesCount}
			{faces}
			{normals} (interpolation = ""vertex"")
			{points}
			" +
$@"bool singleSided = 0
			uniform token subdivisionScheme = ""none""
			double3 xformOp:rotateXYZ = {FormatVector(euler)}
			double3 xformOp:scale = {FormatVector(mesh.Scale)}
			double3 xformOp:translate = {FormatVector(pos * scaleMultiplier)}
			uniform token[] xformOpOrder = [""xformOp:translate"", ""xformOp:rotateXYZ"", ""xformOp:scale""]
		}}").ToString();

            return outString;
        }

        /// <summary>
        /// Negating X switches between Unity's left-handed axes and the right-handed Y-up axes
        /// declared in the header. Example: (1, 2, 3) becomes (-1, 2, 3).
        /// </summary>
        public static Vector3 MirrorVector(Vector3 inVector)
        {
            inVector.x = -inVector.x;
            return inVector;
        }

        /// <summary>
        /// The "R" format prints a float so that it parses back to the same value. The invariant
        /// culture keeps "." as the decimal separator on any locale.
        /// </summary>
        private static string FormatVector(Vector3 v)
        {
            return "(" + v.x.ToString("R", CultureInfo.InvariantCulture) + ", " +
                   v.y.ToString("R", CultureInfo.InvariantCulture) + ", " +
                   v.z.ToString("R", CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Negating the y and z components of a quaternion pairs with the X mirror of positions,
        /// so rotations stay consistent after the handedness flip.
        /// </summary>
        public static Quaternion MirrorRotation(Quaternion inQuat)
        {
            inQuat.y = -inQuat.y;
            inQuat.z = -inQuat.z;
            return inQuat;
        }

        /// <summary>
        /// Merges vertices that have equal positions and rewrites the triangles to the merged
        /// indices, which are numbered in order of first use. Example: triangles [0,1,2, 2,1,3],
        /// with vertex 3 at the same position as vertex 0, become [0,1,2, 2,1,0] over three
        /// vertices. Vector3 compares its components exactly when used as a dictionary key, so
        /// nearly equal positions stay separate. Only vertices and triangles are replaced; the mesh
        /// is changed in place and returned.
        /// </summary>
        public static Mesh OptimizeMesh(Mesh mesh)
        {
            Dictionary<Vector3, int> vertexIndices = new Dictionary<Vector3, int>();

            List<Vector3> points = new List<Vector3>();
            List<int> newVerts = new List<int>();
            List<int> newUVs = new List<int>();

            int s = 0;

            foreach (int index in mesh.triangles)
            {
                Vector3 vert = mesh.vertices[index];

                if (!vertexIndices.ContainsKey(vert))
                {
                    vertexIndices[vert] = s;
                    s++;
                }

                int n = index;
                // The key was added above if it was missing, so TryGetValue always finds it and
                // overwrites n.
                vertexIndices.TryGetValue(vert, out n);
                newVerts.Add(n);
            }

            // Triangles are set first because every new index is below the old vertex count, so
            // the assignment passes Unity's bounds check. The smaller vertex array set next still
            // covers every index.
            mesh.triangles = newVerts.ToArray();

            Vector3[] p = new Vector3[vertexIndices.Count];
            vertexIndices.Keys.CopyTo(p, 0);
            mesh.vertices = p;

            return mesh;
        }

        /// <summary>
        /// Rotates the point's offset from the pivot and adds the pivot back, so the pivot itself
        /// stays fixed.
        /// </summary>
        private static Vector3 RotateAroundPoint(Vector3 point, Vector3 pivot, Quaternion angle)
        {
            return angle * (point - pivot) + pivot;
        }

        private static Vector3 MultiplyVec3s(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
        }

        /// <summary>
        /// A null mesh is logged and returns "". When writePath is given, the text is also written
        /// to that path. A failed write is swallowed and the text is still returned.
        /// </summary>
        public static string ExportObjectToOBJ(string objName, Mesh objMesh, Matrix4x4 objTransform, string writePath = "")
        {
            if (objMesh == null)
            {
                Debug.Log("No object selected.");
                return ("");
            }

            string result = GetMeshOBJ(objName ?? "", objMesh, objTransform);

            if (!string.IsNullOrEmpty(writePath))
            {
                try
                {
                    using (StreamWriter objExportFile = new StreamWriter(writePath))
                    {
                        objExportFile.Write(result);
                    }

                    return result;
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /**
         * @brief    Exports the object as an individual.
         */
        public static string ExportObjectToOBJ(GameObject obj, int index, string writePath)
        {
            if (obj == null)
            {
                Debug.Log("No object selected.");
                return ("");
            }

            if (!obj.TryGetComponent(out MeshFilter meshFilter))
            {
                Debug.Log("No MeshFilter is found in selected GameObject.", obj);
                return ("");
            }

            if (meshFilter.sharedMesh == null)
            {
                Debug.Log("No mesh is found in selected GameObject.", obj);
                return ("");
            }

            // The group name is the object's name followed by index, so "Cube" with 2 gives
            // "Cube2". The world matrix puts the vertices in world space.
            return ExportObjectToOBJ($"{obj.name}{index}", meshFilter.sharedMesh, obj.transform.localToWorldMatrix, writePath);
        }

        /// <summary>
        /// Writes the v, vt and vn lines, then one "g" group per submesh, all under the same name.
        /// Both identity and an all-zero matrix (the default value) leave vertices and normals
        /// untransformed.
        /// </summary>
        public static string GetMeshOBJ(string name, Mesh mesh, Matrix4x4 objTransform)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (Vector3 vv in mesh.vertices)
            {
                Vector3 v = objTransform != Matrix4x4.identity && objTransform != default
                    ? objTransform.MultiplyPoint(vv)
                    : vv;

                stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}\n", v.x, v.y, v.z));
            }

            // mesh.uv holds Vector2 values, so converting each one to Vector3 writes z as 0.
            foreach (Vector3 v in mesh.uv)
                stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "vt {0} {1} {2}\n", v.x, v.y, v.z));

            foreach (Vector3 vv in mesh.normals)
            {
                // Normals go through the inverse transpose so they stay perpendicular to surfaces
                // under non-uniform scale, and are then renormalized.
                Vector3 v = objTransform != Matrix4x4.identity && objTransform != default
                    ? objTransform.inverse.transpose.MultiplyVector(vv).normalized
                    : vv;

                stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", v.x, v.y, v.z));
            }

            for (int material = 0; material < mesh.subMeshCount; material++)
            {
                stringBuilder.Append(string.Format("\ng {0}\n", name));
                int[] triangles = mesh.GetTriangles(material);

                for (int i = 0; i < triangles.Length; i += 3)
                {
                    // OBJ indices start at 1, so mesh indices 0, 1, 2 become "f 1/1 2/2 3/3". The
                    // same number serves as both vertex and texture index, and no normal index is
                    // written.
                    stringBuilder.Append(string.Format("f {0}/{0} {1}/{1} {2}/{2}\n", triangles[i] + 1, triangles[i + 1] + 1, triangles[i + 2] + 1));
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// FindObjectsOfType returns only active objects. With a path, every object goes through
        /// the per-object overload into "&lt;name&gt;-&lt;i&gt;&lt;ext&gt;" in the same folder; for
        /// example, "scene.obj" yields "scene-0.obj", "scene-1.obj". Objects without a mesh produce
        /// "" but still use up an index, and in this mode the method returns "". Without a path,
        /// visible renderers that have a MeshFilter are combined, and the OBJ text is returned
        /// rather than written.
        /// </summary>
        public static string ExportSceneToOBJ(string splitFileExportPath = "")
        {
            string result = "";

            GameObject[] allObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
            int i = 0;
            string exportNames = "";
            List<MeshFilter> combineMeshFilters = new List<MeshFilter>();

            foreach (GameObject obj in allObjects)
            {
                if (!string.IsNullOrEmpty(splitFileExportPath))
                {
                    //We are exporting this scene to OBJ as a series of files
                    FileInfo splitFilePath = new FileInfo(splitFileExportPath);

                    string fileName = Path.GetFileNameWithoutExtension(splitFileExportPath);
                    string fileExt = splitFilePath.Extension;
                    string exportPath = splitFilePath.Directory.FullName;

                    exportNames += ExportObjectToOBJ(obj, i, Path.Combine(exportPath, $"{fileName}-{i}{fileExt}"));
                    i++;
                }
                else
                {
                    if (obj.TryGetComponent(out MeshRenderer meshRenderer) &&
                        meshRenderer.isVisible &&
                        obj.TryGetComponent(out MeshFilter meshFilter))
                        combineMeshFilters.Add(meshFilter);
                }

            }

            //We are exporting the entire scene to a single OBJ file
            if (combineMeshFilters.Count > 0)
                result = ExportObjectToOBJ($"{SceneManager.GetActiveScene().name}-Mesh", CombineMesh(combineMeshFilters), Matrix4x4.identity, splitFileExportPath);

            return result;
        }

        /**
         * @brief    Combine all meshes in the list into one mesh. Indexes are in world space.
         */
        private static Mesh CombineMesh(List<MeshFilter> listMeshFilter)
        {
            // Each mesh keeps its object's local-to-world matrix, so the combined mesh is in world
            // space; that is why the caller passes identity. CombineMeshes merges submeshes by
            // default, so the OBJ gets a single group.
            CombineInstance[] combine = new CombineInstance[listMeshFilter.Count];

            for (int i = 0; i < listMeshFilter.Count; i++)
            {
                combine[i].mesh = listMeshFilter[i].sharedMesh;
                combine[i].transform = listMeshFilter[i].transform.localToWorldMatrix;
            }

            Mesh mesh = new Mesh();
            mesh.CombineMeshes(combine);

            return mesh;
        }


    }
}
