/*
 * Three event phases, OnEnter, OnTick and OnExit, numbered 0 to 2.
 */
namespace GameEvents.EventStates
{
    public enum GameEventPhaseEnum
    {
        OnEnter,
        OnTick,
        OnExit,
    }
}
