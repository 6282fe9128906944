using System.Collections.Generic;
using Campaigns;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Surfaces that must be up whenever a campaign is open and NOT when none is.
    ///
    /// The rule is a STATE READING, live rather than latched: the host may outlive every campaign, so a latched
    /// read would keep the widgets up after the campaign closed. Nothing here subscribes - OnEnable IS the event,
    /// which covers every way the host gets switched on.
    ///
    /// THE TARGETS ARE EXPLICIT, not "every child of this object": the host may carry other objects that must
    /// not follow this rule.
    /// </summary>
    public class ShownWhileCampaignOpen : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _targets = new List<GameObject>();

        public IReadOnlyList<GameObject> Targets
        {
            get { return _targets; }
        }

        /// <summary>
        /// Evaluated only on enable. A campaign opening or closing while the host stays enabled is
        /// not reflected until it is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            // Hidden on the root menu even while a campaign is open.
            bool shown = CampaignSession.IsOpen && !CampaignSession.IsOnRootMenu;

            foreach (GameObject target in _targets)
            {
                // GUARDED : a missing or self reference is skipped.
                if (target != null && target != gameObject)
                {
                    target.SetActive(shown);
                }
            }
        }
    }
}
