using UnityEngine;
using DungeonTiles;
using Encounters;
using GameEntities;
using Managers;
using Visual.DungeonTileVisual;

namespace Sprouts
{
    /// <summary>
    /// Builds the translucent ghost preview of a planted sprout: the species's own
    /// authored stage model, stripped down to its meshes and rendered with a shared
    /// ghost material.
    /// </summary>
    public static class SproutGhost
    {
        /// <summary>
        /// Returns a child of <paramref name="parent"/> presenting the species's full-grown
        /// model translucently with parent-local placement, or null when the species
        /// model cannot be found. The caller owns the returned object's lifetime.
        /// </summary>
        public static GameObject Create(Transform parent, GameObject sproutEntityPrefab, int maxStage, Material ghostMaterial)
        {
            // Any missing input yields no ghost rather than a partial one, so callers must handle
            // null.
            if (parent == null || sproutEntityPrefab == null || ghostMaterial == null) return null;

            // The species's model is whatever the dungeon tileset maps its game entity id
            // to, so the preview shows the model the sprout will grow into rather than a
            // guessed resource path.
            if (!sproutEntityPrefab.TryGetComponent<GameEntity>(out var species)) return null;

            // Either the builder or its tileset may be absent; both fall through to a null model
            // and no ghost.
            var tileSet = GlobalManager.DungeonTileBuilder == null ? null : GlobalManager.DungeonTileBuilder.DungeonTileset;
            var modelPrefab = tileSet == null ? null : tileSet.GetPrefabByType(species.ID);
            if (modelPrefab == null) return null;

            var model = modelPrefab.transform;
            var growth = sproutEntityPrefab.GetComponentInChildren<SproutGrowthVisual>(true);
            // Falls back to the default prefix when the species prefab carries no growth visual.
            string prefix = growth != null ? growth.StageModelPrefix : "Stage_";

            // Picks the model for maxStage, so past the last authored rung this is still the
            // highest authored model.
            Transform stageModel = SproutGrowthVisual.FindStageModel(model, prefix, maxStage);
            // Stays -1 when the model has no stage children, which makes StageScale use the plain
            // stage scale.
            int lastModelStage = -1;
            foreach (var kv in SproutGrowthVisual.EnumerateStageModels(model, prefix))
                lastModelStage = Mathf.Max(lastModelStage, kv.Model);

            // The full-grown sprout's scale, relative to the prefab's own scale: the ghost
            // always looks like the plant at the end of its growth. Growth beyond the
            // authored rungs still reads, just slightly.
            float overgrow = growth != null ? growth.StageScale(maxStage, maxStage, lastModelStage) : 1f;
            var ghost = new GameObject("SproutGhost");
            ghost.layer = parent.gameObject.layer;
            ghost.transform.SetParent(parent, false);
            // Combines the entity prefab's scale with the model's own root scale, since the meshes
            // are copied relative to that root.
            ghost.transform.localScale = Vector3.Scale(sproutEntityPrefab.transform.localScale, model.localScale) * overgrow;

            // Mesh placements are taken relative to the model root, so the ghost reproduces the
            // layout whatever the prefab asset's own root transform is.
            Matrix4x4 placement = model.worldToLocalMatrix;
            // With a stage model only its meshes are copied; without one every mesh in the model
            // is a candidate.
            var renderers = (stageModel != null ? stageModel : model).GetComponentsInChildren<MeshRenderer>(true);
            foreach (var meshRenderer in renderers)
            {
                if (!IsShown(meshRenderer.transform, model, prefix, stageModel)) continue;
                if (meshRenderer.GetComponent<TMPro.TMP_Text>() != null) continue; // labels are skipped
                if (!meshRenderer.TryGetComponent<MeshFilter>(out var meshFilter) || meshFilter.sharedMesh == null) continue;

                // For example, a mesh at world (1,0,0) under a root at (1,0,0) ends up at local
                // (0,0,0) under the ghost.
                Matrix4x4 local = placement * meshRenderer.transform.localToWorldMatrix;
                var meshCopy = new GameObject(meshRenderer.name);
                meshCopy.layer = meshRenderer.gameObject.layer;
                var copyTransform = meshCopy.transform;
                copyTransform.SetParent(ghost.transform, false);
                copyTransform.localPosition = local.GetPosition();
                copyTransform.localRotation = local.rotation;
                // lossyScale cannot represent skew, so a sheared hierarchy is only approximated.
                copyTransform.localScale = local.lossyScale;

                meshCopy.AddComponent<MeshFilter>().sharedMesh = meshFilter.sharedMesh;
                var target = meshCopy.AddComponent<MeshRenderer>();
                // At least one slot, so a renderer with no materials still draws with the ghost
                // material.
                int subMeshes = Mathf.Max(1, meshRenderer.sharedMaterials.Length);
                var translucent = new Material[subMeshes];
                for (int i = 0; i < subMeshes; i++) translucent[i] = ghostMaterial;
                target.sharedMaterials = translucent;
                // The preview casts and receives no shadows, keeping it from darkening the room it
                // floats over.
                target.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                target.receiveShadows = false;
            }
            return ghost;
        }

        /// <summary>
        /// Whether a renderer belongs to the given stage's model: the renderer must be
        /// enabled, every object above it up to the root must be switched on (the stage
        /// model itself excepted), and no other stage model may lie on the way - a model
        /// can carry inactive decorations of its own.
        /// </summary>
        private static bool IsShown(Transform t, Transform root, string prefix, Transform stageModel)
        {
            if (!t.GetComponent<Renderer>().enabled) return false;
            for (Transform p = t; p != null && p != root; p = p.parent)
            {
                // The stage model is allowed to be inactive, because prefab stage models are
                // toggled off except the one shown.
                if (p == stageModel) continue;
                // A renderer under a different stage model belongs to another stage and is left
                // out.
                if (stageModel != null && p != stageModel && IsStageModel(p, prefix)) return false;
                if (!p.gameObject.activeSelf) return false;
            }
            return true;
        }

        private static bool IsStageModel(Transform t, string prefix)
        {
            // Must match EnumerateStageModels' naming rule, or the two would disagree about which
            // objects are stage models.
            return !string.IsNullOrEmpty(prefix) && t.name.StartsWith(prefix)
                && int.TryParse(t.name.Substring(prefix.Length), out int stage) && stage >= 0;
        }
    }
}
