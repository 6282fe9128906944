using Enums;
using System;
using System.Collections.Generic;

namespace Game.Save
{
    /// <summary>
    /// Both the dungeon and player deck managers read from this one snapshot during restore.
    /// </summary>
    [Serializable]
    public class DeckSnapshot
    {
        // Dungeon deck order, top first.
        public List<string> DungeonDeckKeys = new List<string>();

        // No flipped card means a snapshot taken between flip and resolution.
        public string FlippedDungeonCardKey;

        // The level whose encounters were already spawned when this snapshot
        // was written. Mid-flip resume only: without it the resumed card's
        // used-spawner marks have nothing to land on and every spawner
        // respawns.
        public TileSnapshot FlippedCardEncounters;

        // Active player deck order as displayed, top first.
        public List<CardId> PlayerDeckOrder = new List<CardId>();

        // Hand from left to render slot 0..size-1. Null when no hand existed.
        public List<CardId> Hand = new List<CardId>();

        // Replaced wholesale into the CardSet on restore so that gained and
        // removed cards both round-trip. May be empty.
        public List<CardId> PlayerDeckSource = new List<CardId>();

        // Resumed flow needs it so the end-of-level decision can append
        // these cards to the next level.
        public List<CardFlipEntry> CardsFlippedDuringThisLevel = new List<CardFlipEntry>();
    }

    [Serializable]
    public class CardFlipEntry
    {
        public CardId CardId;
        /// <summary>
        /// Number of times the card was flipped this level; a card flipped twice is appended twice.
        /// </summary>
        public int Count;
    }
}
