// Stand-in for Coffee.UIEffects.UIEffect (UIEffect v5 package): the transition values kept; nothing is drawn.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Coffee.UIEffects
{
    public class UIEffect : UIBehaviour
    {
        [SerializeField] float m_TransitionRate;
        [SerializeField] float m_TransitionRotation;

        public float transitionRate { get => m_TransitionRate; set => m_TransitionRate = value; }
        public float transitionRotation { get => m_TransitionRotation; set => m_TransitionRotation = value; }
    }
}
