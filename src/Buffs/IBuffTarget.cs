/*
 * Contract a buff uses to act on its holder: healing, typed damage, setting and resetting
 * exploration blocking, health and attack values, a defeat event and buff-list updates.
 */
using System;
using System.Collections.Generic;
using Buffs.BuffBehaviours;
using Enums;
using UnityEngine;

namespace Buffs
{
    public interface IBuffTarget
    {
        GameObject GetGameObject();

        event Action OnDefeated;

        void InvokeOnBuffUpdated(List<BuffBehaviour> buffList);

        void Heal(int amount);

        void Damage(DamageTypeEnum type, int amount);

        void SetBlockExploration(bool blocked);

        void ResetBlockExploration();

        int GetHealthValue();

        int GetAttackValue();

        void ModifyAttackValue(int newAttack);
    }
}
