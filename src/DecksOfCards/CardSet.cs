/*
 * Holds an inspector-assigned list of card definitions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DecksOfCards
{
    public class CardSet : MonoBehaviour
    {
        [SerializeField] private List<Cards.CardDefinition> _cardDefinitionList;
    }
}
