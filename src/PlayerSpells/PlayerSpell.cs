/*
 * Player spells are components cast from cards. Cast runs CastLogic, then spawns the event prefab
 * at the dragged object, so a subclass that shows a number computes it in CastLogic and reads it
 * in its SpawnEventPrefab override. The subclasses buff the player, extend live buffs, gain a
 * resource or action points, heal, damage afflicted or reachable enemies, request a turn skip, or
 * turn afflictions into action points. Per-target prefabs are spawned under the encounter's room.
 */
using Buffs;
using Buffs.BuffBehaviours;
using Cards;
using Cards.Upgrades;
using Combat;
using DungeonTiles;
using Encounters;
using Enums;
using Events;
using Game;
using Helpers;
using Managers;
using Player;
using Stats;
using System.Collections.Generic;
using UnityEngine;

namespace PlayerSpells
{
    public abstract class PlayerSpell : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _gameEventPrefab;

        [SerializeField]
        protected GameObject _targetGameEventPrefab;

        /// <summary>
        /// Cast does not consult this method, so the gate holds only where a caller checks it
        /// before calling Cast.
        /// </summary>
        public abstract bool CanBeCasted();
        public abstract void CastLogic();

        /// <summary>
        /// Exposes the numeric value this spell displays in its card description.
        /// <paramref name="useLiveValue"/> tells whether the value is computed from the
        /// current game state or taken from the spell's base setting.
        /// Spells whose value is fixed can keep the default implementation.
        /// </summary>
        public virtual bool TryGetDescriptionVariable(bool useLiveValue, out CardDescriptionVariable descriptionVariable)
        {
            // The default gives an empty variable and false, so callers have no value to show.
            descriptionVariable = default;
            return false;
        }

        /// <summary>
        /// CastLogic runs before the prefab spawns, so state set during the cast, such as a last
        /// gained amount, is ready when a SpawnEventPrefab override displays it.
        /// </summary>
        public void Cast()
        {
            CastLogic();
            SpawnEventPrefab();
        }

        protected virtual GameObject SpawnEventPrefab()
        {
            if (_gameEventPrefab == null)
            {
                return null;
            }

            GameObject gameEventObject = Instantiate(_gameEventPrefab);
            // The position comes from the object currently being dragged, so a drag must be in
            // progress when Cast runs; the object is then moved to the card table layer.
            gameEventObject.transform.position = GlobalManager.DragController.DraggingObject.transform.position;
            LayerHelper.MoveToCardTable(gameEventObject);

            return gameEventObject;
        }

