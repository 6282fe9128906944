/*
 * SetEntity routes an entity's localized name, composed description, inventory illustration,
 * creature stats and traits to optional widgets, and each setter skips any widget that is not
 * assigned. Stats come only from creatures, so other entities hide the stat block. Trait rows are
 * pooled: new rows are instantiated only when more are needed than any earlier call needed,
 * existing rows are reused from the front, and the surplus is hidden. Repeated SetEntity calls
 * therefore do not grow the hierarchy.
 */
using System.Collections.Generic;
using GameEntities;
using Helpers;
using Managers;
using Stats;
using TMPro;
using Traits;
using Traits.TraitBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Presents any entity as a pure view: SetEntity fills it, each block deactivates on its own
    /// when there is nothing to show, and a null entity clears it.
    /// </summary>
    public class EntityInfoView : MonoBehaviour
    {
        [SerializeField] private StringWidget _nameWidget;
        [SerializeField] private StatWidget[] _statWidgets;
        [SerializeField] private GameObject _statBlockObject;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private Image _illustrationImage;

        [SerializeField] private TraitLineView _traitLinePrefab;
        [SerializeField] private Transform _traitLineContainer;
        [SerializeField] private GameObject _traitAreaObject;

        /// <summary>
        /// Only grows; rows past the current count are hidden, never destroyed.
        /// </summary>
        readonly List<TraitLineView> _traitLinePool = new List<TraitLineView>();


        public void SetEntity(GameEntity gameEntity)
        {
            if (gameEntity == null)
            {
                Clear();
                return;
            }

            SetName(Localize(gameEntity.Name));
            SetDescription(GameEntityText.ComposeDescription(gameEntity));
            SetIllustration(gameEntity.InventoryIconIllustration);
            // Non-creatures pass null, which clears the stat widgets and hides the stat block.
            SetUnitStats((gameEntity as GameEntityCreature)?.UnitStats);
            SetTraits(gameEntity.GetComponent<TraitManager>());
        }


        public void Clear()
        {
            SetName(string.Empty);
            SetDescription(string.Empty);
            SetIllustration(null);
            SetUnitStats(null);
            SetTraits(null);
        }


        private static string Localize(string key)
        {
            // A null or empty key shows as empty text instead of being looked up.
            return string.IsNullOrEmpty(key) ? string.Empty : GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key);
        }


        private void SetName(string entityName)
        {
            if (_nameWidget != null)
            {
                _nameWidget.SetText(entityName);
            }
        }


        private void SetDescription(string description)
        {
            if (_descriptionText != null)
            {
                _descriptionText.text = description;
            }
        }


        private void SetIllustration(Sprite illustration)
        {
            if (_illustrationImage == null)
            {
                return;
            }

            bool has = illustration != null;
            if (!has)
            {
                // The Image may already be showing the previously viewed entity's art: hide it too.
                _illustrationImage.enabled = false;
                _illustrationImage.gameObject.SetActive(false);
                return;
            }

            _illustrationImage.sprite = illustration;
            _illustrationImage.enabled = true;
            _illustrationImage.gameObject.SetActive(true);
        }


        private void SetUnitStats(UnitStats unitStats)
        {
            if (_statWidgets != null)
            {
                foreach (StatWidget widget in _statWidgets)
                {
                    if (widget != null)
                    {
                        widget.SetUnitStats(unitStats);
                    }
                }
            }

            if (_statBlockObject != null)
            {
                _statBlockObject.SetActive(unitStats != null);
            }
        }

        // One row per trait the line accepts. The area deactivates when no row has anything to show.
        private void SetTraits(TraitManager traitManager)
        {
            if (_traitLinePrefab == null || _traitLineContainer == null)
            {
                return;
            }

            int shownCount = 0;

            if (traitManager != null)
            {
                IReadOnlyList<TraitBehaviour> traits = traitManager.Traits;
                for (int i = 0; i < traits.Count; i++)
                {
                    // The row at shownCount is reused until a trait fills it, so a rejected trait
                    // leaves that row to the next trait. For example, traits A (shown), B
                    // (rejected) and C (shown) fill rows 0 and 1.
                    TraitLineView line = GetTraitLine(shownCount);
                    if (line.SetTrait(traits[i]))
                    {
                        shownCount++;
                    }
                }
            }

            // Hides rows left over from an earlier entity with more traits, as well as a row last
            // handed a rejected trait.
            for (int i = shownCount; i < _traitLinePool.Count; i++)
            {
                _traitLinePool[i].Hide();
            }

            if (_traitAreaObject != null)
            {
                _traitAreaObject.SetActive(shownCount > 0);
            }
        }

        private TraitLineView GetTraitLine(int index)
        {
            while (_traitLinePool.Count <= index)
            {
                // Instantiates as many rows as needed to reach the index; earlier rows already
                // exist.
                _traitLinePool.Add(Instantiate(_traitLinePrefab, _traitLineContainer));
            }

            return _traitLinePool[index];
        }
    }
}
