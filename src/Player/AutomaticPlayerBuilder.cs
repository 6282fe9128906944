/*
 * Unity component that holds a hero ID set in the inspector.
 */
using Enums;
using UnityEngine;

namespace Player
{
    public class AutomaticPlayerBuilder : MonoBehaviour
    {
        [SerializeField] private HeroId _heroId;

        private void Start()
        {
        }
    }
}
