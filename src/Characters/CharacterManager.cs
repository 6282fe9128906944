/*
 * A scene component maps character ids to character assets through a serialized list, which it
 * searches in order on each lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Characters
{
    [Serializable]
    public class CharacterEntry
    {
        public CharacterId Id;

        public Character Character;
    }

    public class CharacterManager : MonoBehaviour
    {
        [SerializeField]
        private List<CharacterEntry> _characters = new List<CharacterEntry>();
        
        public Character GetCharacter(CharacterId id)
        {
            // The first matching entry wins; an unknown id returns null.
            return _characters.Find(e => e.Id == id)?.Character;
        }
    }
}
