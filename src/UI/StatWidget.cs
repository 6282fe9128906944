/*
 * Shows one stat of an assigned UnitStats, re-read every frame, optionally followed by its
 * translated label. The text stays blank until SetUnitStats supplies a non-null stats object.
 */
using Managers;
using Stats;
using TMPro;
using UnityEngine;

namespace UI
{
    public class StatWidget : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _statValueText;

        [SerializeField]
        private StatID _statID;

        [SerializeField]
        private bool _showLabel;

        protected UnitStats _unitStats;

        public void SetUnitStats(UnitStats unitStats)
        {
            _unitStats = unitStats;
        }

        private void Update()
        {
            if (_unitStats == null)
            {
                _statValueText.text = string.Empty;
                return;
            }

            // The label is appended directly after the number, with no separator between them.
            string value = _unitStats.GetValue(_statID).ToString() + (_showLabel ? GlobalLabels.GetTranslatedLabel(_statID) : string.Empty);
            _statValueText.text = value;
        }
    }
}
