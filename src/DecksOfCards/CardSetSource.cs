/*
 * Component exposing an inspector-set list of card sources for CardSetBuilder.Build to draw from.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DecksOfCards
{
    public class CardSetSource: MonoBehaviour
    {
        [SerializeField] private List<CardSource> _cardSourceList;
        public List<CardSource> CardSourceList => _cardSourceList;
    }
}
