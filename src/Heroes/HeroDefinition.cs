/*
 * Inspector-configured description of one hero, exposed through read-only properties. It holds the
 * hero's Id, visibility and lock flags, localization labels, images, stat unit definition, traits
 * and card hand sizes. On Awake each instance registers itself in HeroManager's static registry
 * keyed by HeroId, so it can be looked up once its object has woken.
 */
using Enums;
using Traits;
using Units;
using UnityEngine;

namespace Heroes
{
    public class HeroDefinition : MonoBehaviour
    {
        [SerializeField]
        private HeroId _heroId;

        [SerializeField]
        private bool _hidden;

        [SerializeField]
        private bool _locked;

        [SerializeField]
        private string _nameLabel;

        [SerializeField]
        private string _descriptionLabel;

        [SerializeField]
        private Sprite _avatar;

        [SerializeField]
        private Sprite _portrait;

        [SerializeField]
        private UnitDefinition _heroStatsDefinition;

        [SerializeField]
        private TraitSet _traitSet;

        /// <summary>
        /// Range limits the inspector slider to 1 through 8. Values set from code are not clamped
        /// by it.
        /// </summary>
        [SerializeField, Range(1, 8)]
        private int _heroCardHandSize;

        [SerializeField, Range(1, 8)]
        private int _heroStartingCardCount;

        public HeroId HeroId { get { return _heroId; } }
        public bool Hidden { get { return _hidden; } }
        public bool Locked { get { return _locked; } }
        public string NameLabel { get { return _nameLabel; } }
        public string DescriptionLabel { get { return _descriptionLabel; } }
        public Sprite Avatar { get { return _avatar; } }
        public Sprite Portrait { get { return _portrait; } }
        public UnitDefinition HeroStatsDefinition { get { return _heroStatsDefinition; } }
        public TraitSet TraitSet { get { return _traitSet; } }
        public int HeroCardHandSize { get { return _heroCardHandSize; } }
        public int HeroStartingCardCount { get { return _heroStartingCardCount; } }

        /// <summary>
        /// Registration runs in Awake, before any Start, so HeroManager.Start normally finds this
        /// definition already present.
        /// </summary>
        private void Awake()
        {
            Debug.Log($"HERO_DEFINITION : Registering HeroDefinition for HeroId {_heroId}");
            HeroManager.AddHeroDefinition(this);
        }
    }
}
