/*
 * Each firing gathers the combat encounters in rooms within a grid-step reach of the sprout's
 * room. It deals every triggerable one the same flat damage tagged as sprout damage and spawns an
 * optional hit marker on each. Activate calls CollectTargets, then damages and marks each target
 * in turn. The stage is ignored, so the damage does not grow.
 */
using System.Collections.Generic;
using Cards.Upgrades;
using Combat;
using Dungeon;
using Dungeon.Connectivity;
using DungeonTiles;
using Encounters;
using Enums;
using Events;
using GameEntities;
using GameEvents;
using Managers;
using UnityEngine;

namespace Sprouts
{
    // Each combat round, stings every triggerable combat encounter within the sprout's
    // tile reach (in grid steps) for a flat amount of damage.
    public class SproutEffectStingEnemies : SproutEffect
    {
        public const string StingTextKey = "ui_sprout_effect_sting";

        [SerializeField, CardParameter("damage", "ui_card_parameter_damage")]
        private int _damage = 1;
        [SerializeField, CardParameter("reach", "ui_card_parameter_reach")]
        private int _reach = 1;
        [SerializeField] private DamageTypeEnum _damageType = DamageTypeEnum.PHYSICAL;
        [SerializeField] private GameObject _hitEventPrefab;

        public override SproutFiringMode FiringMode => SproutFiringMode.EVERY_ROUND;

        public override void Activate(int stage, EncounterControllerSprout sprout)
        {
            if (_damage <= 0 || sprout == null)
                return;

            // The list is built before any damage is dealt, so each target is checked again just
            // below in case an earlier hit in this loop changed it.
            var targetList = CollectTargets(sprout);
            // With no sprout entity, the damage carries a null source object.
            var sproutEntity = sprout.EncounterGameEntity == null ? null : sprout.EncounterGameEntity.gameObject;
            foreach (var target in targetList)
            {
                if (target == null || !target.IsTriggerable())
                    continue;
                GlobalManager.CombatController.InflictDamage(target,
                    new Damage(_damageType, _damage, DamageEventSourceEnum.SPROUT, sproutEntity));
                SpawnHitEvent(target);
            }
        }

        /// <summary>
        /// Returns an empty list when there is no board or the sprout has no room. The Contains
        /// check keeps each encounter in the list only once, so no target is hit twice in one
        /// firing.
        /// </summary>
        public List<EncounterControllerCombat> CollectTargets(EncounterControllerSprout sprout)
        {
            var targetList = new List<EncounterControllerCombat>();
            var dungeonBoardController = GlobalManager.DungeonBoardController;
            var sourceRoom = sprout == null ? null : sprout.ParentDungeonTileRoom;
            if (dungeonBoardController == null || sourceRoom == null)
                return targetList;

            var reachableRoomList = new List<DungeonTileRoom>();
            // Reach is measured in tile steps over a view of the placed dungeon grid, and
            // reachable rooms are appended to the list passed in.
            DungeonRoomReach.CollectWithinTileSteps(new PlacedBoardView(dungeonBoardController.DungeonGrid),
                sourceRoom, _reach, reachableRoomList);
            foreach (var room in reachableRoomList)
            foreach (var encounter in room.EncounterControllerList)
            {
                if (encounter is EncounterControllerCombat combat
                    && combat.IsTriggerable()
                    && !targetList.Contains(combat))
                    targetList.Add(combat);
            }

            return targetList;
        }

        private void SpawnHitEvent(EncounterControllerCombat target)
        {
            // Without a prefab, a target entity or a target room, nothing is spawned, but the
            // damage has already been dealt.
            if (_hitEventPrefab == null
                || target.EncounterGameEntity == null
                || target.ParentDungeonTileRoom == null)
                return;

            // Spawned under the target's room, then placed just above the target.
            var gameEvent = GameEventManager.SpawnGameEvent(_hitEventPrefab,
                target.ParentDungeonTileRoom.transform, target.EncounterGameEntity.gameObject);
            gameEvent.transform.position = target.EncounterGameEntity.transform.position + Vector3.up * 0.1f;
        }

        public override string Describe(int stage)
        {
            var localizationManager = GlobalManager.LocalizationManager;
            // Shows the flat damage whatever the stage, and gives an empty line when there is no
            // localization manager.
            return localizationManager == null
                ? string.Empty
                : localizationManager.GetLocalizedStringOrDefault(StingTextKey).Replace("{amount}", _damage.ToString());
        }
    }
}
