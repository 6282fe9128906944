/*
 * A MonoBehaviour with one private integer field and no methods.
 */
using DG.Tweening;
using Events;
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
