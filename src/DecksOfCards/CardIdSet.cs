/*
 * Holds an inspector-assigned list of card ids. SetCardIdList stores the caller's list object
 * itself rather than a copy.
 */
using System.Collections.Generic;
using Enums;
using UnityEngine;

namespace DecksOfCards
{
    public class CardIdSet : MonoBehaviour
    {
        [SerializeField] private List<CardId> _cardIdList;
        public List<CardId> CardIdList => _cardIdList;

        public void SetCardIdList(List<CardId> cardIdList)
        {
            _cardIdList = cardIdList;
        }
    }
}
