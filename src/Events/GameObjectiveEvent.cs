namespace Events
{
    /// <summary>
    /// Raised when an objective is achieved or failed.
    /// </summary>
    public struct GameObjectiveEvent
    {
    }
}
