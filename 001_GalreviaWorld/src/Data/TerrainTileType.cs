/*
 * Asset pairing a tile type id with a sprite column and row, creatable from the asset menu.
 */
using UnityEngine;

namespace Galrevia.World.Data
{
    [CreateAssetMenu(menuName = "Galrevia World Data/Terrain Tile Type")]
    public class TerrainTileType : ScriptableObject
    {
        public byte id;

        public int spriteCol;
        public int spriteRow;
    }
}
