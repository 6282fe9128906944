using Encounters;
using Sound;
using UnityEngine;

namespace Sprouts
{
    // Base for the effect a sprout applies.
    public abstract class SproutEffect : MonoBehaviour
    {
        [SerializeField] private SoundCue _triggerCue = new SoundCue();

        public SoundCue TriggerCue => _triggerCue;

        // When this effect fires. Defaults to passively while the player explores the
        // sprout's tile; an effect that reacts to combat rounds overrides it.
        public virtual SproutFiringMode FiringMode => SproutFiringMode.ON_EXPLORATION;

        // Fires the effect for the given stage.
        public abstract void Activate(int stage, EncounterControllerSprout sprout);

        // Shared preview value for the card text.
        public virtual bool TryGetPreviewValue(int stage, out int value)
        {
            value = 0;
            return false;
        }

        // The localized effect line at this stage.
        public abstract string Describe(int stage);
    }
}
