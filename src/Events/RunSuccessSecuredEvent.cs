namespace Events
{
    /// <summary>
    /// Raised once the run's success is secured.
    /// </summary>
    public struct RunSuccessSecuredEvent
    {
    }
}
