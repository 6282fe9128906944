/*
 * Shows an encounter's card icon. Setup stores the encounter controller, and when both the
 * renderer and the encounter entity's icon texture exist, it pushes that texture to the renderer
 * as a per-renderer override.
 */
using Encounters;
using UnityEngine;

namespace Visual.Cards
{
    public class CardEncounterIconController : MonoBehaviour
    {
        [SerializeField] protected Renderer _illustrationRender;

        protected EncounterController _encounterController;
        public EncounterController EncounterController => _encounterController;

        public virtual void SetupByEncounterController(EncounterController encounterController)
        {
            _encounterController = encounterController;

            if (_illustrationRender != null && encounterController.EncounterGameEntity.CardIconIllustration != null)
            {
                SetIconIllustrationTexture(encounterController.EncounterGameEntity.CardIconIllustration);
            }
        }

        public void SetIconIllustrationTexture(Texture2D illustrationTexture)
        {
            MaterialPropertyBlock iconProperties = new MaterialPropertyBlock();
            // Reading the existing block first keeps other per-renderer overrides, and setting the
            // texture this way leaves the shared material untouched.
            _illustrationRender.GetPropertyBlock(iconProperties);
            iconProperties.SetTexture("_BaseMap", illustrationTexture);
            _illustrationRender.SetPropertyBlock(iconProperties);
        }
    }
}
