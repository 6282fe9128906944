/*
 * Base for quest unlock conditions: a pass check plus display lines.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quests
{
    public abstract class Requirement : MonoBehaviour
    {
        public abstract bool Achived();

        public abstract List<string> GetDescription();
    }
}
