/*
 * Rebuilds a vertical list of trait widgets: each SetTraits destroys the previous widgets, then
 * creates one widget per trait behaviour. Widgets are stacked downward from the first position,
 * each one placed directly under the previous widget's height.
 */
using System.Collections.Generic;

using UnityEngine;

using Traits;

using Traits.TraitBehaviours;

namespace UI.Hero
{
    public class TraitPanelController : MonoBehaviour
    {
        [SerializeField] private TraitWidget _traitWidgetPrefab;
        [SerializeField] private RectTransform _firstPosition;

        private readonly List<TraitWidget> _traitWidgetList = new ();

        public void SetTraits(TraitSet traitSet)
        {
            PurgeWidgets();

            PopulatePanel(traitSet);
        }

        private void PurgeWidgets()
        {
            for (int i = 0; i < _traitWidgetList.Count; i++)
            {
                // Destroy takes effect at the end of the frame, but the list is cleared now so the
                // new widgets are the only ones tracked.
                Destroy(_traitWidgetList[i].gameObject);
            }

            _traitWidgetList.Clear();
        }

        private void PopulatePanel(TraitSet traitSet)
        {
            // Widgets are parented to this transform and start at the anchor's local position.
            Vector3 position = _firstPosition.localPosition;

            for (int i = 0; i < traitSet.TraitBehaviours.Count; i++)
            {
                TraitWidget traitWidget = Instantiate(_traitWidgetPrefab, transform);
                traitWidget.SetTrait(traitSet.TraitBehaviours[i]);
                // Each instance is activated explicitly, so an inactive prefab still yields
                // visible widgets.
                traitWidget.gameObject.SetActive(true);

                RectTransform traitWidgetRectTransform = traitWidget.GetComponent<RectTransform>();
                traitWidgetRectTransform.localPosition = position;

                // With a start y of 0 and widget heights 40 and 60, the widgets sit at y 0 and
                // -40, and the next would sit at -100.
                position.y -= traitWidgetRectTransform.rect.height;

                _traitWidgetList.Add(traitWidget);
            }
        }
    }
}
