/*
 * Event value carrying one message string, set only through the constructor.
 */
namespace Buffs.BuffBehaviours
{
    public struct BuffMessageEvent
    {
        string _message;
        public string Message => _message;
        public BuffMessageEvent(string message)
        {
            _message = message;
        }
    }
}
