/*
 * Describes one square terrain tile by an id, four whole-step corner heights, and its coordinates
 * both inside its chunk and in the world. Every position property derives from these fields on
 * each read and nothing is cached, so changing a field changes all derived corners and the center
 * at once.
 */
using System;
using UnityEngine;

namespace Galrevia.World.Data
{
    [Serializable]
    public class TerrainTile
    {
        public byte id;

        public byte bl;
        public byte br;
        public byte tl;
        public byte tr;

        public Vector2Int localCoords;
        public Vector2Int worldCoords;

        public const float Size = 3;
        /// <summary>
        /// HeightStep is half of Size (1.5) and does two jobs: it is one height unit in y, and it
        /// is the offset from a tile's corner to its center in x and z.
        /// </summary>
        public const float HeightStep = Size / 2;

        /// <summary>
        /// Example: worldCoords (2,5) gives x = 2*3+1.5 = 7.5 and z = 5*3+1.5 = 16.5, with y taken
        /// from AverageHeight.
        /// </summary>
        public Vector3 Center => new Vector3(
                (worldCoords.x * Size) + HeightStep,
                AverageHeight,
                (worldCoords.y * Size) + HeightStep
            );

        /// <summary>
        /// The Local corners measure from the chunk origin via localCoords, while the world
        /// versions below use the same formulas on worldCoords.
        /// </summary>
        public Vector3 LocalBottomLeft => new Vector3((localCoords.x * Size), bl * HeightStep, (localCoords.y * Size));
        public Vector3 LocalBottomRight => new Vector3((localCoords.x * Size) + Size, br * HeightStep, (localCoords.y * Size));
        public Vector3 LocalTopLeft => new Vector3((localCoords.x * Size), tl * HeightStep, (localCoords.y * Size) + Size);
        public Vector3 LocalTopRight => new Vector3((localCoords.x * Size) + Size, tr * HeightStep, (localCoords.y * Size) + Size);

        public Vector3 BottomLeft => new Vector3((worldCoords.x * Size), bl * HeightStep, (worldCoords.y * Size));
        public Vector3 BottomRight => new Vector3((worldCoords.x * Size) + Size, br * HeightStep, (worldCoords.y * Size));
        public Vector3 TopLeft => new Vector3((worldCoords.x * Size), tl * HeightStep, (worldCoords.y * Size) + Size);
        public Vector3 TopRight => new Vector3((worldCoords.x * Size) + Size, tr * HeightStep, (worldCoords.y * Size) + Size);

        /// <summary>
        /// The bytes are summed as int before scaling, so the sum cannot wrap; heights 2,2,4,4 give
        /// 12*1.5/4 = 4.5.
        /// </summary>
        public float AverageHeight => (bl + br + tl + tr) * HeightStep / 4f;

        public bool IsFlat => bl == br && bl == tl && bl == tr;

        public TerrainChunk Chunk { get; private set; }

        /// <summary>
        /// The corner heights are copied as byte values, so later changes to the passed heights
        /// object do not reach this tile.
        /// </summary>
        public TerrainTile(byte id, TileHeightData heights, Vector2Int localCoords, Vector2Int worldCoords, TerrainChunk chunk)
        {
            this.id = id;
            this.bl = heights.bl;
            this.br = heights.br;
            this.tl = heights.tl;
            this.tr = heights.tr;
            this.localCoords = localCoords;
            this.worldCoords = worldCoords;
            Chunk = chunk;
        }
    }
}
