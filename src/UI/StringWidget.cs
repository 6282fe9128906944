/*
 * Writes a caller-supplied string into the referenced text field each time SetText is called.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class StringWidget : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _statValueText;

        public void SetText(string textValue)
        {
            _statValueText.text = textValue;
        }
    }
}
