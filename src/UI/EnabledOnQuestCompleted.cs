/*
 * On each enable, makes the button clickable and hides the not-complete object when the quest is
 * completed, and does the reverse otherwise. With no quest assigned, nothing changes.
 */
using Quests;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class EnabledOnQuestCompleted : MonoBehaviour
    {
        [SerializeField] private Quest _quest;
        [SerializeField] private Button _buttonToEnable;
        [SerializeField] private GameObject _enableOnQuestNotComplete;


        void OnEnable()
        {
            if (_quest == null)
            {
                return;
            }

            if (_quest.IsCompleted())
            {
                _buttonToEnable.interactable = true;
                _enableOnQuestNotComplete.SetActive(false);
                return;
            }

            _buttonToEnable.interactable = false;
            _enableOnQuestNotComplete.SetActive(true);
        }
    }
}
