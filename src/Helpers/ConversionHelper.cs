/*
 * Converts between tile rotations, Euler angles and quaternions, and between local scene positions
 * and tile grid coordinates. Grid cells are 10 units wide. LocalPositionToTilePosition and
 * TilePositionToLocalPosition use the same half-cell offset, so a cell centre converts back to the
 * same tile.
 */
using DungeonTiles;
using Enums;
using UnityEngine;

namespace Helpers
{
    public class ConversionHelper
    {
        public static TileRotationEnum EulerianDegreesToRotationEnum(float degrees)
        {
            // Normalises the angle to [0, 360): the remainder keeps its sign, so -90 stays -90 and
            // then becomes 270. Each rotation accepts 5 degrees either side, and anything else,
            // such as 45, logs an error and falls back to N.
            degrees %= 360f;
            if (degrees < 0) degrees = 360f + degrees;
            if (degrees is > 355 or > -5 and < 5) return TileRotationEnum.N;
            if (degrees is > 85 and < 95) return TileRotationEnum.E;
            if (degrees is > 175 and < 185) return TileRotationEnum.S;
            if (degrees is > 265 and < 275) return TileRotationEnum.W;
            Debug.LogError("NON SUPPOERTE DEGREE_TO_ROTATION : " + degrees);
            return TileRotationEnum.N;
        }

        public static float RotationEnumToEulerianDegrees(TileRotationEnum rotationEnum)
        {
            switch (rotationEnum)
            {
                case TileRotationEnum.N:
                    return 0;
                case TileRotationEnum.E:
                    return 90;
                case TileRotationEnum.S:
                    return 180;
                case TileRotationEnum.W:
                    return 270;
            }

            // Rotation values outside the four cases yield 0 degrees.
            return 0;
        }

        public static TileRotationEnum ReverseRotation(TileRotationEnum rotationEnum)
        {
            // Returns the opposite turn: E and W swap, while N and S map to themselves because a
            // half turn is its own inverse. Unknown values give N.
            switch (rotationEnum)
            {
                case TileRotationEnum.N:
                    return TileRotationEnum.N;
                case TileRotationEnum.E:
                    return TileRotationEnum.W;
                case TileRotationEnum.S:
                    return TileRotationEnum.S;
                case TileRotationEnum.W:
                    return TileRotationEnum.E;
            }

            return TileRotationEnum.N;
        }

        public static Quaternion RotationEnumToRotation(TileRotationEnum rotationEnum)
        {
            switch (rotationEnum)
            {
                case TileRotationEnum.N:
                    return Quaternion.Euler(0, 0, 0);
                case TileRotationEnum.E:
                    return Quaternion.Euler(0, 90, 0);
                case TileRotationEnum.S:
                    return Quaternion.Euler(0, 180, 0);
                case TileRotationEnum.W:
                    return Quaternion.Euler(0, 270, 0);
            }

            return Quaternion.Euler(0, 0, 0);
        }

        /// <summary>
        /// Classifies a local point near a tile edge into one connection flag. Points with both x
        /// and z within -4.7 to 4.7 stay 0 and return false, while any x above 4.7 always yields E1
        /// or E2. Example: (5, 0, 1) gives E2, and (3, 0, 5) gives N2.
        /// </summary>
        public static bool PositionToConnectionEnum(Vector3 position, out TileConnectionsEnum connectionsEnum)
        {
            connectionsEnum = 0;

            var positionX = position.x;
            var positionZ = position.z;
            if (positionX > 4.7)
            {
                if (positionZ > 2.4)
                    connectionsEnum = TileConnectionsEnum.E1;
                else
                    connectionsEnum = TileConnectionsEnum.E2;
            }
            else if (positionX > 2.4)
            {
                if (positionZ > 4.7)
                    connectionsEnum = TileConnectionsEnum.N2;
                else if (positionZ < -4.7) connectionsEnum = TileConnectionsEnum.S1;
            }
            else if (positionX < -4.7)
            {
                if (positionZ > 2.4)
                    connectionsEnum = TileConnectionsEnum.O2;
                else
                    connectionsEnum = TileConnectionsEnum.O1;
            }
            else if (positionZ > 4.7)
            {
                connectionsEnum = TileConnectionsEnum.N1;
            }
            else if (positionZ < -4.7)
            {
                connectionsEnum = TileConnectionsEnum.S2;
            }

            return connectionsEnum != 0;
        }

        public static TilePosition LocalPositionToTilePosition(Vector3 localPosition)
        {
            // Divides by the 10-unit cell size and adds half a cell, so x = 15 gives 2.0 and tile
            // 2. The returned rotation is always N.
            var tileX = Mathf.RoundToInt(localPosition.x / 10f + 0.5f);
            var tileZ = Mathf.RoundToInt(localPosition.z / 10f + 0.5f);

            return new TilePosition(tileX, tileZ, TileRotationEnum.N);
        }

        public static Vector3 TilePositionToLocalPosition(TilePosition tilePosition, float z = 0)
        {
            
            // Inverse of LocalPositionToTilePosition: tile 2 gives (2 - 0.5) * 10 = 15. The tile's
            // y becomes the vector's z, and the parameter named z fills the vector's y.
            var xPosition = (tilePosition.x - .5f) * 10f;
            var yPosition = (tilePosition.y - .5f) * 10f;
            
            return new Vector3(xPosition, z, yPosition);
        }

        public static Vector3 GridWallPositionToLocalPosition(TilePosition tilePosition, float z = 0)
        {
            // Unlike TilePositionToLocalPosition, there is no half-cell offset and x is moved back
            // one cell: tile (2, 3) gives (10, z, 30).
            var xPosition = (tilePosition.x-1) * 10f;
            var yPosition = tilePosition.y * 10f;
            
            return new Vector3(xPosition, z, yPosition);
        }
    }
}
