/*
 * Defines a character asset that holds an id, a name label and a list of pose-to-sprite pairs;
 * GetAvatar picks the sprite for a given pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Characters
{
    [Serializable]
    public class CharacterAvatarEntry
    {
        public CharacterPoseId PoseId;

        public Sprite Avatar;
    }

    [CreateAssetMenu(menuName = "DcgAssets/Character")]
    public class Character : ScriptableObject
    {
        [SerializeField]
        protected CharacterId _id;

        [SerializeField]
        protected string _nameLabel;

        [SerializeField]
        private List<CharacterAvatarEntry> _avatars = new List<CharacterAvatarEntry>();

        public CharacterId Id => _id;
        public string NameLabel => _nameLabel;

        public Sprite GetAvatar(CharacterPoseId poseId)
        {
            // List.Find returns the first entry whose pose matches, so with duplicate poses the
            // earlier entry wins; with no match the null-conditional yields null instead of
            // throwing.
            return _avatars.Find(e => e.PoseId == poseId)?.Avatar;
        }
    }
}
