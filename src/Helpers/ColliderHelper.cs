/*
 * Duplicates the collider on one GameObject onto another by adding a new collider component of the
 * same class and copying its shape settings. Box, capsule, sphere and mesh colliders are handled,
 * and for these the trigger flag and physics material are copied too. Any other collider class
 * logs a warning and yields null, as does a source with no collider.
 */
using UnityEngine;

namespace Helpers
{
    /// <summary>
    /// Copies colliders from one gameobject to another.  Only works for basic collider types
    /// </summary>
    public static class ColliderHelper
    {
        /// <summary>
        /// Copies the collider from the source onto the target gameobject.  This ONLY works for basic collider types (box, capsule, sphere, mesh)
        /// </summary>
        public static Collider CopyCollider(GameObject source, GameObject target)
        {
            // GetComponent returns the first collider found, so only one collider is copied even
            // if the source has several.
            Collider srcCol = source.GetComponent<Collider>();
            if (srcCol == null)
                return null;

            Collider newCol = null;
            if (srcCol is BoxCollider srcBoxCol)
            {
                // AddComponent always adds a new component, so a target that already has colliders
                // gains another one.
                BoxCollider destBoxCol = target.AddComponent<BoxCollider>();
                destBoxCol.center = srcBoxCol.center;
                destBoxCol.size = srcBoxCol.size;
                newCol = destBoxCol;
            }
            else if (srcCol is CapsuleCollider srcCapsuleCol)
            {
                CapsuleCollider destCapsuleCol = target.AddComponent<CapsuleCollider>();
                destCapsuleCol.center = srcCapsuleCol.center;
                destCapsuleCol.radius = srcCapsuleCol.radius;
                destCapsuleCol.height = srcCapsuleCol.height;
                destCapsuleCol.direction = srcCapsuleCol.direction;
                newCol = destCapsuleCol;
            }
            else if (srcCol is SphereCollider srcSphereCol)
            {
                SphereCollider destSphereCol = target.AddComponent<SphereCollider>();
                destSphereCol.center = srcSphereCol.center;
                destSphereCol.radius = srcSphereCol.radius;
                newCol = destSphereCol;
            }
            else if (srcCol is MeshCollider srcMeshCol)
            {
                MeshCollider destMeshCol = target.AddComponent<MeshCollider>();
                // The mesh asset is shared by reference rather than duplicated. Convex and cooking
                // options are copied so the new collider is built with the same settings.
                destMeshCol.sharedMesh = srcMeshCol.sharedMesh;
                destMeshCol.convex = srcMeshCol.convex;
                destMeshCol.cookingOptions = srcMeshCol.cookingOptions;
                newCol = destMeshCol;
            }
            else
            {
                Debug.LogWarning("Collider type not handled: " + srcCol.GetType().Name);
            }

            // Settings common to all Collider types are applied once here, whichever branch
            // produced the collider.
            if (newCol != null)
            {
                newCol.isTrigger = srcCol.isTrigger;
                newCol.material = srcCol.material;
            }

            return newCol;
        }
    }
}
