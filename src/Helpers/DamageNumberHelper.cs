/*
 * Spawns floating numbers for damage, healing and action points from spawner prefabs, either in
 * world space or on UI. Typed helpers build a signed, translated message and pick a prefab by
 * spawner id. The Transform extension then spawns the number, sets its layer through
 * ApplySourceLayer and can make it follow the transform. The GameObject and DamageNumberSpawner
 * overloads return null instead of spawning when the spawner is missing.
 */
using Enums;
using UnityEngine;
using DamageNumbersPro;
using Stats;
using Visual;
using Visual.DamageNumbers;

namespace Helpers
{
    public static class DamageNumberHelper
    {
        public static void SpawnDamageNumber(GameObject gameObject, string message, Transform followTransform,
            ResourceTypeEnum resourceType)
        {
            // Action points take a dedicated path. The message must parse as an integer, since
            // int.Parse throws FormatException otherwise. gameObject is ignored, and the number
            // always follows followTransform.
            if (resourceType == ResourceTypeEnum.ACTION_POINTS)
            {
                SpawnActionPointNumber3D(followTransform, int.Parse(message), true);
                return;
            }

            SpawnDamageNumber(gameObject, message, followTransform, ColorsBoard.GetColorForResourceType(resourceType));
        }

        /// <summary>
        /// Spawn a DamageNumber on a GameObject (it contains a DamageNumberSpawner component)
        /// </summary>
        public static DamageNumber SpawnDamageNumber(GameObject gameObject, string message,
            Transform followTransform = null, Color customColor = new())
        {
            // Returns null without logging when the object has no DamageNumberSpawner component.
            if (!gameObject.TryGetComponent(out DamageNumberSpawner damageNumberSpawner))
                return null;

            return SpawnDamageNumber(damageNumberSpawner, message, followTransform, customColor);
        }

        /// <summary>
        /// Spawn a DamageNumber with a specific spawner. The DamageNumber is spawned in the world space.
        /// </summary>
        /// <returns>The DamageNumber spawned</returns>
        public static DamageNumber SpawnDamageNumber(DamageNumberSpawner spawner,
            string message, Transform followTransform = null, Color customColor = new ())
        {
            // Unity's bool conversion also treats a destroyed spawner as missing.
            if (!spawner)
            {
                Debug.LogError("DamageNumberHelper: DamageNumberSpawner is null.");
                return null;
            }

            var damageNumber = spawner.SpawnNumber(message, followTransform);
            if (damageNumber != null)
            {
                // The default colour means no override, so the prefab keeps its own colour; a
                // caller cannot request fully transparent black this way.
                if (customColor != default)
                    damageNumber.SetColor(customColor);
            }

            return damageNumber;
        }

        public static DamageNumber SpawnDamageNumberUI(DamageNumberSpawner spawner, string message, RectTransform rectTransform = null)
        {
            if (!spawner)
            {
                Debug.LogError("DamageNumberHelper: DamageNumberSpawner is null.");
                return null;
            }

            return spawner.SpawnNumberUI(message, rectTransform);
        }

        public static void SpawnHealingNumber3D(Transform tranformPosition, int amount, bool followTransform)
        {
            SpawnDamageNumber(tranformPosition,
                CompileMessage(amount, StatID.HP_CURRENT),
                DamageNumberSpawnerId.HEALING_3D, followTransform);
        }

        public static void SpawnDamageNumber3D(Transform tranformPosition, int amount, bool followTransform)
        {
            SpawnDamageNumber(tranformPosition, 
                (CompileMessage(amount, StatID.HP_CURRENT)),
                DamageNumberSpawnerId.DAMAGE_3D, followTransform);
        }

        public static void SpawnActionPointNumber3D(Transform tranformPosition, int amount, bool followTransform)
        {
            SpawnDamageNumber(tranformPosition,
                (CompileMessage(amount, StatID.CURRENT_ACTION_POINT)),
                DamageNumberSpawnerId.ACTION_POINTS_3D, followTransform);
        }

        public static void SpawnActionPointNumber3D(Transform tranformPosition, int amount, bool followTransform, string secondLine)
        {
            string message = CompileMessage(amount, StatID.CURRENT_ACTION_POINT);
            // The second line is appended after a newline only when it is non-empty, so null or
            // empty produces the same text as the three-argument overload.
            if (!string.IsNullOrEmpty(secondLine))
            {
                message += "\n" + secondLine;
            }
            SpawnDamageNumber(tranformPosition,
                message,
                DamageNumberSpawnerId.ACTION_POINTS_3D, followTransform);
        }

        private static string CompileMessage(int amount, StatID statId)
        {
            // Non-negative amounts get an explicit plus sign: 5 gives +5 and 0 gives +0, while -3
            // stays -3 because the minus comes from the number. The translated stat label follows
            // after a space.
            return (amount >= 0 ? "+" : "") + amount + " " + GlobalLabels.GetTranslatedLabel(statId);
        }

        /// <summary>
        /// Find the DamageNumberSpawner Component for a specific spawnerId and spawns a DamageNumber with it.
        /// </summary>
        public static void SpawnDamageNumber(this Transform tranformPosition, string message,
            DamageNumberSpawnerId spawnerId, bool followTransform = false)
        {
            var damageNumber = DamageNumberSpawnerBoard.GetSpawner(spawnerId);
            // Spawns at the transform's position at call time; unless followTransform is set, the
            // number stays there when the transform moves.
            var spawned = damageNumber.Spawn(tranformPosition.position, message);
            ApplySourceLayer(spawned, damageNumber, tranformPosition.gameObject);
            if (followTransform)
            {
                spawned.followedTarget = tranformPosition;
            }
        }

        public static DamageNumber SpawnDamageNumberWorld(DamageNumber prefab, Vector3 worldPosition, string message,
            Transform followTransform = null, GameObject source = null)
        {
            if (prefab == null)
            {
                Debug.LogError("DamageNumberHelper: DamageNumber prefab is null.");
                return null;
            }

            var damageNumber = prefab.Spawn(worldPosition, message);
            // With no source given, the followed object decides the layer, so a number following
            // something on the card table side takes that layer.
            if (source == null && followTransform != null)
                source = followTransform.gameObject;

            ApplySourceLayer(damageNumber, prefab, source);
            if (followTransform != null)
                damageNumber.followedTarget = followTransform;
            return damageNumber;
        }

        private static void ApplySourceLayer(DamageNumber damageNumber, DamageNumber prefab, GameObject source)
        {
            if (damageNumber == null) return;
            // The card table layer is used only when the source is on that side and the layer
            // index is non-negative; otherwise the prefab's own layer applies.
            int targetLayer = LayerHelper.IsCardTableSide(source) && LayerHelper.CardTableLayer >= 0
                ? LayerHelper.CardTableLayer
                : prefab.gameObject.layer;
            // Comparing first skips the recursive walk over children when the layer is already
            // right.
            if (damageNumber.gameObject.layer != targetLayer)
                LayerHelper.SetLayerRecursively(damageNumber.gameObject, targetLayer);
        }

        public static DamageNumber SpawnDamageNumberUI(
            DamageNumber prefab,
            RectTransform   anchor,
            string          message,
            Vector2         offset = default
        )
        {
            if (prefab == null)
            {
                Debug.LogError("DamageNumberHelper: DamageNumber prefab is null.");
                return null;
            }
            return prefab.SpawnGUI(anchor, offset, message);
        }

        public static void DespawnAllDamageNumbers()
        {
            // Clears only active numbers of type Normal.
            DamageNumber.ClearActive(DNPType.Normal);
        }
    }
}
