/*
 * Groups requirements so they are checked and described together; every requirement must pass, and
 * their description lines are joined in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quests
{
    public class RequirementPack : MonoBehaviour
    {
        [SerializeField]
        private List<Requirement> requirementList = new List<Requirement>();
        public List<Requirement> RequirementList => requirementList;

        public List<string> GetDescriptions()
        {
            List<string> descriptions = new List<string>();

            // Each requirement can contribute several lines.
            for (int i = 0; i < requirementList.Count; i++)
            {
                descriptions.AddRange(requirementList[i].GetDescription());
            }

            return descriptions;
        }

        public bool Achived()
        {
            // Stops at the first unmet requirement; an empty list passes.
            foreach (Requirement requirement in requirementList)
            {
                if (!requirement.Achived())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
