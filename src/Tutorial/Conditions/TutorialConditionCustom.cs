using System;

namespace Tutorial.Conditions
{
    /// <summary>
    /// Base for custom conditions that cannot be expressed as "this kind of game event happened".
    /// </summary>
    [Serializable]
    public abstract class TutorialConditionCustom : TutorialCondition
    {
    }
}
