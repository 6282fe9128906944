/*
 * Mutable pair of integer grid coordinates that ToString prints as "(x, y)".
 */
namespace Dungeon
{
    public struct GridPosition
    {
        public int x;
        public int y;

        public GridPosition(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "("+x+", "+y+")";
        }
    }
}
