namespace Traits.TraitBehaviours
{
    /// <summary>
    /// A no-op trait.
    /// </summary>
    public class TraitBehaviourDummy : TraitBehaviour
    {
    }
}
