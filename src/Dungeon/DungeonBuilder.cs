/*
 * Turns a setup board laid out in the scene into a DungeonDefinition: the board size comes from
 * the scale of its DungeonBoard child, grid walls and tiles come from the setup board's direct
 * children tagged by EntityType, and their world positions are converted to grid cells. Walls must
 * pass Chance.Success, fixed tiles and randomly chosen tile definitions must pass a group presence
 * filter, and every cell left empty gets a blank DungeonTileSource. Build computes the size first,
 * since the wall and tile conversions both centre positions on it.
 */
using System.Collections.Generic;
using System.Linq;
using DungeonTiles;
using Entities;
using Enums;
using Helpers;
using UnityEngine;
using Utils;

namespace Dungeon
{
	public class DungeonBuilder : MonoBehaviour
	{
		[SerializeField] private GameObject _interactionGridElement;

		public DungeonDefinition Build(DungeonSource dungeonSource)
		{
			var dungeonDefinition = new DungeonDefinition();

			var dungeonSize = ComputeDungeonSize(dungeonSource);

			dungeonDefinition.SetGameMode(dungeonSource.GameMode);
			dungeonDefinition.SetSizeX((int)dungeonSize.x);
			dungeonDefinition.SetSizeY((int)dungeonSize.y);

			dungeonDefinition.SetGridWallSourceList(BuildGridWallDefinition(dungeonSource, dungeonSize));
			dungeonDefinition.SetDungeonTileSourceMatrix(BuildTileDefinitionMatrix(dungeonSource, dungeonSize));

			return dungeonDefinition;
		}

		private Vector2 ComputeDungeonSize(DungeonSource dungeonSource)
		{
			var dungeonBoardTransform = dungeonSource.DungeonSetupBoard.transform.Find("DungeonBoard");

			if (dungeonBoardTransform == null)
			{
				Debug.LogError("DUNGEON BUILDER : Missing DungeonBoard object");
			}

			// One unit of localScale equals ten cells: a DungeonBoard scaled (0.8, 1, 1.2) gives
			// an 8 by 12 board, and the scene's z axis becomes the grid's y.
			var dungeonSize = dungeonBoardTransform.localScale * 10;
			Debug.Log($"DUNGEON BUILDER : DungeonBoard size {(int)dungeonSize.x},{(int)dungeonSize.z}");
			return new Vector2(dungeonSize.x, dungeonSize.z);
		}

		private List<DungeonGridWallSource> BuildGridWallDefinition(DungeonSource dungeonSource, Vector2 size)
		{
			var gridWallSourceList = new List<DungeonGridWallSource>();

			var gridWallTransformList = GetChildrenOfType(dungeonSource.DungeonSetupBoard.transform, EntityTypeEnum.GRID_WALL);

			foreach (var gridWallTransform in gridWallTransformList)
			{
				// Walls failing Chance.Success are dropped from this build.
				if(!Chance.Success(gridWallTransform, true))
				{
					continue;
				}

				var gridWallPosition = GetWallGridPositionFromPosition(gridWallTransform.position, size);
				// Wall cells are truncated rather than rounded and then shifted one column right:
				// on an 8-wide board a wall at x = -3 gives -3 + 4 - 0.5 = 0.5, truncated to 0,
				// then 1.
				gridWallPosition.x++;
				var wallRotationEnum = ConversionHelper.EulerianDegreesToRotationEnum(gridWallTransform.rotation.eulerAngles.y);
				var gridWallSource = new DungeonGridWallSource();
				gridWallSource.SetPosition(gridWallPosition);
				gridWallSource.SetRotation(wallRotationEnum);
				gridWallSourceList.Add(gridWallSource);
			}

			return gridWallSourceList;
		}

		/// <summary>
		/// Scans only the direct children of the parent, keeping those whose EntityType component
		/// matches the filter; children without the component are ignored.
		/// </summary>
		private List<Transform> GetChildrenOfType(Transform parentTranform, EntityTypeEnum filterType)
		{
			var result = new List<Transform>();

			for (int i = 0; i < parentTranform.childCount; i++)
			{
				Transform child = parentTranform.GetChild(i);

				if (child.TryGetComponent<EntityType>(out EntityType entityType))
				{
					if (entityType.Type.Equals(filterType))
					{
						result.Add(child);
					}
				}
			}
			return result;
		}

