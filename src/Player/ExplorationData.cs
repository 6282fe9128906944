/*
 * Subclass of ResourceData that adds no members of its own.
 */
using Cards;

namespace Player
{
    public class ExplorationData : ResourceData
    {
    }
}
