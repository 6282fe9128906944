/*
 * Ties game interaction, and optionally tooltips, to this component's enabled state. By default,
 * enabling the component disables interaction and disabling it restores interaction. With
 * _disableOnEnable off, the roles are reversed, so enabling the component forces interaction on
 * and disabling it turns interaction off.
 */
using Managers;
using UI.Tooltip;
using UnityEngine;

namespace Utils
{
  public class ToggleInteractionIfEnabled : MonoBehaviour
  {
    [SerializeField] private bool _disableOnEnable = true;
    [Tooltip("While interaction is disabled by this component, no tooltip pops up either, and the ones open are hidden - nor does a hover pop-up such as the backpack's slide.")]
    [SerializeField] private bool _alsoTooltips;

    private void OnEnable()
    {
      if (_disableOnEnable)
      {
        Disable();
      }
      else
      {
        Enable();
      }
    }

    private void OnDisable()
    {
      if (_disableOnEnable)
      {
        Enable();
      }
      else
      {
        Disable();
      }
    }

    private void Disable()
    {
      GlobalManager.GameContext.DisableInteraction();
      if (_alsoTooltips)
      {
        TooltipManager.SuppressTooltips();
      }
    }

    private void Enable()
    {
      GlobalManager.GameContext.EnableInteraction();
      if (_alsoTooltips)
      {
        TooltipManager.ReleaseTooltips();
      }
    }
  }
}
