/*
 * Holds one 16 by 16 square of terrain: its saved data (height, walk and paint maps plus props,
 * audio sources and map blips), the TerrainTile objects built from that data, and the Unity
 * objects and meshes that show it. Editing calls write corner heights and map bytes into Data and
 * set IsDirty, but nothing is rebuilt until Construct runs. Setting IsActive drives the life
 * cycle. True calls Construct, which on first use creates the chunk GameObject and spawns saved
 * props, blips and audio sources, then regenerates the surface and side meshes from the tiles.
 * False calls Deconstruct, which first folds live components back into Data through GetFullData
 * and then destroys the objects. CreateTiles must run before Construct, since mesh building and
 * GetTile read the tile list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galrevia.World.Components;
using Galrevia.World.Data;
using Galrevia.World.Utility;
using UnityEngine;

namespace Galrevia.World
{
    public class TerrainChunk
    {
        /// <summary>
        /// Tiles per chunk edge. Every flat map index is y * Size + x, so each map holds 256
        /// entries and tile (3, 2) sits at index 35.
        /// </summary>
        public const int Size = 16;
        /// <summary>
        /// Written in place by the WriteTo methods, and refreshed from live components by
        /// GetFullData during Deconstruct.
        /// </summary>
        public GameTerrainChunkData Data { get; private set; }
        public TerrainComponent Terrain { get; set; }
        /// <summary>
        /// Null until Construct first runs CreateChunkObject, and null again after Deconstruct
        /// destroys it.
        /// </summary>
        public GameObject GameObject { get; private set; }


        /// <summary>
        /// Filled by CreateTiles in row-major order, matching the flat index used by the maps and
        /// by GetTile.
        /// </summary>
        public IReadOnlyList<TerrainTile> Tiles => _tiles;


        public Vector2Int Coords => _coords;
        /// <summary>
        /// Chunk coords times 16 tiles times TerrainTile.Size. The Vector3 built here is narrowed
        /// to Vector2, and CreateChunkObject puts its y on the world Z axis. With a tile size of 1,
        /// chunk (2, -1) maps to (32, -16).
        /// </summary>
        public Vector2 WorldCoords => new Vector3(_coords.x * Size * TerrainTile.Size, _coords.y * Size * TerrainTile.Size);


        /// <summary>
        /// TileMeshFilter is assigned only by CreateChunkObject, so reading this before the first
        /// Construct dereferences null.
        /// </summary>
        public Mesh TileMesh => TileMeshFilter.sharedMesh;
        public MeshFilter TileMeshFilter { get; private set; }

        /// <summary>
        /// Set by SetTileHeight and AddTileHeight and cleared by Construct. The chunk never
        /// rebuilds itself, so a caller must check this flag and call Construct.
        /// </summary>
        public bool IsDirty { get; set; } = false;
        public bool IsConstructed { get; set; } = false;

        /// <summary>
        /// Activating builds the chunk if needed and deactivating tears it down. Setting true on a
        /// chunk that is already built only re-enables its GameObject and does not rebuild meshes.
        /// </summary>
        public bool IsActive
        {
            get => m_isActive;
            set
            {
                m_isActive = value;
                if (m_isActive && !IsConstructed)
                {
                    Construct();
                }
                else if (!m_isActive && IsConstructed)
                {
                    Deconstruct();
                }

                // After Deconstruct, GameObject is null, so the toggle only reaches a chunk that
                // is built.
                if (GameObject != null)
                {
                    GameObject.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Live components registered through WriteProp, WriteAudioSource and WriteMapBlip;
        /// GetFullData serializes only what these lists hold.
        /// </summary>
        private List<TerrainTile> _tiles = new List<TerrainTile>();
        private List<PropComponent> _propComponents = new List<PropComponent>();
        private List<AudioSourceComponent> _audioSourceComponents = new List<AudioSourceComponent>();
        private List<MapBlipComponent> _mapBlips = new List<MapBlipComponent>();

        private Vector2Int _coords = Vector2Int.zero;
        private MeshRenderer m_surfaceMeshRenderer;
        private MeshCollider m_surfaceMeshCollider;

        private MeshRenderer m_sideMeshRenderer;
        private MeshFilter m_sideMeshFilter;
        private MeshCollider m_sideMeshCollider;

        /// <summary>
        /// Scratch buffers for one mesh pass. Construct replaces them with fresh lists, and the
        /// ToArray calls copy them into the meshes.
        /// </summary>
        private List<Vector3> m_tileVertices = new List<Vector3>();
        private List<int> m_tileTriangles = new List<int>();
        private List<Vector3> m_tileNormals = new List<Vector3>();
        private List<Vector2> m_tileUvs = new List<Vector2>();

        private List<Vector3> m_sideVertices = new List<Vector3>();
        private List<int> m_sideTriangles = new List<int>();
        private List<Vector3> m_sideNormals = new List<Vector3>();
        private List<Vector2> m_sideUvs = new List<Vector2>();

        /// <summary>
        /// Created once per chunk, then cleared and refilled on every Construct, so the filters and
        /// colliders keep pointing at the same Mesh instances.
        /// </summary>
        private Mesh m_tileMesh = new Mesh();
        private Mesh m_sideMesh = new Mesh();

        /// <summary>
        /// Set by AddTileSide; Construct uses it to hide the side object when no wall quad was
        /// produced.
        /// </summary>
        private bool m_hasTileSides = false;

        private bool m_isActive = false;

        /// <summary>
        /// Chunk coordinates come from data.X and data.Y. No Unity objects or tiles are created
        /// here, so CreateTiles and Construct must follow.
        /// </summary>
        public TerrainChunk(TerrainComponent parent, GameTerrainChunkData data)
        {
            Terrain = parent;
            _coords = new Vector2Int(data.X, data.Y);
            Data = data;
        }

        public TileHeightData GetTileHeight(Vector2Int tileLocalCoords)
        {
            return GetTileHeight(tileLocalCoords.x, tileLocalCoords.y);
        }

        public TileHeightData GetTileHeight(int x, int y)
        {
            // Only the flat index is range checked, so an x outside 0..15 lands in a neighbouring
            // row: (16, 0) reads index 16, the entry for tile (0, 1). Any index outside the map
            // yields all four corners at 0 rather than an error.
            int indexY = y * Size;
            int index = indexY + x;
            if (index < 0 || index >= Data.Heightmap.Count)
            {
                return new TileHeightData()
                {
                    bl = 0,
                    br = 0,
                    tl = 0,
                    tr = 0,
                };
            }

            return Data.Heightmap[index];
        }

        public byte GetTileWalkability(Vector2Int tileLocalCoords)
        {
            return GetTileWalkability(tileLocalCoords.x, tileLocalCoords.y);
        }

        public byte GetTileWalkability(int x, int y)
        {
            // Same flat index as GetTileHeight. Out-of-range reads report 0, which GenerateWalkmap
            // treats as blocked.
            int indexY = y * Size;
            int index = indexY + x;
            if (index < 0 || index >= Data.Walkmap.Count)
            {
                return 0;
            }

            return Data.Walkmap[index];
        }

        public byte GetTilePaint(Vector2Int tileLocalCoords)
        {
            return GetTilePaint(tileLocalCoords.x, tileLocalCoords.y);
        }

        public byte GetTilePaint(int x, int y)
        {
            int indexY = y * Size;
            int index = indexY + x;
            // Out-of-range reads return paint 0, so mesh building falls back to the first sprite
            // column.
            if (index < 0 || index >= Data.Paintmap.Count)
            {
                return 0;
            }

            return Data.Paintmap[index];
        }

        public void SetZoneId(ulong zoneId)
        {
            // Writes straight into Data; no dirty flag or rebuild is involved.
            Data.ZoneId = zoneId;
        }

        public void WriteToHeightmap(Vector2Int localCoords, TileHeightData heights)
        {
            WriteToHeightmap(localCoords.x, localCoords.y, heights);
        }

        public void WriteToHeightmap(int x, int y, TileHeightData heights)
        {
            // Writes outside the map are logged and dropped rather than thrown. The TerrainTile
            // objects in Tiles are not touched here, so callers holding a tile must update it too,
            // as SetTileHeight and AddTileHeight do.
            int indexY = y * Size;
            int index = indexY + x;
            if (index < 0 || index >= Data.Heightmap.Count)
            {
                Debug.LogWarning($"Failed to write to heightmap at ({x}, {y})! Index {index} was out of range.");
                return;
            }

            Data.Heightmap[index] = heights;
        }

        public void WriteToWalkmap(Vector2Int tileLocalCoords, byte walkability)
        {
            WriteToWalkmap(tileLocalCoords.x, tileLocalCoords.y, walkability);
        }

        public void WriteToWalkmap(int x, int y, byte walkability)
        {
            int indexY = y * Size;
            int index = indexY + x;
            if (index < 0 || index >= Data.Walkmap.Count)
            {
                Debug.LogWarning($"Failed to write to walkmap at ({x}, {y})! Index {index} was out of range.");
                return;
            }

            Data.Walkmap[index] = walkability;
        }

        public void WriteToPaintmap(Vector2Int tileLocalCoords, byte tileId)
        {
            WriteToPaintmap(tileLocalCoords.x, tileLocalCoords.y, tileId);
        }

        public void WriteToPaintmap(int x, int y, byte tileId)
        {
            // Same flat-index check as the other writers; only the paint byte changes, and tiles
            // already built keep the paint they were created with until CreateTiles runs again.
            int indexY = y * Size;
            int index = indexY + x;
            if (index < 0 || index >= Data.Paintmap.Count)
            {
                Debug.LogWarning($"Failed to write to heightmap at ({x}, {y})! Index {index} was out of range.");
                return;
            }

            Data.Paintmap[index] = tileId;
        }

        public void WriteProp(PropComponent prop)
        {
            // The list allows duplicates. Registering the same component twice makes GetFullData
            // save it twice, and Remove drops only the first match.
            _propComponents.Add(prop);
        }


        public void RemoveProp(PropComponent prop)
        {
            _propComponents.Remove(prop);
        }

        public void WriteAudioSource(AudioSourceComponent audioSource)
        {
            _audioSourceComponents.Add(audioSource);
        }

        public void RemoveAudioSource(AudioSourceComponent audioSource)
        {
            _audioSourceComponents.Remove(audioSource);
        }

        public void WriteMapBlip(MapBlipComponent mapBlip)
        {
            _mapBlips.Add(mapBlip);
        }

        public void RemoveMapBlip(MapBlipComponent mapBlip)
        {
            _mapBlips.Remove(mapBlip);
        }

        public GameTerrainChunkData GetFullData()
        {
            // Before Construct no live components exist, so Data is returned with whatever prop,
            // blip and audio lists it was loaded with.
            if (!IsConstructed)
            {
                return Data;
            }

            // Each list is rebuilt from the live components rather than appended to, so a prop
            // removed in the scene drops out of the data. Null entries, which for Unity components
            // include destroyed ones, are skipped.
            Data.Props = new List<GamePropData>();
            foreach (var prop in _propComponents)
            {
                if (prop == null)
                {
                    continue;
                }

                Data.Props.Add(prop.GetFullData());
            }

            Data.MapBlips = new List<GameMapBlipData>();
            foreach (var mapBlip in _mapBlips)
            {
                if (mapBlip == null)
                {
                    continue;
                }

                Data.MapBlips.Add(mapBlip.GetFullData());
            }

            Data.AudioSources = new List<AudioSourceData>();
            foreach (var audioSource in _audioSourceComponents)
            {
                if (audioSource == null)
                {
                    continue;
                }

                Data.AudioSources.Add(audioSource.GetFullData());
            }

            return Data;
        }

        public void GenerateWalkmap()
        {

            // Walkability is 1 unless the tile's average corner height is below Terrain.SeaLevel
            // or the walkmap already holds 0. A tile marked blocked is therefore never reopened by
            // running this again.
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    TileHeightData heights = GetTileHeight(x, y);
                    // Integer division truncates: corners 3, 3, 4, 4 sum to 14 and average 3.
                    int avgHeight = (heights.bl + heights.br + heights.tl + heights.tr) / 4;

                    byte walkability = 1;
                    if (avgHeight < Terrain.SeaLevel)
                    {
                        walkability = 0;
                    }
                    else if (GetTileWalkability(x, y) == 0)
                    {
                        walkability = 0;
                    }

                    WriteToWalkmap(x, y, walkability);
                }
            }
        }

        private void GenerateTileMesh(TerrainTile tile)
        {
            // Corners are placed in chunk-local space, with x and z stepping by TerrainTile.Size
            // per tile and height scaled by TerrainTile.HeightStep. This works because the mesh
            // lives under the chunk GameObject placed at WorldCoords.
            float intervalX = TerrainTile.Size;
            float heightInterval = TerrainTile.HeightStep;

            float x = tile.localCoords.x * intervalX;
            float z = tile.localCoords.y * intervalX;

            Vector3 bl = new Vector3(x, tile.bl * heightInterval, z);
            Vector3 br = new Vector3(x + intervalX, tile.br * heightInterval, z);
            Vector3 tl = new Vector3(x, tile.tl * heightInterval, z + intervalX);
            Vector3 tr = new Vector3(x + intervalX, tile.tr * heightInterval, z + intervalX);

            byte tileId = GetTilePaint(tile.localCoords);

            // The paint byte picks a column of the sprite sheet: tileId modulo TileSpritesInRow,
            // times one sprite's UV width, always in the first row. With 8 sprites per row, tileId
            // 10 uses column 2.
            float uvWidth = Terrain.TileSpriteWidth / Terrain.TileSpritesheetWidth;
            float uvHeight = Terrain.TileSpriteHeight / Terrain.TileSpritesheetHeight;
            float startX = (tileId % Terrain.TileSpritesInRow) * uvWidth;
            float startY = 0;
            Vector2 uvStart = new Vector2(startX, startY);
            Vector2 uvSize = new Vector2(uvWidth, uvHeight);

            MeshGenerator.AddQuad(m_tileVertices, m_tileTriangles, m_tileNormals, m_tileUvs, bl, br, tl, tr, uvStart, uvSize);
        }

        private void GenerateTileSideMesh(TerrainTile tile)
        {
            // Neighbours are fetched through the terrain by world coordinates, so tiles on a chunk
            // edge see tiles in the next chunk. A null neighbour produces no wall.
            TerrainTile up = Terrain.GetTile(tile.worldCoords + new Vector2Int(0, 1));
            TerrainTile down = Terrain.GetTile(tile.worldCoords + new Vector2Int(0, -1));
            TerrainTile right = Terrain.GetTile(tile.worldCoords + new Vector2Int(1, 0));
            TerrainTile left = Terrain.GetTile(tile.worldCoords + new Vector2Int(-1, 0));

            // A wall is added only when the neighbour is lower at either end of the shared edge,
            // so each drop is built by the higher tile alone. Example: with tile tl = tr = 5 and
            // up.bl = 3, up.br = 5, the left end drops two height steps and the right end has zero
            // height.
            if (up != null)
            {
                if (up.bl < tile.tl || up.br < tile.tr)
                {
                    // The height difference is negative when the neighbour is lower, so each
                    // bottom vertex moves down from the tile's edge; an equal corner leaves the
                    // vertex on the edge.
                    Vector3 botRight = tile.LocalTopRight + Vector3.up * (up.br - tile.tr) * TerrainTile.HeightStep;
                    Vector3 botLeft = tile.LocalTopLeft + Vector3.up * (up.bl - tile.tl) * TerrainTile.HeightStep;

                    AddTileSide(tile, botRight, botLeft, tile.LocalTopRight, tile.LocalTopLeft);

                }
            }

            if (down != null)
            {
                if (down.tl < tile.bl || down.tr < tile.br)
                {
                    Vector3 topLeft = tile.LocalBottomLeft + Vector3.up * (down.tl - tile.bl) * TerrainTile.HeightStep;
                    Vector3 topRight = tile.LocalBottomRight + Vector3.up * (down.tr - tile.br) * TerrainTile.HeightStep;

                    AddTileSide(tile, topLeft, topRight, tile.LocalBottomLeft, tile.LocalBottomRight);
                }
            }

            if (right != null)
            {
                if (right.bl < tile.br || right.tl < tile.tr)
                {
                    Vector3 botLeft = tile.LocalBottomRight + Vector3.up * (right.bl - tile.br) * TerrainTile.HeightStep;
                    Vector3 topLeft = tile.LocalTopRight + Vector3.up * (right.tl - tile.tr) * TerrainTile.HeightStep;

                    AddTileSide(tile, botLeft, topLeft, tile.LocalBottomRight, tile.LocalTopRight);

                }
            }

            if (left != null)
            {
                if (left.tr < tile.tl || left.br < tile.bl)
                {
                    Vector3 topRight = tile.LocalTopLeft + Vector3.up * (left.tr - tile.tl) * TerrainTile.HeightStep;
                    Vector3 botRight = tile.LocalBottomLeft + Vector3.up * (left.br - tile.bl) * TerrainTile.HeightStep;

                    AddTileSide(tile, topRight, botRight, tile.LocalTopLeft, tile.LocalBottomLeft);

                }
            }
        }

        private void AddTileSide(TerrainTile tile, Vector3 bottomLeft, Vector3 bottomRight, Vector3 topLeft, Vector3 topRight)
        {
            // Records that the side mesh is non-empty, so Construct keeps the side object active.
            m_hasTileSides = true;
            byte tileId = GetTilePaint(tile.localCoords);

            // V coordinates count height steps from min, the lowest bottom vertex.
            // sideHeightVertices is the span from there to the highest top vertex.
            float min = Mathf.Min(bottomLeft.y, bottomRight.y);
            float max = Mathf.Max(topLeft.y, topRight.y);

            float sideHeightVertices = (max - min) / TerrainTile.HeightStep;

            float uvWidth = Terrain.TileSideSpriteWidth / Terrain.TileSpritesheetWidth;

            float startXSideUv = (tileId % Terrain.TileSpritesInRow) * uvWidth;
            float startYSideUv = 0f;

            float verticalStartAdjustment = 0f;
            float verticalEndAdjustment = 0f;

            float verticalStart2Adjustment = 0f;
            float verticalEnd2Adjustment = 0f;

            Vector2 uvBL, uvBR, uvTL, uvTR;
            // The adjustments turn each corner's V into (corner.y - min) / HeightStep, so the
            // texture stays aligned to height on sloped walls. Example: bottoms at 2 and 3 steps
            // with both tops at 5 give min 2 and span 3, so V is 0 and 1 at the bottom and 3 at
            // both top corners.
            if (topLeft.y < topRight.y)
            {
                float heightDifference = (topRight.y - topLeft.y) / TerrainTile.HeightStep;
                verticalStart2Adjustment -= heightDifference;
            }
            else if (topRight.y < topLeft.y)
            {
                float heightDifference = (topLeft.y - topRight.y) / TerrainTile.HeightStep;
                verticalEnd2Adjustment -= heightDifference;
            }

            if (bottomLeft.y < bottomRight.y)
            {
                float heightDifference = (bottomRight.y - bottomLeft.y) / TerrainTile.HeightStep;
                verticalEndAdjustment += heightDifference;
            }
            else if (bottomRight.y < bottomLeft.y)
            {
                float heightDifference = (bottomLeft.y - bottomRight.y) / TerrainTile.HeightStep;
                verticalStartAdjustment += heightDifference;

            }

            uvBL = new Vector2(startXSideUv, startYSideUv + verticalStartAdjustment);
            uvBR = new Vector2(startXSideUv + uvWidth, startYSideUv + verticalEndAdjustment);
            uvTL = new Vector2(startXSideUv, sideHeightVertices + verticalStart2Adjustment);
            uvTR = new Vector2(startXSideUv + uvWidth, sideHeightVertices + verticalEnd2Adjustment);

            MeshGenerator.AddQuadCustomUvs(m_sideVertices, m_sideTriangles, m_sideNormals, m_sideUvs, bottomLeft, bottomRight, topLeft, topRight, uvBL, uvBR, uvTL, uvTR);

        }

        private void CreateChunkObject()
        {
            // The root is placed at WorldCoords with its y on the Z axis. Both children are
            // parented with worldPositionStays false, so their local transform stays at identity
            // and mesh vertices stay in chunk-local space. Surface and side each get their own
            // renderer, material, collider and tag from the terrain.
            GameObject = new GameObject($"Chunk ({_coords.x}, {_coords.y})");
            GameObject.transform.SetParent(Terrain.transform, true);

            GameObject.transform.position = new Vector3(WorldCoords.x, 0, WorldCoords.y);
            GameObject.layer = Terrain.Layer.value;
            GameObject.isStatic = true;

            GameObject tileMesh = new GameObject("SurfaceMesh");
            m_surfaceMeshRenderer = tileMesh.AddComponent<MeshRenderer>();
            m_surfaceMeshRenderer.sharedMaterial = Terrain.SurfaceMaterial;
            TileMeshFilter = tileMesh.AddComponent<MeshFilter>();
            m_surfaceMeshCollider = tileMesh.AddComponent<MeshCollider>();
            tileMesh.transform.SetParent(GameObject.transform, false);
            tileMesh.tag = Terrain.SurfaceObjectTag;
            tileMesh.layer = Terrain.Layer.value;
            tileMesh.isStatic = true;

            GameObject sideMesh = new GameObject("SideMesh");
            m_sideMeshRenderer = sideMesh.AddComponent<MeshRenderer>();
            m_sideMeshRenderer.sharedMaterial = Terrain.SideMaterial;
            m_sideMeshFilter = sideMesh.AddComponent<MeshFilter>();
            m_sideMeshCollider = sideMesh.AddComponent<MeshCollider>();
            sideMesh.transform.SetParent(GameObject.transform, false);
            sideMesh.tag = Terrain.SideObjectTag;
            sideMesh.layer = Terrain.Layer.value;
            sideMesh.isStatic = true;
        }

        private PropComponent CreatePropObject(GamePropData propData, GameObject model)
        {
            // The prop is spawned at its saved world pose and then parented with that pose kept.
            // The saved scale is set afterwards as localScale, so it is relative to the chunk
            // root. The returned component is not added to _propComponents here.
            Vector3 position = new Vector3(propData.PositionX, propData.PositionY, propData.PositionZ);
            Quaternion rotation = Quaternion.Euler(propData.RotationX, propData.RotationY, propData.RotationZ);
            GameObject propObject = UnityEngine.Object.Instantiate(Terrain.Resources.PropPrefab, position, rotation);
            propObject.transform.SetParent(GameObject.transform, true);
            propObject.transform.localScale = new Vector3(propData.ScaleX, propData.ScaleY, propData.ScaleZ);

            PropComponent propComponent = propObject.GetComponent<PropComponent>();
            propComponent.Initialize(propData, model, this);
            return propComponent;
        }

        private void ConstructProps()
        {
            foreach (var propData in Data.Props)
            {
                // The model is looked up by ModelId through Terrain.Resources, and whatever comes
                // back is passed on to the prop unchanged.
                var model = Terrain.Resources.GetModel(propData.ModelId);
                CreatePropObject(propData, model);
            }
        }

        private void ConstructAudioSources()
        {
            foreach (var sourceData in Data.AudioSources)
            {
                // Audio points use identity rotation and keep their world position when parented;
                // each component receives its clip id from the same data record.
                Vector3 position = new Vector3(sourceData.PositionX, sourceData.PositionY, sourceData.PositionZ);
                GameObject pointObject = UnityEngine.Object.Instantiate(Terrain.Resources.AudioSourcePrefab, position, Quaternion.identity);
                pointObject.transform.SetParent(GameObject.transform, true);

                AudioSourceComponent sourceComponent = pointObject.GetComponent<AudioSourceComponent>();
                sourceComponent.Initialize(sourceData, sourceData.AudioClipId, this);
            }
        }

        private void ConstructMapBlips()
        {
            // With no map blip prefab set, saved blips are not spawned at all.
            if (Terrain.Resources.MapBlipPrefab == null)
            {
                return;
            }

            foreach (var mapBlipData in Data.MapBlips)
            {
                Vector3 position = new Vector3(mapBlipData.PositionX, mapBlipData.PositionY, mapBlipData.PositionZ);
                Quaternion rotation = Quaternion.identity;
                GameObject mapBlipObject = UnityEngine.Object.Instantiate(Terrain.Resources.MapBlipPrefab, position, rotation);
                mapBlipObject.transform.SetParent(GameObject.transform, true);

                MapBlipComponent mapBlipComponent = mapBlipObject.GetComponent<MapBlipComponent>();
                var icon = Terrain.Resources.GetIcon(mapBlipData.IconId);
                mapBlipComponent.Initialize(mapBlipData.IconId, icon, this);
            }
        }


        public void CreateTiles()
        {
            // Tile world coordinates are chunk coordinates times Size plus the local offset: chunk
            // (1, 2), tile (3, 4) becomes (19, 36).
            int offsetX = _coords.x * Size;
            int offsetY = _coords.y * Size;

            // Clearing first lets CreateTiles run again without duplicating tiles. Each tile takes
            // the current paint and height values from the maps.
            _tiles.Clear();
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    Vector2Int localCoords = new Vector2Int(x, y);
                    Vector2Int worldCoords = new Vector2Int(offsetX + x, offsetY + y);


                    byte tileId = GetTilePaint(localCoords);
                    TileHeightData heights = GetTileHeight(localCoords);
                    TerrainTile tile = new TerrainTile(tileId, heights, localCoords, worldCoords, this);

                    _tiles.Add(tile);
                }
            }
        }

        public void Deconstruct()
        {
            // Data is refreshed from the live components before anything is destroyed; done later,
            // it would find the components gone and save empty lists.
            Data = GetFullData();
            foreach (var propComponent in _propComponents)
            {
                // Props go through the deferred Destroy; the root then goes through
                // DestroyImmediate, which also removes its children, including spawned blips and
                // audio sources.
                GameObject.Destroy(propComponent.gameObject);
            }
            _propComponents.Clear();

            if (GameObject != null)
            {
                GameObject.DestroyImmediate(GameObject);
                GameObject = null;
            }
            IsConstructed = false;
        }

        public void Construct()
        {
            // Unity objects and saved components are spawned only on the first call after creation
            // or Deconstruct. Later calls rebuild just the meshes from the current tiles.
            if (!IsConstructed)
            {
                CreateChunkObject();
                ConstructProps();
                ConstructMapBlips();
                ConstructAudioSources();
            }

            m_tileMesh.Clear();
            m_sideMesh.Clear();

            TileMeshFilter.sharedMesh = m_tileMesh;
            m_tileVertices = new List<Vector3>();
            m_tileTriangles = new List<int>();
            m_tileNormals = new List<Vector3>();
            m_tileUvs = new List<Vector2>();

            m_sideMeshFilter.sharedMesh = m_sideMesh;
            m_sideVertices = new List<Vector3>();
            m_sideTriangles = new List<int>();
            m_sideNormals = new List<Vector3>();
            m_sideUvs = new List<Vector2>();

            m_hasTileSides = false;

            // Each tile adds its top quad and any walls. If CreateTiles has not run, the list is
            // empty and both meshes come out empty.
            for (int i = 0; i < _tiles.Count; ++i)
            {
                TerrainTile tile = _tiles[i];

                GenerateTileMesh(tile);
                GenerateTileSideMesh(tile);
            }

            // Vertices are set before triangles because Unity checks triangle indices against the
            // current vertex count.
            m_tileMesh.vertices = m_tileVertices.ToArray();
            m_tileMesh.triangles = m_tileTriangles.ToArray();
            m_tileMesh.normals = m_tileNormals.ToArray();
            m_tileMesh.uv = m_tileUvs.ToArray();
            m_tileMesh.name = "TerrainSurface";

            m_sideMesh.vertices = m_sideVertices.ToArray();
            m_sideMesh.triangles = m_sideTriangles.ToArray();
            m_sideMesh.normals = m_sideNormals.ToArray();
            m_sideMesh.uv = m_sideUvs.ToArray();
            m_sideMesh.name = "TerrainSide";

            m_tileMesh.RecalculateBounds();
            m_sideMesh.RecalculateBounds();

            // Reassigning sharedMesh makes each collider pick up the newly filled geometry.
            m_surfaceMeshCollider.sharedMesh = TileMeshFilter.sharedMesh;
            m_sideMeshCollider.sharedMesh = m_sideMeshFilter.sharedMesh;

            // IsConstructed is set before CalculateNormals, which returns early on an
            // unconstructed chunk.
            IsDirty = false;
            IsConstructed = true;

            // The side object, with its renderer and collider, is disabled when no tile produced a
            // wall.
            m_sideMeshCollider.gameObject.SetActive(m_hasTileSides);

            CalculateNormals();
        }

        public void CalculateNormals(bool useCombinedMeshes = false)
        {
            // Only the surface mesh is processed, replacing the normals written during mesh
            // building. Combined mode passes this chunk's filter plus those of every constructed
            // adjacent chunk to NormalSolver in one call; the default mode solves this mesh alone
            // with the parameter 45.
            if (!IsConstructed)
            {
                return;
            }

            if (useCombinedMeshes)
            {
                List<MeshFilter> meshFilters = new List<MeshFilter>();
                meshFilters.Add(this.TileMeshFilter);
                var adjacentChunks = GetAdjacentChunks();
                foreach (var chunk in adjacentChunks)
                {
                    if (chunk.IsConstructed)
                    {
                        meshFilters.Add(chunk.TileMeshFilter);
                    }
                }
                NormalSolver.RecalculateNormalsCombined(meshFilters);
            }
            else
            {
                NormalSolver.RecalculateNormals(TileMeshFilter.sharedMesh, 45);
            }

        }

        public TerrainTile GetTile(Vector2Int coords)
        {
            // Unlike the map getters, each axis is checked, so (16, 0) returns null instead of
            // wrapping into another row. Before CreateTiles the list is empty, and an in-range
            // lookup throws ArgumentOutOfRangeException.
            if (coords.x < 0 || coords.x >= Size || coords.y < 0 || coords.y >= Size)
            {
                return null;
            }

            int index = coords.y * Size + coords.x;
            return _tiles[index];
        }

        public List<TerrainChunk> GetAdjacentChunks()
        {
            // Looks up all eight surrounding chunk positions, diagonals included, and drops those
            // the terrain returns null for, so the list holds zero to eight chunks.
            List<TerrainChunk> chunks = new List<TerrainChunk>();

            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(0, 1)));
            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(-1, 1)));
            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(1, 1)));

            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(0, -1)));
            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(-1, -1)));
            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(1, -1)));

            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(1, 0)));
            chunks.Add(Terrain.GetChunk((Vector2)_coords + new Vector2(-1, 0)));

            chunks.RemoveAll(c => c == null);
            return chunks;
        }

        public void SetTileHeight(Vector2Int tileLocalCoords, int height)
        {
            TerrainTile tile = GetTile(tileLocalCoords);
            if (tile == null)
            {
                return;
            }

            // Clamping before the cast keeps out-of-range input from wrapping: 300 becomes 255 and
            // -4 becomes 0. All four corners get the same value, which flattens the tile.
            byte newHeight = (byte)Mathf.Clamp(height, 0, 255);
            tile.bl = newHeight;
            tile.br = newHeight;
            tile.tl = newHeight;
            tile.tr = newHeight;
            // The tile object and the heightmap are updated together so they agree; the mesh
            // changes only when Construct runs on the dirty chunk.
            WriteToHeightmap(tileLocalCoords, new TileHeightData()
            {
                bl = tile.bl,
                br = tile.br,
                tl = tile.tl,
                tr = tile.tr,
            });
            IsDirty = true;
        }

        public void AddTileHeight(Vector2Int tileLocalCoords, TileSelectionArea area, int amount)
        {
            TerrainTile tile = GetTile(tileLocalCoords);
            if (tile == null)
            {
                return;
            }

            // Full moves every corner and skips slope enforcement. A single corner moves alone and
            // then pulls its neighbours along, and an amount of 0 changes nothing.
            if (area == TileSelectionArea.Full || area == TileSelectionArea.BottomLeft)
            {
                tile.bl = tile.bl.AddInt(amount);
            }

            if (area == TileSelectionArea.Full || area == TileSelectionArea.BottomRight)
            {
                tile.br = tile.br.AddInt(amount);
            }

            if (area == TileSelectionArea.Full || area == TileSelectionArea.TopLeft)
            {
                tile.tl = tile.tl.AddInt(amount);
            }

            if (area == TileSelectionArea.Full || area == TileSelectionArea.TopRight)
            {
                tile.tr = tile.tr.AddInt(amount);
            }

            if (area != TileSelectionArea.Full)
            {
                if (amount > 0)
                {
                    EnforceTileSlope(tile, area, true);
                }
                else if (amount < 0)
                {
                    EnforceTileSlope(tile, area, false);
                }
            }

            WriteToHeightmap(tileLocalCoords, new TileHeightData()
            {
                bl = tile.bl,
                br = tile.br,
                tl = tile.tl,
                tr = tile.tr,
            });
            IsDirty = true;
        }

        public void EnforceTileSlope(TerrainTile tile, TileSelectionArea area, bool isUpward)
        {
            // After one corner moves, its two edge neighbours are kept within 1 step of it and the
            // opposite corner within 2, each nudged by a single step in the direction of the move.
            // Byte corners are promoted to int before subtracting, so the differences do not wrap.
            int slopeAmount = 1;
            if (!isUpward)
            {
                slopeAmount *= -1;
            }

            if (area == TileSelectionArea.BottomLeft)
            {
                // Example: raising bl from 4 to 6 with the others at 4 moves tl and br to 5, while
                // tr, only 2 away, stays at 4. Each neighbour moves at most one step per call, so
                // a larger amount can leave bigger gaps: raising by 3 gives bl 7 beside tl 5.
                if (Mathf.Abs(tile.bl - tile.tl) > 1)
                {
                    tile.tl = tile.tl.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.bl - tile.br) > 1)
                {
                    tile.br = tile.br.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.bl - tile.tr) > 2)
                {
                    tile.tr = tile.tr.AddInt(slopeAmount);
                }
            }
            else if (area == TileSelectionArea.BottomRight)
            {
                if (Mathf.Abs(tile.br - tile.tr) > 1)
                {
                    tile.tr = tile.tr.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.br - tile.bl) > 1)
                {
                    tile.bl = tile.bl.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.br - tile.tl) > 2)
                {
                    tile.tl = tile.tl.AddInt(slopeAmount);
                }
            }
            else if (area == TileSelectionArea.TopLeft)
            {
                if (Mathf.Abs(tile.tl - tile.tr) > 1)
                {
                    tile.tr = tile.tr.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.tl - tile.bl) > 1)
                {
                    tile.bl = tile.bl.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.tl - tile.br) > 2)
                {
                    tile.br = tile.br.AddInt(slopeAmount);
                }
            }
            else if (area == TileSelectionArea.TopRight)
            {
                if (Mathf.Abs(tile.tr - tile.tl) > 1)
                {
                    tile.tl = tile.tl.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.tr - tile.br) > 1)
                {
                    tile.br = tile.br.AddInt(slopeAmount);
                }
                if (Mathf.Abs(tile.tr - tile.bl) > 2)
                {
                    tile.bl = tile.bl.AddInt(slopeAmount);
                }
            }
        }
    }
}
