using Combat;
using Enums;
using Events;
using System;
using UnityEngine;

namespace Buffs.BuffBehaviours
{
    public class BuffBehaviour : MonoBehaviour
    {
        [SerializeField]
        protected BuffPropertiesEnum _buffProperties;

        protected IBuffTarget _buffTarget;

        protected int _startTurn = 0;
        protected int _duration = 0;

        protected int _primaryAmount = 0;

        protected string _dungeonUniqueTag;
        protected string _targetUniqueTag;
        protected int _features = 0; // CardFeature bit mask (per-instance card context)

        protected BuffManager _buffManager;

        protected bool _expired = false;

        protected BuffBehaviour _sourcePrefab; // registry prefab this instance was cloned from (buff persistence, CAMPAIGN 6.1-f)

        // CAMPAIGN (save/resume slice 6.1-f): which card instantiated this buff.
        // Set by BuffManager right after instantiation and persisted with the snapshot.
        protected Enums.CardId _sourceCardId = Enums.CardId.NONE;

        public BuffPropertiesEnum BuffProperties => _buffProperties;
        public BuffManager BuffManager => _buffManager;
        public IBuffTarget BuffTarget => _buffTarget;

        public event Action<BuffMessageEvent> MessageEvent;
        public event Action<BuffTurnEvent> TurnStartEvent;
        public int Duration => _duration;
        public int PrimaryAmount => _primaryAmount;

        /// <summary>
        /// Turns elapsed since the start turn. Example: start 3, current turn 5, gives 2.
        /// </summary>
        public int CurrentInternalTurn => Managers.GlobalManager.GameContext.GameTurnNumber - _startTurn;
        /// <summary>
        /// The upper clamp keeps a start turn that lies in the future from showing more than
        /// Duration. With Duration 0 this is always 0.
        /// </summary>
        public int RemainingTurns => Mathf.Clamp(_duration - CurrentInternalTurn, 0, _duration);

        public string DungeonUniqueTag => _dungeonUniqueTag;
        public string TargetUniqueTag => _targetUniqueTag;
        public int Features => _features;
        public bool HasFeature(Enums.CardFeature feature) { return (_features & BuffSetupData.FeatureBit(feature)) != 0; }
        public bool IsUnique() { return !string.IsNullOrEmpty(_dungeonUniqueTag); }

        public BuffBehaviour SourcePrefab => _sourcePrefab;
        public void SetSourcePrefab(BuffBehaviour sourcePrefab) { _sourcePrefab = sourcePrefab; }
        public int StartTurn => _startTurn;
        public Enums.CardId SourceCardId => _sourceCardId;
        public void SetSourceCardId(Enums.CardId sourceCardId) { _sourceCardId = sourceCardId; }

        // Fired when the subject's bubble value changes outside the normal turn-start
        // cadence (e.g. extended, recharged). Consumers re-query TryGetBubbleValue.
        public event Action BubbleValueChanged;

        protected void RaiseBubbleValueChanged()
        {
            BubbleValueChanged?.Invoke();
        }

        /// <summary>
        /// Value shown on the status bubble overlay (CAMPAIGN: status bubble overlay).
        /// Default is the remaining turn count while a duration exists.
        /// Charge-based buffs override this with their charges; returning false means
        /// the buff has no bubble-worthy value and the bubble hides.
        /// </summary>
        public virtual bool TryGetBubbleValue(out int value)
        {
            value = RemainingTurns;
            // A duration of 0 means the buff is untimed, so no bubble is shown.
            return _duration > 0;
        }

        public void OverrideStartTurn(int startTurn) { _startTurn = startTurn; }

        public void RefreshDurationVisual()
        {
            TurnStartEvent?.Invoke(new BuffTurnEvent(Managers.GlobalManager.GameContext.GameTurnNumber, RemainingTurns));
            RaiseBubbleValueChanged();
        }