        /// <summary>
        /// The per-target variant is parented under the encounter's dungeon tile room and placed
        /// 0.1 units above its game entity; nothing happens without a target prefab.
        /// </summary>
        protected void SpawnEventPrefab(EncounterController encounterController)
        {
            if (_targetGameEventPrefab != null)
            {
                GameObject gameEventObject = Instantiate(_targetGameEventPrefab, encounterController.ParentDungeonTileRoom.transform);
                gameEventObject.transform.position = encounterController.EncounterGameEntity.transform.position + Vector3.up * 0.1f;
            }
        }
    }

    public class PlayerSpellBuff : PlayerSpell
    {
        [SerializeField]
        protected BuffBehaviour _buffToApply;

        [SerializeField]
        protected BuffSetupData _buffSetupData;

        public override bool CanBeCasted()
        {
            return true;
        }

        public override void CastLogic()
        {
            // Adds the serialized buff to the player's own BuffManager, without a card id.
            GlobalManager.GameContext.PlayerInstance.GetComponent<BuffManager>().AddBuff(_buffToApply, _buffSetupData);
        }
    }

    /// <summary>
    /// Extends by a number of turns every live copy of a buff prefab, and spawns the
    /// target event prefab on each encounter whose buff was extended.
    /// </summary>
    public class PlayerSpellExtendBuff : PlayerSpell
    {
        [SerializeField]
        private BuffBehaviour _buffPrefab;

        [SerializeField]
        [CardParameter("extra_turns", "ui_card_parameter_extra_turns", 1)]
        private int _extraTurns = 2;

        public override bool CanBeCasted()
        {
            return true;
        }

        public override void CastLogic()
        {
            if (_buffPrefab == null)
            {
                Debug.LogError($"[PlayerSpellExtendBuff] {name} has no buff prefab to extend.");
                return;
            }

            // Every live copy of the prefab is considered, not one chosen target.
            var liveBuffs = GlobalManager.BuffGlobalManager.GetLiveBuffsFrom(_buffPrefab);

            foreach (BuffBehaviour liveBuff in liveBuffs)
            {
                // Copies whose ExtendDuration returns false are skipped and get no target prefab.
                if (!liveBuff.ExtendDuration(_extraTurns))
                {
                    continue;
                }

                if (_targetGameEventPrefab != null && liveBuff.BuffManager != null)
                {
                    // The encounter is searched from the buff manager's object upward; a buff with
                    // no encounter above it is still extended, but nothing is spawned for it.
                    EncounterController encounterController = liveBuff.BuffManager.GetComponentInParent<EncounterController>();

                    if (encounterController != null)
                    {
                        SpawnEventPrefab(encounterController);
                    }
                }
            }
        }
    }

    public class PlayerSpellGainResource : PlayerSpell
    {
        [SerializeField]
        private ResourceTypeEnum _resourceType;

        [SerializeField]
        [CardParameter("resource_gain", "ui_card_parameter_resource_gain", 0)]
        private int _amountGained;

        /// <summary>
        /// The actual change from the last cast, shown as the floating number.
        /// </summary>
        private int _lastAmountGained;

        public override bool CanBeCasted()
        {
            return true;
        }

        protected override GameObject SpawnEventPrefab()
        {
            GameObject gameEventObject = base.SpawnEventPrefab();

            if (gameEventObject != null)
            {
                DamageNumberHelper.SpawnDamageNumber(
                     gameEventObject,
                     _lastAmountGained.ToString(),
                     gameEventObject.transform,
                     _resourceType);
            }

            return gameEventObject;
        }

        public override void CastLogic()
        {
            PlayerInstance player = GlobalManager.GameContext.PlayerInstance;
            int oldAmount = player.GetResource(_resourceType);

            // Action points go through AddActionPoints, every other resource through AddResource.
            if (_resourceType == ResourceTypeEnum.ACTION_POINTS)
            {
                player.AddActionPoints(_amountGained);
            }
            else
            {
                player.AddResource(_resourceType, _amountGained);
            }

            // Stores the real difference, so if the gain is capped, say 4 requested with room for
            // only 1, the number shows 1.
            _lastAmountGained = player.GetResource(_resourceType) - oldAmount;
        }
    }

    public class PlayerSpellHealing : PlayerSpell
    {
        [SerializeField]
        [CardParameter("heal", "ui_card_parameter_heal", 0)]
        private int _healAmount;

        public override bool CanBeCasted()
        {
            return true;
        }

        protected override GameObject SpawnEventPrefab()
        {
            GameObject gameEventObject = base.SpawnEventPrefab();

            if (gameEventObject != null)
            {
                // Shows the configured heal amount with the translated current-HP label, not the
                // amount HealUnit actually restored.
                DamageNumberHelper.SpawnDamageNumber(
                    gameEventObject,
                    "+" + _healAmount.ToString() + " " + GlobalLabels.GetTranslatedLabel(StatID.HP_CURRENT),
                    gameEventObject.transform);
            }

            return gameEventObject;
        }

        public override void CastLogic()
        {
            // The HP returned by HealUnit is not used.
            HealingLogic.HealUnit(GlobalManager.GameContext.PlayerInstance, _healAmount);
        }
    }

    public class PlayerSpellHealingOverTime : PlayerSpellBuff
    {
        protected override GameObject SpawnEventPrefab()
        {
            // Uses the base spawn at the dragged object, with no floating number.
            return base.SpawnEventPrefab();
        }
    }

    public class PlayerSpellSealedPact : PlayerSpell
    {
        [SerializeField]
        [CardParameter("damage", "ui_card_parameter_damage", 0)]
        private int _damageAmount;

        [SerializeField]
        private DamageTypeEnum _damageType;

        public override bool CanBeCasted()
        {
            return true;
        }

        public override void CastLogic()
        {
            // For each combat encounter with an affliction buff, damage from cards is dealt first,
            // then the afflictions are removed, then the target prefab spawns.
            DungeonEncounterHelper.GetAllCombatEncountersHavingBuffType(BuffPropertiesEnum.AFFLICTION).ForEach(combatController =>
            {
                GlobalManager.CombatController.InflictDamage(combatController, new Damage(_damageType, _damageAmount, DamageEventSourceEnum.CARDS, null));
                DungeonEncounterHelper.RemoveBuffType(combatController, BuffPropertiesEnum.AFFLICTION);
                SpawnEventPrefab(combatController);
            });
        }
    }

    public class PlayerSpellShadowRadiance : PlayerSpell
    {
        // Base damage, multiplied by the number of reachable enemies.
        [SerializeField]
        [CardParameter("damage", "ui_card_parameter_damage", 0)]
        private int _damageAmount;

        [SerializeField]
        private DamageTypeEnum _damageType;

        public override bool CanBeCasted()
        {
            // The spell can be cast only while at least one combat encounter is reachable, which
            // also rules out a cast that deals zero damage.
            return GetReachableEnemyCount() > 0;
        }

        public override void CastLogic()
        {
            var combatEncounterControllers = DungeonEncounterHelper.GetAllReachableCombatEncounters();
            // Damage per target scales with the number of targets: base 5 with 3 reachable enemies
            // deals 15 to each of the three.
            int damageAmount = GetDamageAmount(combatEncounterControllers.Count);

            combatEncounterControllers.ForEach(combatController =>
            {
                GlobalManager.CombatController.InflictDamage(combatController, new Damage(_damageType, damageAmount, DamageEventSourceEnum.CARDS, null));
                SpawnEventPrefab(combatController);
            });
        }

        public override bool TryGetDescriptionVariable(bool useLiveValue, out CardDescriptionVariable descriptionVariable)
        {
            // The live value repeats the reachable-enemy lookup; otherwise the base damage per
            // enemy is shown.
            int displayedDamage = useLiveValue ? GetDamageAmount(GetReachableEnemyCount()) : _damageAmount;

            descriptionVariable = new CardDescriptionVariable("spell_damage", displayedDamage);
            return true;
        }

        private int GetDamageAmount(int reachableEnemyCount)
        {
            return _damageAmount * reachableEnemyCount;
        }

        private int GetReachableEnemyCount()
        {
            return DungeonEncounterHelper.GetAllReachableCombatEncounters().Count;
        }
    }

    public class PlayerSpellSkipTurn : PlayerSpell
    {
        private const string TurnSkippedLabel = "ui_turn_skipped";

        [SerializeField]
        [CardParameter("resource_gain", "ui_card_parameter_resource_gain", 0)]
        private int _actionPointsRecovered = 1;

        private int _lastAmountGained;

        public override bool CanBeCasted()
        {
            GameContext gameContext = GlobalManager.GameContext;
            // Allowed only during the dungeon card turn phase; a missing context blocks the cast.
            return gameContext != null
                && gameContext.VisualCompliantGamePhaseEnum == GamePhaseEnum.DUNGEON_CARD_TURN;
        }

        public override void CastLogic()
        {
            PlayerInstance player = GlobalManager.GameContext.PlayerInstance;
            int oldAmount = player.GetActionPoints();

            player.AddActionPoints(_actionPointsRecovered);
            // The points actually recovered, shown later by SpawnEventPrefab.
            _lastAmountGained = player.GetActionPoints() - oldAmount;

            Cards.CardDefinition cardDefinition;
            var cardId = TryGetComponent<Cards.CardDefinition>(out cardDefinition) ? cardDefinition.CardId : Enums.CardId.NONE;
            // The skip is not carried out here; an event carries the request with the card id from
            // this spell's own CardDefinition, or NONE.
            GameEventDispatcher.InvokeOnTurnSkipRequested(new TurnSkipRequestedEvent(cardId));
        }

        protected override GameObject SpawnEventPrefab()
        {
            GameObject gameEventObject = base.SpawnEventPrefab();
            string label = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(TurnSkippedLabel, 0);

            // With an event prefab the number is placed on it; otherwise it falls back to the
            // dragged object with the flag false, and with neither nothing is shown.
            if (gameEventObject != null)
            {
                DamageNumberHelper.SpawnActionPointNumber3D(gameEventObject.transform, _lastAmountGained, true, label);
                return gameEventObject;
            }

            if (GlobalManager.DragController.DraggingObject != null)
            {
                DamageNumberHelper.SpawnActionPointNumber3D(GlobalManager.DragController.DraggingObject.transform, _lastAmountGained, false, label);
            }

            return gameEventObject;
        }
    }

    public class PlayerSpellSpiritsFlow : PlayerSpell
    {
        public override bool CanBeCasted()
        {
            return true;
        }

        public override void CastLogic()
        {
            List<EncounterControllerCombat> combatEncounterControllers = DungeonEncounterHelper.GetAllCombatEncountersHavingBuffType(BuffPropertiesEnum.AFFLICTION);
            // One action point per afflicted encounter: 3 afflicted enemies give 3 points, then
            // each of them has its afflictions removed.
            int affictedEncounterControllerAmount = combatEncounterControllers.Count;

            GlobalManager.GameContext.PlayerInstance.AddActionPoints(affictedEncounterControllerAmount);
            combatEncounterControllers.ForEach(combatController =>
            {
                // The prefab spawns before the removal, once per encounter that was counted.
                SpawnEventPrefab(combatController);
                DungeonEncounterHelper.RemoveBuffType(combatController, BuffPropertiesEnum.AFFLICTION);
            });
        }
    }
}
