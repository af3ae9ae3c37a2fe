/*
 * Produces a top-down map image of a terrain by photographing it one chunk at a time with an
 * orthographic camera and then assembling the shots. RenderMapTiles temporarily changes global
 * shadow settings, the water material and the terrain's visible chunks. It moves this component's
 * transform over each chunk centre, captures a 256×256 tile per chunk and raises an event for each
 * tile. Afterwards it restores those settings, stitches the tiles and stamps map blip icons on top
 * before raising the final event. IsRendering stays true from StartMapTileRender until the
 * coroutine finishes or gives up.
 */
using System.Collections;
using System.Collections.Generic;
using Galrevia.Utility;
using Galrevia.World;
using Galrevia.World.Data;
using VelteTo.Events;
using VelteTo.Managers;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Components
{
    public class MapTileRendererComponent : MonoBehaviour
    {
        private IEnumerator RenderMapTiles(TerrainComponent terrain,
            Color mapTileWaterColor)
        {
            Debug.Log($"Rendering {terrain.Data.Chunks.Count} map tiles...");

            // Both checks end the coroutine before any setting has been changed, so they only need
            // to clear IsRendering.
            if (terrain.WaterPlane == null)
            {
                Debug.LogError(
                    "Failed to render map tiles: Terrain did not have a water plane configured");
                IsRendering = false;
                yield break;
            }

            var waterRenderer = terrain.WaterPlane.GetComponent<MeshRenderer>();
            if (waterRenderer == null)
            {
                Debug.LogError(
                    "Failed to render map tiles: Water plane did not have a MeshRenderer");
                IsRendering = false;
                yield break;
            }

            // Modify shadow quality settings
            var defaultShadowDistance = QualitySettings.shadowDistance;
            var defaultShadows = QualitySettings.shadows;
            // Shadows are forced on out to 300 units for the capture; the values saved just above
            // are put back once every tile is taken.
            QualitySettings.shadowDistance = 300f;
            QualitySettings.shadows = ShadowQuality.All;

            // Remember visible terrain chunks
            var defaultVisibleRegionChunk = terrain.VisibleRegionChunkCoords;

            // Set water material to default unlit material
            var defaultWaterMaterial = waterRenderer.material;
            // The water gets a plain unlit material in the caller's colour, so it shows as a flat
            // colour in the tiles.
            waterRenderer.material =
                new Material(Shader.Find("Unlit/Color"));
            waterRenderer.material.color = mapTileWaterColor;

            // The same 48-unit chunk width also appears in RenderMapBlipsIntoMapImage and
            // MapPixelsPerWorldUnit, so tiles and blips line up only while these values match.
            var chunkSizeWorldUnits = 48f;
            // Orthographic size is half the view height, so 24 makes the camera see 48 units,
            // exactly one chunk. On a 256-pixel tile that is about 5.3 pixels per unit.
            var halfChunkSizeWorldUnits = chunkSizeWorldUnits / 2f;

            // Set camera FOV width to exactly one terrain chunk
            _renderCamera.orthographicSize = halfChunkSizeWorldUnits;

            // Create rendertexture
            var rt = new RenderTexture(MapTileImageWidth, MapTileImageWidth, 24);
            _renderCamera.targetTexture = rt;

            // Remember chunk view distance
            var defaultChunkViewDistance = terrain.ChunkViewDistance;
            // Set chunk view distance to only show the current chunk
            terrain.ChunkViewDistance = 1;
            terrain.ActivateVisibleChunks();


            var tileTextures = new Dictionary<Vector2Int, Texture2D>();
            // Chunks are visited along x and then y, terrain.Size squared in all; Size 8 gives 64
            // tiles, from (0,0) to (7,7).
            for (var chunkY = 0; chunkY < terrain.Size; chunkY++)
            {
                for (var chunkX = 0; chunkX < terrain.Size; chunkX++)
                {
                    var coords = new Vector2Int(chunkX, chunkY);

                    // Set the visible chunk region
                    terrain.SetVisibleChunkRegion(coords);
                    // Set camera position
                    var newRigPos = transform.position;
                    // The rig sits over the chunk centre while y stays as it was. For chunk (2,3),
                    // x is 2*48+24 = 120 and z is 3*48+24 = 168.
                    newRigPos.x = chunkX * chunkSizeWorldUnits +
                                  halfChunkSizeWorldUnits;
                    newRigPos.z = chunkY * chunkSizeWorldUnits +
                                  halfChunkSizeWorldUnits;
                    transform.position = newRigPos;

                    yield return new WaitForEndOfFrame();

                    // Render chunks
                    RenderTexture.active = rt;
                    // Create and apply image
                    var texture = new Texture2D(MapTileImageWidth,
                        MapTileImageWidth, TextureFormat.RGB24, false);
                    // ReadPixels reads from the active RenderTexture set just above and copies the
                    // whole tile. RGB24 keeps no alpha channel.
                    _renderCamera.Render();
                    texture.filterMode = FilterMode.Point;
                    texture.ReadPixels(
                        new Rect(0, 0, MapTileImageWidth, MapTileImageWidth), 0, 0);
                    texture.Apply();
                    RenderTexture.active = null;

                    // Save texture
                    tileTextures.Add(coords, texture);

                    // Listeners receive the same Texture2D that is kept for stitching, so it has
                    // to stay intact until StitchMapTilesIntoMapImage reads it.
                    _eventManager.TriggerEvent(new MapTileFinishedRenderingEvent
                    {
                        Coords = coords, Texture = texture
                    });

                    // Prevent GPU 80% remaining error
                    // and give OnMapTileFinishedRenderingEvent a chance to process
                    yield return new WaitForSeconds(0.01f);
                }
            }

            // Clean up & restore settings
            _renderCamera.targetTexture = null;
            // Every setting changed above is put back before the final image is built, including
            // the terrain's original view distance and visible region.
            Destroy(rt);
            waterRenderer.material = defaultWaterMaterial;
            terrain.ChunkViewDistance = defaultChunkViewDistance;
            terrain.ActivateVisibleChunks();
            terrain.SetVisibleChunkRegion(defaultVisibleRegionChunk);
            QualitySettings.shadows = defaultShadows;
            QualitySettings.shadowDistance = defaultShadowDistance;

            // Stitch together the map tile textures into one image
            var finalMapTexture =
                StitchMapTilesIntoMapImage(tileTextures, terrain.Size);
            // Runs after stitching because stitching does not apply its pixel writes; the Apply at
            // the end of this call uploads tiles and blips together.
            RenderMapBlipsIntoMapImage(terrain, finalMapTexture);

            _eventManager.TriggerEvent(new AllMapTilesFinishedRenderingEvent
            {
                FinalMapTexture = finalMapTexture
            });
            IsRendering = false;
        }

        public void StartMapTileRender(TerrainComponent terrain, Color mapTileWaterColor)
        {
            _eventManager = UnitySingleton<EventManager>.Instance;
            // Set before the coroutine starts so callers polling IsRendering see true at once; the
            // coroutine clears it on each of its exits.
            IsRendering = true;
            StartCoroutine(RenderMapTiles(terrain, mapTileWaterColor));
        }

        public Texture2D StitchMapTilesIntoMapImage(
            Dictionary<Vector2Int, Texture2D> mapTiles, int mapSizeInChunks)
        {
            // The result is square, MapTileImageWidth times the chunk count per side, so 8 chunks
            // give 2048×2048. Apply runs while the texture is still blank, and the pixel writes
            // below are not applied here.
            var mapTextureWidth = MapTileImageWidth * mapSizeInChunks;
            var mapTexture = new Texture2D(mapTextureWidth, mapTextureWidth,
                TextureFormat.RGB24, false);
            mapTexture.filterMode = FilterMode.Point;


            mapTexture.Apply();

            // GetPixels is ordered row by row from the bottom-left. Pixel (x,y) of tile (cx,cy)
            // therefore lands at (cx*256+x, cy*256+y), with chunk y growing upward in the image,
            // and each tile is read as MapTileImageWidth square.
            foreach (var (chunkCoords, tile) in mapTiles)
            {
                var pixels = tile.GetPixels();
                for (var y = 0; y < MapTileImageWidth; ++y)
                {
                    for (var x = 0; x < MapTileImageWidth; ++x)
                    {
                        var colour = pixels[y * MapTileImageWidth + x];
                        mapTexture.SetPixel(
                            chunkCoords.x * MapTileImageWidth + x,
                            chunkCoords.y * MapTileImageWidth + y, colour);
                    }
                }
            }

            return mapTexture;
        }

        public void RenderMapBlipsIntoMapImage(TerrainComponent terrain,
            Texture2D mapImage)
        {
            // The world is Size*48 units wide and the map Size*256 pixels wide, so a blip's
            // fraction of the world width maps straight to pixels.
            var chunkSizeWorldUnits = 48;
            var worldSizeWorldUnits = terrain.Size * chunkSizeWorldUnits;

            // Map image width in pixels
            var mapTextureWidth = MapTileImageWidth * terrain.Size;

            foreach (var chunk in terrain.Chunks)
            {
                foreach (var blip in chunk.Data.MapBlips)
                {
                    var icon = terrain.Resources.GetIcon(blip.IconId);

                    // The icon is centred on the blip, and world z becomes image y, as in the tile
                    // layout. A blip a quarter of the way across a 2048-pixel map maps to pixel
                    // 512, so a 16-pixel icon starts at 504.
                    var xOffset =
                        Mathf.RoundToInt(blip.PositionX / worldSizeWorldUnits *
                                         mapTextureWidth) - icon.width / 2;
                    var yOffset =
                        Mathf.RoundToInt(blip.PositionZ / worldSizeWorldUnits *
                                         mapTextureWidth) - icon.height / 2;

                    var iconPixels = icon.GetPixels();
                    for (var y = 0; y < icon.height; ++y)
                    {
                        for (var x = 0; x < icon.width; ++x)
                        {
                            var iconColor = iconPixels[y * icon.width + x];
                            // Pixels with alpha of 0.1 or less are skipped, and the rest overwrite
                            // the map without blending; icon parts that fall outside the image are
                            // clipped.
                            if (iconColor.a <= 0.1f)
                            {
                                continue;
                            }

                            var finalX = x + xOffset;
                            var finalY = y + yOffset;

                            if (finalX < 0 || finalY < 0 ||
                                finalX >= mapImage.width || finalY >= mapImage.height)
                            {
                                continue;
                            }

                            mapImage.SetPixel(finalX, finalY, iconColor);
                        }
                    }
                }
            }

            // A single Apply after all blips are drawn uploads every pending SetPixel change to
            // the texture.
            mapImage.Apply();
        }

        public bool IsRendering { get; private set; }

        [SerializeField] private Camera _renderCamera;
        private EventManager _eventManager;

        public static int MapTileImageWidth = 256;

        /// <summary>
        /// Static fields initialise in textual order, so this uses 256 and rounds 5.33 down to 5.
        /// It is computed once and does not follow later changes to MapTileImageWidth.
        /// </summary>
        public static int MapPixelsPerWorldUnit =
            Mathf.RoundToInt(MapTileImageWidth / 48f);
    }
}