        /// <summary>
        /// Extends the remaining lifetime of a timed buff by the given amount.
        /// Refreshes the duration visual/bubble so overlays show the new value.
        /// Callers must gate on freshness so one play extends a buff at most once.
        /// CAMPAIGN: freeze feature (ADR 0004).
        /// </summary>
        public bool ExtendDuration(int turns)
        {
            // Only timed, live buffs can be extended. An untimed buff (duration 0) is left as it
            // is.
            if (turns <= 0 || _duration <= 0 || HasExpired())
            {
                return false;
            }

            _duration += turns;
            RefreshDurationVisual();
            return true;
        }

        /// <summary>
        /// Snapshot of the buff's runtime charge state (e.g. BuffEffectController charges).
        /// Used by persistence — capture returns the count, apply restores it.
        /// </summary>
        public virtual int CaptureCharges() { return 0; }

        public virtual void ApplyCharges(int charges) { }

        public virtual void Initialize(IBuffTarget buffTarget, BuffSetupData setupData)
        {
            _buffTarget = buffTarget;
            _startTurn = Managers.GlobalManager.GameContext.GameTurnNumber;
            _duration = setupData.Duration;
            _primaryAmount = setupData.PrimaryAmount;
            _dungeonUniqueTag = setupData.DungeonUniqueTag;
            _targetUniqueTag = setupData.TargetUniqueTag;
            _features = setupData.Features;
        }

        public virtual void SetBuffManager(BuffManager buffManater)
        {
            _buffManager = buffManater;
        }

        /// <summary>
        /// Removes the buff from the BuffManager after a delay.
        /// </summary>
        public void ExpireMe()
        {
            // Marked expired at once, so HasExpired and save capture ignore it during the
            // one-second delay before removal.
            _expired = true;
            StartCoroutine(RemoveBuffDelayed());
        }
        System.Collections.IEnumerator RemoveBuffDelayed()
        {
            yield return new WaitForSeconds(1);
            // The buff may already have been removed, for example by ClearAllBuffs, within that
            // second.
            if (_buffManager != null && _buffManager.HasBuff(this))
            {
                _buffManager.RemoveBuff(this);
            }
        }

        public void Expire()
        {
            _expired = true;
            OnExpire();
        }

        public bool HasExpired()
        {
            return _expired || ExpiredByTime();
        }


        protected bool ExpiredByTime()
        {            
            // With duration 0 the buff never expires by time. Otherwise it expires once elapsed
            // turns reach the duration. Example: start 3, duration 2, it expires at turn 5.
            return (_duration > 0 && !(Managers.GlobalManager.GameContext.GameTurnNumber - _startTurn < _duration));
        }

        public void TurnStart()
        {
            // The turn event carries the remaining turns before OnTurnStart runs.
            TurnStartEvent?.Invoke(new BuffTurnEvent(Managers.GlobalManager.GameContext.GameTurnNumber, RemainingTurns));
            OnTurnStart();
        }

        protected void EmitMessage(string message)
        {
            Debug.Log("Buff Message: " + message);
            MessageEvent?.Invoke(new BuffMessageEvent(message));
        }

        public virtual bool PreventsTrigger { get => false; }

        //Called when the buff is applied
        public virtual void OnApply()
        {
        }

        // Called when the buff is restored from a save. CAMPAIGN: slice 6.1-f.
        // Default delegates to OnApply (re-apply onApply effects); buff types with
        // ongoing per-turn effects should override and restore their state from
        // Duration / PrimaryAmount / RemainingTurns instead.
        public virtual void OnRestore()
        {
            // Without an override, restoring a buff repeats its apply effects.
            OnApply();
        }

        public virtual void OnTurnStart()
        {
        }


        public virtual void OnDamageTaken(DamageDealtEvent eventData)
        {
        }

        /// <summary>
        /// Processes damage dealt by counter-attacks.
        /// </summary>
        public virtual void ProcessCounterAttackDamage(Damage damage)
        {
        }

        // Called when the buff is removed by the BuffManager
        public virtual void OnExpire()
        {

        }
    }
}
