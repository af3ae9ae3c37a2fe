/*
 * Builds and manages a square grid of terrain chunks from GameTerrainData. Initialize creates one
 * TerrainChunk per grid cell and stores them row-major in _chunks. Construct and
 * ActivateVisibleChunks then enable only the chunks within ChunkViewDistance of the visible-region
 * centre and tell Entities which ones are visible. Tile operations (heights, walkmap, paintmap,
 * lookups) take global tile coordinates, split them into a chunk coordinate and a local
 * coordinate, and forward the call to that chunk. ReconstructDirtyChunks rebuilds only chunks
 * flagged dirty, and GetFullData writes chunk state back into Data. Initialize must run first,
 * because every lookup reads _chunks or Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galrevia.World.Data;
using UnityEngine;

namespace Galrevia.World {
    /// <summary>
    ///     The main terrain component. Uses a 2D grid of chunk world coords, where
    ///     chunk world coords (0, 0) grid coords (0, 0), and the way you access the list
    ///     is at (x=0, y) = (_size * y + 0)
    /// </summary>
    public class TerrainComponent : MonoBehaviour {
        /// <summary>
        /// Layer names for LayerMask lookups; LayerName feeds both the terrain layer set in Awake
        /// and the raycast mask in GetHeightAtPosition.
        /// </summary>
        public static string LayerName = "Terrain";
        public static string EntityLayerName = "Entity";
        public static string PropLayerName = "Prop";
        public static string AudioSourceLayerName = "AudioSource";

        public static int MaxWorldSize = 100;

        /// <summary>
        /// Used until Initialize applies data.SeaLevel.
        /// </summary>
        private const int DefaultSeaLevel = 3;

        [SerializeField] private string _surfaceObjectTag = "TerrainSurface";

        [SerializeField] private string _sideObjectTag = "TerrainSide";

        [SerializeField] private EntitiesComponent _entities;

        /// <summary>
        /// Chunks per side of the grid; Initialize overwrites the serialized value with data.Size,
        /// so the grid holds Size * Size chunks.
        /// </summary>
        [SerializeField] private int _size = 8;

        /// <summary>
        /// Row-major: the chunk at grid (x, y) sits at index y * _size + x, which is the order
        /// Initialize adds chunks and GetChunk reads them.
        /// </summary>
        private readonly List<TerrainChunk> _chunks = new();

        [SerializeField] private Material _surfaceMaterial;

        [SerializeField] private Material _sideMaterial;

        [SerializeField] private GameObject _waterPlane;

        private LayerMask _layer;

        /// <summary>
        /// Centre of the visible square, in chunk coordinates; only SetVisibleChunkRegion changes
        /// it.
        /// </summary>
        private Vector2Int _visibleRegionChunkCoords = new(0, 0);

        public GameTerrainData Data { get; private set; }

        public EntitiesComponent Entities => _entities;

        public GalreviaResources Resources { get; private set; }

        public int SeaLevel { get; private set; } = DefaultSeaLevel;
        /// <summary>
        /// Half-width of the visible square in chunks: with 3, a block of up to 7 x 7 chunks around
        /// the centre is active.
        /// </summary>
        public int ChunkViewDistance { get; set; } = 3;

        public GameObject WaterPlane => _waterPlane;

        public Material SurfaceMaterial => _surfaceMaterial;

        public Material SideMaterial => _sideMaterial;

        public string SurfaceObjectTag => _surfaceObjectTag;

        public string SideObjectTag => _sideObjectTag;

        /// <summary>
        /// Pixel sizes of single sprites; the spritesheet sizes below are read from the materials'
        /// textures in Initialize.
        /// </summary>
        public float TileSpriteWidth { get; private set; } = 128;

        public float TileSpriteHeight { get; private set; } = 128;

        public float TileSideSpriteWidth { get; private set; } = 128;

        public float TileSideSpriteHeight { get; private set; } = 64;

        public LayerMask Layer => _layer;

        public int Size => _size;

        public IReadOnlyList<TerrainChunk> Chunks => _chunks;

        public Vector2Int VisibleRegionChunkCoords => _visibleRegionChunkCoords;

        public bool IsPropCollidersEnabled { get; set; }

        public float TileSpritesheetWidth { get; private set; }
        public float TileSpritesheetHeight { get; private set; }
        public float TileSideSpritesheetHeight { get; private set; }

        /// <summary>
        /// Whole surface sprites per spritesheet row, truncated: a 1000-pixel-wide sheet with
        /// 128-pixel sprites gives 7.
        /// </summary>
        public int TileSpritesInRow => (int)(TileSpritesheetWidth / TileSpriteWidth);

        public void Initialize(GameTerrainData data, GalreviaResources resources, int chunkViewDistance) {
            ChunkViewDistance = chunkViewDistance;

            // Both materials need a main texture, or these reads fail before any chunk is built.
            TileSpritesheetWidth = SurfaceMaterial.mainTexture.width;
            TileSpritesheetHeight = SurfaceMaterial.mainTexture.height;
            TileSideSpritesheetHeight = SideMaterial.mainTexture.height;

            Data = data;
            Resources = resources;
            _size = data.Size;

            // false: the walkmap is not regenerated here, because the chunks are about to be
            // replaced.
            SetSeaLevel(data.SeaLevel, false);

            // Clean old chunks, if any
            foreach (var chunk in _chunks) chunk.Deconstruct();
            // Deconstruct and then clear, so a rebuild (as from ResizeTerrain) doesn't keep the
            // old chunks alongside the new ones.
            _chunks.Clear();

            // y outer and x inner, so chunks are appended in the row-major order GetChunk indexes
            // into.
            for (var y = 0; y < _size; y++) {
                for (var x = 0; x < _size; x++) {
                    var chunkWorldCoords = new Vector2Int(x, y);
                    if (!data.Chunks.ContainsKey(chunkWorldCoords)) {
                        Debug.LogError($"No chunk data at ({x}, {y})");
                        // A missing or null entry stops the whole build: the chunks created so far
                        // stay in _chunks, and Construct is not called.
                        return;
                    }

                    var chunkData = data.Chunks[chunkWorldCoords];
                    if (chunkData == null) {
                        Debug.LogError($"Chunk data for ({x}, {y}) was null");
                        return;
                    }

                    var chunk = new TerrainChunk(this, chunkData);
                    chunk.CreateTiles();
                    _chunks.Add(chunk);
                }
            }

            // Destroys leftover child objects and activates the chunks in the visible region.
            Construct();
        }

        /// <summary>
        /// Edits the keys of Data.Chunks to fit a newSize x newSize square, then rebuilds
        /// everything through Initialize.
        /// </summary>
        public void ResizeTerrain(int newSize) {
            // Compares against Data.Size, the size the current chunks were built from.
            if (newSize == Data.Size) {
                return;
            }

            if (newSize > Data.Size) {
                // Growing: every missing cell of the new square gets fresh chunk data built as (x,
                // y, 0); existing cells keep their data.
                for (var y = 0; y < newSize; y++) {
                    for (var x = 0; x < newSize; x++) {
                        var chunkWorldCoords = new Vector2Int(x, y);
                        if (!Data.Chunks.ContainsKey(chunkWorldCoords)) {
                            var newChunkData = new GameTerrainChunkData(x, y, 0);
                            Data.Chunks.Add(chunkWorldCoords, newChunkData);
                        }
                    }
                }
            } else {
                // Shrinking: drops the data for cells with x or y at or beyond newSize. Example:
                // going from 8 to 6 removes 64 - 36 = 28 entries.
                for (var y = 0; y < Data.Size; y++) {
                    for (var x = 0; x < Data.Size; x++) {
                        var chunkWorldCoords = new Vector2Int(x, y);
                        if (x >= newSize || y >= newSize) {
                            if (Data.Chunks.ContainsKey(chunkWorldCoords)) {
                                Data.Chunks.Remove(chunkWorldCoords);
                            }
                        }
                    }
                }
            }

            Data.Size = newSize;
            // Rebuilds every chunk from the edited Data, keeping the current resources and view
            // distance.
            Initialize(Data, Resources, ChunkViewDistance);
        }

        private void Awake() {
            // NameToLayer returns a layer index, which is kept here in a LayerMask.
            _layer = LayerMask.NameToLayer(LayerName);
        }

        public float GetHeightAtPosition(Vector3 pos, bool useWaterPlane = false) {
            var layerMask = 0;
            if (useWaterPlane) {
                layerMask = LayerMask.GetMask(LayerName, "Water");
            } else {
                layerMask = LayerMask.GetMask(LayerName);
            }

            // Casts straight down from 100 units above pos for at most 100 units, so only surfaces
            // between pos.y and pos.y + 100 are found. With useWaterPlane the Water layer is in
            // the mask too, so the water surface can be hit. A miss returns 0.
            if (Physics.Raycast(pos + new Vector3(0, 100.0f, 0), -Vector3.up, out var hit, 100f,
                    layerMask)) {
                return hit.point.y;
            }

            return 0;
        }

        public TerrainChunk GetChunk(int x, int y) {
            // Anything outside 0..Size-1 on either axis gives null. Otherwise the row-major list
            // is read: with size 8, (3, 2) is index 2 * 8 + 3 = 19.
            if (x < 0 || x >= _size || y < 0 || y >= _size) {
                return null;
            }

            var chunkIndex = y * _size + x;
            return _chunks[chunkIndex];
        }

        public TerrainChunk GetChunk(Vector2 coords) {
            // The casts truncate toward zero, so (-0.5, 1) becomes (0, 1) rather than an
            // out-of-range -1.
            return GetChunk((int)coords.x, (int)coords.y);
        }

        public Vector2Int WorldPositionToChunkCoords(Vector3 pos) {
            // FloorToInt keeps negative positions in negative chunks instead of rounding them
            // toward chunk 0.
            var chunkX = Mathf.FloorToInt(pos.x / TerrainTile.Size / TerrainChunk.Size);
            var chunkY = Mathf.FloorToInt(pos.z / TerrainTile.Size / TerrainChunk.Size);
            return new Vector2Int(chunkX, chunkY);
        }

        /// <summary>
        ///     Global, world-position of tiles
        /// </summary>
        /// <param name="pos">Tile position, e.g. (Vector3.position / 3.0f)</param>
        /// <returns></returns>
        public Vector2Int WorldPositionToTileCoords(Vector3 pos) {
            var tileX = Mathf.FloorToInt(pos.x / TerrainTile.Size);
            var tileY = Mathf.FloorToInt(pos.z / TerrainTile.Size);
            return new Vector2Int(tileX, tileY);
        }

        public Vector2Int TileCoordsToChunkCoords(Vector2Int tileCoords) {
            // Dividing as float and then flooring maps tile -1 to chunk -1, where integer division
            // would give 0.
            var chunkX = Mathf.FloorToInt(tileCoords.x / (float)TerrainChunk.Size);
            var chunkY = Mathf.FloorToInt(tileCoords.y / (float)TerrainChunk.Size);
            return new Vector2Int(chunkX, chunkY);
        }

        /// <param name="worldTileCoords">Global, world-position tile coords</param>
        /// <param name="walkability"></param>
        public void WriteToWalkmap(Vector2Int worldTileCoords, byte walkability) {
            // A negative tile gives a negative chunk, which GetChunk rejects. So the % below only
            // ever sees non-negative coordinates and yields the position inside the chunk: if
            // TerrainChunk.Size were 8, tile 19 would be chunk 2, local 3.
            var chunkX = Mathf.FloorToInt(worldTileCoords.x / (float)TerrainChunk.Size);
            var chunkY = Mathf.FloorToInt(worldTileCoords.y / (float)TerrainChunk.Size);
            var chunkCoords = new Vector2Int(chunkX, chunkY);
            var chunk = GetChunk(chunkCoords);
            if (chunk == null) {
                Debug.Log($"No chunk found for tile at ({worldTileCoords.x}, {worldTileCoords.y})");
                return;
            }

            var localX = worldTileCoords.x % TerrainChunk.Size;
            var localY = worldTileCoords.y % TerrainChunk.Size;
            chunk.WriteToWalkmap(localX, localY, walkability);
        }

        /// <param name="worldTileCoords">Global, world-position tile coords</param>
        /// <param name="tileId"></param>
        public void WriteToPaintmap(Vector2Int worldTileCoords, byte tileId) {
            // Same world-to-chunk split as WriteToWalkmap.
            var chunkX = Mathf.FloorToInt(worldTileCoords.x / (float)TerrainChunk.Size);
            var chunkY = Mathf.FloorToInt(worldTileCoords.y / (float)TerrainChunk.Size);
            var chunkCoords = new Vector2Int(chunkX, chunkY);
            var chunk = GetChunk(chunkCoords);
            if (chunk == null) {
                Debug.Log($"No chunk found for tile at ({worldTileCoords.x}, {worldTileCoords.y})");
                return;
            }

            var localX = worldTileCoords.x % TerrainChunk.Size;
            var localY = worldTileCoords.y % TerrainChunk.Size;
            chunk.WriteToPaintmap(localX, localY, tileId);
        }

        /// <param name="tileCoords">Global world coords</param>
        /// <returns></returns>
        public TerrainTile GetTile(Vector2Int tileCoords) {
            // Same split as WriteToWalkmap, but out-of-range tiles return null without logging;
            // SmoothTile relies on this for neighbours past the map edge.
            var chunkX = Mathf.FloorToInt(tileCoords.x / (float)TerrainChunk.Size);
            var chunkY = Mathf.FloorToInt(tileCoords.y / (float)TerrainChunk.Size);
            var chunkCoords = new Vector2Int(chunkX, chunkY);
            var chunk = GetChunk(chunkCoords);
            if (chunk == null) {
                return null;
            }

            var localX = tileCoords.x % TerrainChunk.Size;
            var localY = tileCoords.y % TerrainChunk.Size;
            return chunk.GetTile(new Vector2Int(localX, localY));
        }

        public IReadOnlyList<TerrainChunk> GetActiveChunks() {
            // Builds a new list on every call, filtered by each chunk's IsActive.
            return Chunks.Where(x => x.IsActive).ToList();
        }

        public GameTerrainData GetFullData() {
            foreach (var chunk in _chunks) {
                // Replaces each chunk's entry with its current data; the same Data object is
                // returned, not a copy.
                Data.Chunks[chunk.Coords] = chunk.GetFullData();
            }

            return Data;
        }

        public void GenerateAndConstruct() {
        }

        public void GenerateWalkmap() {
            foreach (var chunk in Chunks) {
                chunk.GenerateWalkmap();
            }
        }

        public void SmoothTiles() {
            // Calls SmoothTile for every tile of every chunk in list order, so a tile raised
            // earlier can in turn raise its own neighbours later in the same pass.
            foreach (var chunk in _chunks) {
                foreach (var tile in chunk.Tiles) {
                    SmoothTile(tile.worldCoords);
                }
            }
        }

        /// <param name="x">Chunk X</param>
        /// <param name="y">Chunk Y</param>
        /// <returns>Whether specified chunk is in the visible region of the map</returns>
        public bool IsChunkInVisibleRegion(int x, int y) {
            // Inclusive square around the centre: centre (5, 5) with radius 3 accepts x and y from
            // 2 to 8.
            var radius = ChunkViewDistance;
            var min = _visibleRegionChunkCoords.x - radius;
            var minY = _visibleRegionChunkCoords.y - radius;
            var max = _visibleRegionChunkCoords.x + radius;
            var maxY = _visibleRegionChunkCoords.y + radius;

            return x >= min && x <= max && y >= minY && y <= maxY;
        }

        public void SetVisibleChunkRegion(Vector2Int chunkCoords) {
            // If the centre is unchanged, the chunks are not reactivated and Entities is not
            // notified.
            if (_visibleRegionChunkCoords == chunkCoords) {
                return;
            }

            _visibleRegionChunkCoords = chunkCoords;
            ActivateVisibleChunks();
        }

        public void SmoothTile(Vector2Int tileWorldCoords) {
            // Fetches self and its eight neighbours. Wherever a neighbour's bl, br, tl or tr is
            // below the self value it is compared with, that neighbour's matching area is raised
            // by exactly 1. Example: self.tl 5 and north.bl 2 lift north's BottomLeft to 3, so a
            // large step needs several passes. Self is only read here, and neighbours that are off
            // the map come back null and are skipped.
            var self = GetTile(tileWorldCoords);
            var north = GetTile(tileWorldCoords + new Vector2Int(0, 1));
            var northWest = GetTile(tileWorldCoords + new Vector2Int(-1, 1));
            var northEast = GetTile(tileWorldCoords + new Vector2Int(1, 1));
            var south = GetTile(tileWorldCoords + new Vector2Int(0, -1));
            var southWest = GetTile(tileWorldCoords + new Vector2Int(-1, -1));
            var southEast = GetTile(tileWorldCoords + new Vector2Int(1, -1));
            var east = GetTile(tileWorldCoords + new Vector2Int(1, 0));
            var west = GetTile(tileWorldCoords + new Vector2Int(-1, 0));
            if (north != null) {
                if (north.bl < self.tl) {
                    north.Chunk.AddTileHeight(north.localCoords, TileSelectionArea.BottomLeft, 1);
                }

                if (north.br < self.tr) {
                    north.Chunk.AddTileHeight(north.localCoords, TileSelectionArea.BottomRight, 1);
                }
            }

            if (northWest != null) {
                if (northWest.br < self.tl) {
                    northWest.Chunk.AddTileHeight(northWest.localCoords, TileSelectionArea.BottomRight, 1);
                }
            }

            if (northEast != null) {
                if (northEast.bl < self.tr) {
                    northEast.Chunk.AddTileHeight(northEast.localCoords, TileSelectionArea.BottomLeft, 1);
                }
            }

            if (south != null) {
                if (south.tl < self.bl) {
                    south.Chunk.AddTileHeight(south.localCoords, TileSelectionArea.TopLeft, 1);
                }

                if (south.tr < self.br) {
                    south.Chunk.AddTileHeight(south.localCoords, TileSelectionArea.TopRight, 1);
                }
            }

            if (southWest != null) {
                if (southWest.tr < self.bl) {
                    southWest.Chunk.AddTileHeight(southWest.localCoords, TileSelectionArea.TopRight, 1);
                }
            }

            if (southEast != null) {
                if (southEast.tl < self.br) {
                    southEast.Chunk.AddTileHeight(southEast.localCoords, TileSelectionArea.TopLeft, 1);
                }
            }

            if (east != null) {
                if (east.bl < self.br) {
                    east.Chunk.AddTileHeight(east.localCoords, TileSelectionArea.BottomLeft, 1);
                }

                if (east.tl < self.tr) {
                    east.Chunk.AddTileHeight(east.localCoords, TileSelectionArea.TopLeft, 1);
                }
            }

            if (west != null) {
                if (west.tr < self.tl) {
                    west.Chunk.AddTileHeight(west.localCoords, TileSelectionArea.TopRight, 1);
                }

                if (west.br < self.bl) {
                    west.Chunk.AddTileHeight(west.localCoords, TileSelectionArea.BottomRight, 1);
                }
            }
        }

        public void Construct() {
            // First delete all existing child objects, e.g. from a previous construction
            foreach (Transform child in transform.Cast<Transform>().ToList()) DestroyImmediate(child.gameObject);

            ActivateVisibleChunks();
        }

        public void ReconstructDirtyChunks() {
            var numReconstructed = 0;

            foreach (var chunk in _chunks) {
                // Only chunks with IsDirty set are rebuilt; the rest are left alone, and the count
                // is logged.
                if (!chunk.IsDirty) {
                    continue;
                }

                chunk.Construct();
                numReconstructed++;
            }

            Debug.Log($"[Terrain] Reconstructed {numReconstructed} chunks.");
        }

        /// <summary>
        ///     This is for placing tiles, wherein we need to inform all tiles on heightmap changes
        /// </summary>
        /// <param name="tileWorldCoords"></param>
        /// <param name="height"></param>
        public void SetTileHeight(Vector2Int tileWorldCoords, int height) {
            // Same world-to-chunk split as WriteToWalkmap; the owning chunk applies the height to
            // the local tile.
            var chunkX = Mathf.FloorToInt(tileWorldCoords.x / (float)TerrainChunk.Size);
            var chunkY = Mathf.FloorToInt(tileWorldCoords.y / (float)TerrainChunk.Size);
            var chunkCoords = new Vector2Int(chunkX, chunkY);
            var chunk = GetChunk(chunkCoords);
            if (chunk == null) {
                Debug.Log($"No chunk found for tile at ({tileWorldCoords.x}, {tileWorldCoords.y})");
                return;
            }

            var localX = tileWorldCoords.x % TerrainChunk.Size;
            var localY = tileWorldCoords.y % TerrainChunk.Size;
            chunk.SetTileHeight(new Vector2Int(localX, localY), height);
        }

        public void AddTileHeight(Vector2Int tileWorldCoords, TileSelectionArea area, int amount) {
            // Like SetTileHeight, but adds amount to the given area of the tile instead of setting
            // a height.
            var chunkX = Mathf.FloorToInt(tileWorldCoords.x / (float)TerrainChunk.Size);
            var chunkY = Mathf.FloorToInt(tileWorldCoords.y / (float)TerrainChunk.Size);
            var chunkCoords = new Vector2Int(chunkX, chunkY);
            var chunk = GetChunk(chunkCoords);
            if (chunk == null) {
                Debug.Log($"No chunk found for tile at ({tileWorldCoords.x}, {tileWorldCoords.y})");
                return;
            }

            var localX = tileWorldCoords.x % TerrainChunk.Size;
            var localY = tileWorldCoords.y % TerrainChunk.Size;
            chunk.AddTileHeight(new Vector2Int(localX, localY), area, amount);
        }

        public void SetSeaLevel(int newSeaLevel, bool shouldRegenerateWalkmap) {
            SeaLevel = newSeaLevel;
            var waterPlaneYOffset = 0.75f;
            // The water plane's y is newSeaLevel * TerrainTile.HeightStep + 0.75, so the default
            // level 3 gives 3 * HeightStep + 0.75; x and z are set to 0.
            var waterPlaneTargetPosition =
                new Vector3(0, (newSeaLevel * TerrainTile.HeightStep) + waterPlaneYOffset, 0);
            _waterPlane.transform.position = waterPlaneTargetPosition;
            // true regenerates every chunk's walkmap after the water plane moves.
            if (shouldRegenerateWalkmap) {
                GenerateWalkmap();
            }
        }

        /// <summary>
        ///     Determines which chunks are visible and only enables them. Should be executed
        ///     everytime we change the visible central position, e.g. in the Editor or player
        ///     movement, etc.
        /// </summary>
        public void ActivateVisibleChunks() {
            // Every chunk in the grid gets IsActive set, on or off, from the visible square. The
            // active coordinates go to Entities in row-major order, even when the list is empty.
            var visibleChunkCoords = new List<Vector2Int>();
            for (var y = 0; y < _size; y++) {
                for (var x = 0; x < _size; x++) {
                    var chunk = GetChunk(x, y);
                    if (chunk == null) {
                        continue;
                    }

                    chunk.IsActive = IsChunkInVisibleRegion(x, y);
                    if (chunk.IsActive) {
                        visibleChunkCoords.Add(new Vector2Int(x, y));
                    }
                }
            }

            Entities.OnVisibleChunkRegionChanged(visibleChunkCoords);
        }
    }
}
