using System;
using System.Collections.Generic;
using Parabox.CSG;
using UnityEngine;



namespace DraraVel.Utilities
{
    public class CSGUtilities
    {

        /// <summary>
        /// Returns a hidden GameObject holding a mesh and materials built from the original at the
        /// world origin and unit scale. The cache is then given the original's position, scale and
        /// parent, and the original's transform is put back.
        /// </summary>
        public static GameObject CreateOriginalMeshCache(GameObject originalMesh)
        {
            // it is necessary to create a cache version of the original regardless, because when it made
            // the first time the CSG library changes its position back to 0,0,0 which messes up the positioning formula in
            // the boolean methods, therefore we do it here and return the cache

            var parent = originalMesh.transform.parent;
            // Detach first so localScale and position act in world space while the mesh is
            // captured.
            originalMesh.transform.parent = null;
            var originalScale = originalMesh.transform.localScale;
            var originalPos = originalMesh.transform.position;
            originalMesh.transform.localScale = Vector3.one;
            originalMesh.transform.position = Vector3.zero;
            // The Model is built while the original sits at the origin with unit scale, so the
            // cached mesh carries no offset or scale; these live on the cache's transform instead.
            var mesh = new Model(originalMesh);
            var cacheGameObject = new GameObject("Original_Mseh");
            var cachedMesh = cacheGameObject.AddComponent<MeshFilter>();
            var cachedRenderer = cacheGameObject.AddComponent<MeshRenderer>();
            cachedMesh.sharedMesh = mesh.mesh;
            cachedRenderer.sharedMaterials = mesh.materials.ToArray();
            // Only a holder for the mesh, so it is never drawn.
            cachedRenderer.enabled = false;
            originalMesh.transform.position = originalPos;
            originalMesh.transform.localScale = originalScale;
            // Position and scale are restored while unparented, so they are world values;
            // reparenting afterwards keeps that world placement.
            originalMesh.transform.parent = parent;
            cacheGameObject.transform.position = originalPos;
            cacheGameObject.transform.localScale = originalScale;
            cacheGameObject.transform.parent = parent;
            return cacheGameObject;
        }
        /// <summary>
        /// Generates a new Gameobject with a Subtracted mesh. only works with two objects at a time 
        /// </summary>
        public static GameObject DoBooleanSubtraction(GameObject OriginalObject, GameObject BooleanObject, GameObject composite = null,
            bool deleteOriginal = false)
        {
            // do the Boolean Operation
            Model result;
            // A passed composite is reused and its mesh and materials are overwritten; otherwise a
            // new object is made on each call.
            var composition = composite ?? new GameObject("BooleanComposit");
            var originalRotation = OriginalObject.transform.rotation;
            var bc = OriginalObject.transform.rotation;
            var originalParent = OriginalObject.transform.parent;
            var originalBooleanParent = BooleanObject.transform.parent;
            var originalParentRotation = originalParent != null ? originalParent.rotation : Quaternion.identity;

            // Temeraray fix to get rotation working
            // create a temp group object
            var originalParent2 = OriginalObject.transform.parent;
            // create temp
            var group = new GameObject("OperationParent");
            // Transfer the rotation to the group
            group.transform.rotation = OriginalObject.transform.rotation;
            group.transform.position = OriginalObject.transform.position;
            var originalPosition = OriginalObject.transform.position;
            // Set parent to group 
            OriginalObject.transform.parent = group.transform;
            BooleanObject.transform.parent = group.transform;

            if (originalParent2 != null) originalParent2.transform.rotation = Quaternion.identity;
            group.transform.rotation = Quaternion.identity;
            group.transform.position = Vector3.zero;

            // For some reason passing the gameobject in this is not reliable, it will return -Models 
            // that lack geometry so we always have to convert to CSG
            var originalCSGModel = new Model(OriginalObject);
            var booleanCSGModel = new Model(BooleanObject);

            // Safe to move back here because both Models are already built; this returns both
            // objects to where they stood in the world.
            group.transform.rotation = bc;
            group.transform.position = originalPosition;

            result = CSG.Subtract(originalCSGModel, booleanCSGModel);


            var resultFilter = composition.GetComponent<MeshFilter>();
            var resultRenderer = composition.GetComponent<MeshRenderer>();

            // Components are only added when no MeshFilter exists, so a passed composite must
            // carry both a MeshFilter and a MeshRenderer.
            if (resultFilter == null)
            {
                resultFilter = composition.AddComponent<MeshFilter>();
                resultRenderer = composition.AddComponent<MeshRenderer>();
            }

            resultFilter.sharedMesh = result.mesh;
            resultRenderer.sharedMaterials = result.materials.ToArray();

            if (originalParent != null)
            {
                composition.transform.parent = originalParent.transform;
  
                originalParent.transform.rotation = originalParentRotation;
            }
            OriginalObject.transform.parent = originalParent;
            BooleanObject.transform.parent = originalBooleanParent;
            // Set after reparenting, so this is a world position and the result lands where the
            // original stood.
            composition.transform.position = originalPosition;
            composition.transform.rotation = bc;

            // Both objects are reparented out first; destroying the group while they were still
            // under it would destroy them too.
            GameObject.DestroyImmediate(group);
            if (deleteOriginal)
            {
                // Destroy is deferred to the end of the frame, so the original is still in the
                // scene when this returns.
                GameObject.Destroy(OriginalObject);
            }
            return composition;
        }

