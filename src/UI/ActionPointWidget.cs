/*
 * Every frame writes the player's action points as current over maximum, so 3 and 5 give "3/5".
 * The text is cleared when no player instance exists.
 */
using Enums;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
  public class ActionPointWidget : MonoBehaviour
  {
    [SerializeField]
    private TMP_Text _valueText;

    private void Update()
    {
      if (GlobalManager.GameContext.PlayerInstance == null)
      {
        _valueText.text = string.Empty;
        return;
      }

      int actionPoints = GlobalManager.GameContext.PlayerInstance.GetResource(ResourceTypeEnum.ACTION_POINTS);
      int actionPointMax = GlobalManager.GameContext.PlayerInstance.CurrentActionPointMax;

      _valueText.text = actionPoints + "/" + actionPointMax;
    }
  }
}
