/*
 * Payload for a jammed trap, naming the card and the trap entity involved, along with the trap
 * damage and a turn count.
 */
using Enums;

namespace Events
{
    public struct TrapJammedEvent
    {
        private CardId _cardId;
        private string _trapEntityId;
        private int _trapDamage;
        private int _turns;

        public CardId CardId => _cardId;
        public string TrapEntityId => _trapEntityId;
        public int TrapDamage => _trapDamage;
        public int Turns => _turns;

        /// <summary>
        /// Values are stored exactly as given, with no range checks on damage or turns.
        /// </summary>
        public TrapJammedEvent(CardId cardId, string trapEntityId, int trapDamage, int turns)
        {
            _cardId = cardId;
            _trapEntityId = trapEntityId;
            _trapDamage = trapDamage;
            _turns = turns;
        }
    }
}