        /// <summary>
        /// Generates a new Gameobject with a Subtracted mesh. Takes a collection of Objects for Subtraction 
        /// Will work with one but is slower than the one to one version above
        /// </summary>
        public static GameObject DoBooleanSubtraction(GameObject OriginalObject, GameObject[] BooleanObjects, GameObject composite = null,
            bool deleteOriginal = false)
        {
            // do the Boolean Operation
            Model result = null;
            var composition = composite ?? new GameObject("BooleanComposit");
            var originalRotation = OriginalObject.transform.rotation;
            var bc = OriginalObject.transform.rotation;
            var originalParent = OriginalObject.transform.parent;
            var originalParentRotation = originalParent != null ? originalParent.rotation : Quaternion.identity;
            // Keyed by object, so a duplicate in the array keeps a single entry and gets its
            // parent back once.
            var originalBooleanParents = new Dictionary<GameObject,Transform>();
            foreach (var gameObject in BooleanObjects)
            {
                originalBooleanParents[gameObject] = gameObject.transform.parent;
            }
            // Temeraray fix to get rotation working
            // create a temp group object
            var originalParent2 = OriginalObject.transform.parent;
            // create temp
            var group = new GameObject("OperationParent");
            // Transfer the rotation to the group
            group.transform.rotation = OriginalObject.transform.rotation;
            group.transform.position = OriginalObject.transform.position;
            var originalPosition = OriginalObject.transform.position;
            // Set parent to group 
            OriginalObject.transform.parent = group.transform;
            foreach (var gameObject in BooleanObjects)
            {
                gameObject.transform.parent = group.transform;
            }

            if (originalParent2 != null) originalParent2.transform.rotation = Quaternion.identity;
            group.transform.rotation = Quaternion.identity;
            group.transform.position = Vector3.zero;

            // For some reason passing the gameobject in this is not reliable, it will return -Models 
            // that lack geometry so we always have to convert to CSG
            var originalCSGModel = new Model(OriginalObject);
            
            // Subtractions chain as original − B0 − B1 − …. The array must hold at least one
            // object, since with none the result stays null.
            var index = 0;
            foreach (var gameObject in BooleanObjects)
            {
                var booleanCSGModel = new Model(gameObject);
                if (index == 0)
                {
                    result = CSG.Subtract(originalCSGModel, booleanCSGModel);
                }
                else
                {
                    result = CSG.Subtract(result, booleanCSGModel);
                }

                index++;
            }
            group.transform.rotation = bc;
            group.transform.position = originalPosition;
            var resultFilter = composition.GetComponent<MeshFilter>();
            var resultRenderer = composition.GetComponent<MeshRenderer>();

            if (resultFilter == null)
            {
                resultFilter = composition.AddComponent<MeshFilter>();
                resultRenderer = composition.AddComponent<MeshRenderer>();
            }

            resultFilter.sharedMesh = result.mesh;
            resultRenderer.sharedMaterials = result.materials.ToArray();

            if (originalParent != null)
            {
                composition.transform.parent = originalParent.transform;

                originalParent.transform.rotation = originalParentRotation;
            }
            OriginalObject.transform.parent = originalParent;
            foreach (var gameObject in BooleanObjects)
            {
                gameObject.transform.parent = originalBooleanParents[gameObject];
            }
            composition.transform.position = originalPosition;
            // As in the two-object overload, the world rotation is also reapplied to the result.
            composition.transform.rotation = bc;

            GameObject.DestroyImmediate(group);
            if (deleteOriginal)
            {
                GameObject.Destroy(OriginalObject);
            }
            return composition;
        }
    }
}
