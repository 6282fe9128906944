/*
 * Base encounter controller plus one serialized interaction field, adding no behaviour.
 */
using Encounters.EncounterInteractions;
using UnityEngine;

namespace Encounters
{
    public class EncounterControllerInteract : EncounterController
    {
        [SerializeField] private EncounterInteraction _encounterInteraction = null;
    }
}
