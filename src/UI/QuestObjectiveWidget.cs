/*
 * Displays one quest objective's description together with either its progress text or a completed
 * mark. The text is rebuilt when an objective is assigned and whenever the widget is enabled; it
 * has no other trigger of its own.
 */
using Quests.Objectives;
using TMPro;
using UnityEngine;

namespace UI
{
    public class QuestObjectiveWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private TMP_Text _progressText;
        [SerializeField] private GameObject _completedMarkObject;
        
        private QuestObjective _questObjective;

        private void OnEnable()
        {
            UpdateText();
        }

        public void SetQuestObjective(QuestObjective questObjective)
        {
            _questObjective = questObjective;
            UpdateText();
        }

        private void UpdateText()
        {
            if (_questObjective == null)
            {
                // Before SetQuestObjective has run, OnEnable leaves the texts as they are.
                return;
            }

            _descriptionText.text = _questObjective.GetDescriptionText();

            if (_questObjective.IsCompleted())
            {
                // Exactly one of the progress text and the completed mark is left active.
                _progressText.gameObject.SetActive(false);
                _completedMarkObject.SetActive(true);
            }
            else
            {
                _completedMarkObject.SetActive(false);
                _progressText.gameObject.SetActive(true);
                _progressText.text = _questObjective.GetProgressText();
            }
        } 
    }
}
