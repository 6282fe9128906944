/*
 * Serializable named deck of card IDs for one hero; the full constructor replaces a null card list
 * with an empty one, while the empty constructor leaves it null.
 */
using Enums;
using System;
using System.Collections.Generic;

namespace Player
{
    [Serializable]
    public class PlayerDeck
    {
        public string Name;
        public HeroId HeroId;
        
        public List<CardId> CardIdSet;

        public PlayerDeck()
        {
            
        }

        public PlayerDeck(string name, HeroId heroId, List<CardId> cardIdSet = null)
        {
            Name = name;
            HeroId = heroId;
            CardIdSet = cardIdSet ?? new List<CardId>();
        }
    }
}
