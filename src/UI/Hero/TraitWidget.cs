/*
 * Shows a single trait behaviour's name and description in two text fields, filled by the trait
 * panel for each trait it lists.
 */
using TMPro;

using UnityEngine;

using Traits.TraitBehaviours;

namespace UI.Hero
{
    public class TraitWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _traitName;
        [SerializeField] private TMP_Text _traitDescription;

        public void SetTrait(TraitBehaviour trait)
        {
            _traitName.text = trait.TraitBehaviourName;
            _traitDescription.text = trait.TraitBehaviourDescription;
        }
    }
}
