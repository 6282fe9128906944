using DG.Tweening;
using Events;
using Items;
using Runtime;
using Stats;
using UI.Tooltip;
using UnityEngine;

namespace UI
{
  public class ActionManager : MonoBehaviour
  {
    private int _value;
  }
}
