/*
 * Lets the player rename the guild by swapping a name label for an input field. Each enable shows
 * the label with the account's stored name, and each disable leaves edit mode. ToggleEditing opens
 * the input seeded with the shown name, or closes it if already open. OnEndEdit saves the typed
 * name to the account only when StringHelper.TrySanitize accepts it, possibly after rewriting it,
 * and then closes editing.
 */
using Helpers;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class GuildNameController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _guildNameText;
        [SerializeField] private GameObject _inputGameObject;
        [SerializeField] private TMP_Text _placeholderText;
        [SerializeField] private TMP_Text _inputText;

        private bool _editing;

        private void OnEnable()
        {
            _guildNameText.gameObject.SetActive(true);
            _inputGameObject.SetActive(false);

            _guildNameText.text = GlobalManager.GameContext.AccountData.GuildName;
            _inputText.text = _guildNameText.text;
        }

        private void OnDisable()
        {
            DisableEditing();
        }

        public void ToggleEditing()
        {
            if(_editing)
            {
                DisableEditing();
                return;
            }

            _inputText.text = _guildNameText.text;
            EnableEditing();
        }

        public void OnEndEdit()
        {
            string candidateName = _inputText.text;
            // The name is passed by ref, so the sanitized form is the one both displayed and
            // saved.
            if(StringHelper.TrySanitize(ref candidateName))
            {
                _guildNameText.text = candidateName;
                GlobalManager.GameContext.AccountData.SetGuildName(candidateName);
            }
            // After a rejected name this puts the previous name back into the input.
            _inputText.text = _guildNameText.text;

            DisableEditing();
        }

        private void EnableEditing()
        {
            _guildNameText.gameObject.SetActive(false);
            _inputGameObject.SetActive(true);
            _editing = true;
        }

        private void DisableEditing()
        {
            _guildNameText.gameObject.SetActive(true);
            _inputGameObject.SetActive(false);
            _editing = false;
        }
    }
}