		private DungeonTileSource[,] BuildTileDefinitionMatrix(DungeonSource dungeonSource, Vector2 size)
		{
			var tileSourceMatrix = new DungeonTileSource[(int)size.x, (int)size.y];

			var tilePositioningList = new List<DungeonTilePositioning>();

			// First, add the fixed tile (relevant for setup mode where fixed tiles have to be considered)
			var dungeonTileTransformList = GetChildrenOfType(dungeonSource.DungeonSetupBoard.transform, EntityTypeEnum.DUNGEON_TILE);

			// Second, add the tile definitions
			var dungeonTileDefinitionTransformList = GetChildrenOfType(dungeonSource.DungeonSetupBoard.transform, EntityTypeEnum.DUNGEON_TILE_DEFINITION);

			// Keep only the tiles and tile definitions that pass the group presence filter
			var groupPresenceObjectSet = new HashSet<Transform>(GroupPresenceHelper.FilterByGroupPresence(dungeonTileTransformList.Concat(dungeonTileDefinitionTransformList)));

			foreach (var dungeonTileTransform in dungeonTileTransformList.Where(groupPresenceObjectSet.Contains))
			{
				tilePositioningList.Add(new DungeonTilePositioning()
				{
					TilePrefab = dungeonTileTransform.gameObject,
					Position = dungeonTileTransform.position,
					Rotation = dungeonTileTransform.rotation
				});
			}

			// Fixed tiles are listed before random ones, so on a shared cell the fixed tile wins.
			tilePositioningList.AddRange(GetRandomTileList(dungeonTileDefinitionTransformList.Where(groupPresenceObjectSet.Contains)));

			foreach (var tilePositioning in tilePositioningList)
			{
				if (!tilePositioning.TilePrefab)
				{
					Debug.LogError("DUNGEON BUILDER : TilePositioning : Missing tile prefab");
					continue;
				}

				var gridPosition = GetTileGridPositionFromPosition(tilePositioning.Position, size);

				var tileSource = new DungeonTileSource();
				tileSource.SetDungeonTilePrefab(tilePositioning.TilePrefab);
				tileSource.SetPosition(gridPosition);
				tileSource.SetRotation(ConversionHelper.EulerianDegreesToRotationEnum(tilePositioning.Rotation.eulerAngles.y));

				// On a duplicate cell the entry already in the matrix stays and the later one is
				// only logged.
				if (tileSourceMatrix[tileSource.X, tileSource.Y] != null)
				{
					Debug.LogError($"DUNGEON BUILDER : DungeonTile : Duplicate tile position at {gridPosition} : {tileSource.DungeonTilePrefab.name} replaces {tileSourceMatrix[tileSource.X, tileSource.Y].DungeonTilePrefab.name}");
				}
				else
				{
					tileSourceMatrix[tileSource.X, tileSource.Y] = tileSource;
				}
			}

			FillEmptyTiles(dungeonSource, size, tileSourceMatrix);

			return tileSourceMatrix;
		}

		private List<DungeonTilePositioning> GetRandomTileList(IEnumerable<Transform> tileDefinitionTransformList)
		{
			List<DungeonTilePositioning> tilePositioningList = new List<DungeonTilePositioning>();

			foreach (var tileDefinition in tileDefinitionTransformList)
			{
				if (!tileDefinition.TryGetComponent(out DungeonTileDefinition definition))
				{
					Debug.LogError($"DUNGEON BUILDER : DungeonTileDefinition : Missing DungeonTileDefinition component");
					continue;
				}

				// A definition that selects no prefab adds nothing and its cell is left for
				// FillEmptyTiles; a chosen tile gets a random rotation, not the definition's own.
				if (definition.TrySelectDungeonTilePrefab(out var selectedTilePrefab))
				{
					tilePositioningList.Add(new DungeonTilePositioning()
					{
						TilePrefab = selectedTilePrefab,
						Position = tileDefinition.position,
						Rotation = RotationHelper.RandomRotationQuaternion()
					});
				}
			}

			return tilePositioningList;
		}

		private void FillEmptyTiles(DungeonSource dungeonSource, Vector2 size, DungeonTileSource[,] tileSourceMatrix)
		{
			// Every null cell becomes an empty DungeonTileSource from BuildCommonTile, so the
			// returned matrix has no null entries.
			for (int x = 0; x < size.x; x++)
			{
				for (int y = 0; y < size.y; y++)
				{
					if (tileSourceMatrix[x, y] == null)
					{
						tileSourceMatrix[x, y] = BuildCommonTile(dungeonSource);
					}
				}
			}
		}

		private GridPosition GetTileGridPositionFromTranform(Transform transform, Vector2 size)
		{
			return GetTileGridPositionFromPosition(transform.position, size);
		}

		/// <summary>
		/// Tile cells round to the nearest integer: on an 8-wide board a tile centred at x = -3.5
		/// maps to -3.5 + 4 - 0.5 = 0, the first column.
		/// </summary>
		private GridPosition GetTileGridPositionFromPosition(Vector3 position, Vector2 size)
		{
			return new GridPosition(
				Mathf.RoundToInt(position.x + size.x / 2 - 0.5f),
				Mathf.RoundToInt(position.z + size.y / 2 - 0.5f));
		}

		private GridPosition GetWallGridPositionFromPosition(Vector3 position, Vector2 size)
		{
			return new GridPosition(
				(int)(position.x + size.x / 2 - 0.5f),
				(int)(position.z + size.y / 2 - 0.5f));
		}

		private DungeonTileSource BuildCommonTile(DungeonSource dungeonSource)
		{
			return new DungeonTileSource();
		}
	}
}
