/*
 * Shows a quest's localized description and one objective widget per quest objective, spawned as
 * children and stacked downward. The description is rewritten on every enable, while the
 * objectives are spawned only once, from Start.
 */
using Managers;
using Quests;
using Quests.Objectives;
using Stats;
using TMPro;
using UnityEngine;

namespace UI
{
    public class QuestWidget : MonoBehaviour
    {
        [SerializeField]
        private Quest _quest;

        [SerializeField]
        private TMP_Text _descriptionText;

        [SerializeField]
        private QuestObjectiveWidget _questObjectiveWidgetPrefab;

        [SerializeField]
        private Transform _questObjectiveFirstPosition;

        protected UnitStats _unitStats;

        private void Start()
        {
            // Start runs once per object, so disabling and re-enabling the widget never spawns a
            // second set of objective widgets.
            PopulateObjectives();
        }

        private void OnEnable()
        {
            _descriptionText.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_quest.DescriptionLabel);
        }

        private void PopulateObjectives()
        {
            Vector3 nextPosition = _questObjectiveFirstPosition.localPosition;

            for (int i = 0, count = _quest.QuestObjectives.Count; i < count; ++i)
            {
                QuestObjective questObjective = _quest.QuestObjectives[i];
                RectTransform widgetRectTransform = SpawnObjectiveWidget(questObjective).GetComponent<RectTransform>();
                
                widgetRectTransform.localPosition = nextPosition;
                // Each widget moves the next slot down by its own rect height. Starting at y 0
                // with heights 40 and 30, the widgets land at 0 and -40.
                nextPosition.y -= widgetRectTransform.rect.height;
            }
        }

        private GameObject SpawnObjectiveWidget(QuestObjective questObjective)
        {
            // The clone is parented to this widget's transform, and its QuestObjectiveWidget
            // receives the objective before the GameObject is returned for positioning.
            GameObject instantiatedPrefab = Instantiate(_questObjectiveWidgetPrefab.gameObject, transform);
            
            QuestObjectiveWidget widgetComponent =  instantiatedPrefab.GetComponent<QuestObjectiveWidget>();
            widgetComponent.SetQuestObjective(questObjective);

            return instantiatedPrefab;
        }
    }
}
