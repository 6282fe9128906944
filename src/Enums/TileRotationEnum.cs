/*
 * Rotations N, E, S and W numbered 0 to 3 in clockwise compass order.
 */
namespace Enums
{
    public enum TileRotationEnum
    {
        N = 0,
        E = 1,
        S = 2,
        W = 3,
    }
}
