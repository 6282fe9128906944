/*
 * Internal contract for reporting whether the player can clear an encounter.
 */
namespace Encounters
{
    internal interface IEncounterClearable
    {
        bool IsClearableByPlayer();
    }
}
