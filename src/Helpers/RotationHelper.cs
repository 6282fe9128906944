/*
 * Steps tile rotations around the compass and picks random ones. RotateCW maps N to E to S to W
 * and back to N, and RotateCCW runs that cycle in reverse. Any other value is returned unchanged.
 * The random pickers cast integers straight to the enum, so their results depend on the enum's
 * underlying numbering.
 */
namespace Helpers
{
    public class RotationHelper
    {
        public static Enums.TileRotationEnum RotateCW(Enums.TileRotationEnum rotationEnum)
        {
            switch (rotationEnum)
            {
                case Enums.TileRotationEnum.N:
                    return Enums.TileRotationEnum.E;
                case Enums.TileRotationEnum.E:
                    return Enums.TileRotationEnum.S;
                case Enums.TileRotationEnum.S:
                    return Enums.TileRotationEnum.W;
                case Enums.TileRotationEnum.W:
                    return Enums.TileRotationEnum.N;
                default:
                    return rotationEnum;
            }
        }

        public static Enums.TileRotationEnum RotateCCW(Enums.TileRotationEnum rotationEnum)
        {
            switch (rotationEnum)
            {
                case Enums.TileRotationEnum.N:
                    return Enums.TileRotationEnum.W;
                case Enums.TileRotationEnum.E:
                    return Enums.TileRotationEnum.N;
                case Enums.TileRotationEnum.S:
                    return Enums.TileRotationEnum.E;
                case Enums.TileRotationEnum.W:
                    return Enums.TileRotationEnum.S;
                default:
                    return rotationEnum;
            }
        }

        public static void AlignRotationToVisual(UnityEngine.Transform transform, Enums.TileRotationEnum rotationEnum)
        {
            transform.rotation = new UnityEngine.Quaternion(0, 0, 0, 1);
        }

        public static UnityEngine.Quaternion RandomRotationQuaternion()
        {
            Enums.TileRotationEnum rotationEnum = RandomRotationEnum();
            return ConversionHelper.RotationEnumToRotation(rotationEnum);
        }

        public static Enums.TileRotationEnum RandomRotationEnum()
        {
            // Random.Range with integer arguments excludes the maximum, so this yields 0 to 3,
            // which are the four enum values numbered in that range.
            return (Enums.TileRotationEnum)UnityEngine.Random.Range(0, 4);
        }

        public static Enums.TileRotationEnum RandomGridWallRotationEnum()
        {
            // This yields only 0 or 1, so just the two lowest-numbered rotations can come out.
            return (Enums.TileRotationEnum)UnityEngine.Random.Range(0, 2);
        }
    }
}
