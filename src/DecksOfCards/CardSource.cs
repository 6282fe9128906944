/*
 * Component pairing one card definition with a 0 to 100 chance that CardSetBuilder rolls against
 * whenever this entry is picked.
 */
using Cards;
using UnityEngine;
using UnityEngine.Serialization;

namespace DecksOfCards
{
    public class CardSource : MonoBehaviour
    {
        [SerializeField] private CardDefinition _cardDefinition;
        public CardDefinition CardDefinition => _cardDefinition;
        
        public int Chance => _chance;
        
        [SerializeField, Range(0,100)] private int _chance = 100;
    }
}
