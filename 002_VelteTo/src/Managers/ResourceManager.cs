/*
 * Acts as the game's single shared store for assets and cached data. It exposes prefabs, sprites,
 * colours and audio events assigned in the Unity inspector, and loads textures and two animator
 * controllers from Resources. It also restores the world, item and enchantment caches saved under
 * the persistent data path, along with the PNG map tiles and item icons rendered from them.
 * Initialize runs its body once and, for the world and item caches, loads images only when every
 * expected file is present. Otherwise it leaves MinimapTilesRequireRender or
 * ItemIconsRequireRender true so that images can be rendered, saved with the Write methods and
 * registered with the Store methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galrevia.World;
using Galrevia.World.Data;
using DG.Tweening;
using VelteTo.Attributes;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Resources;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.LoadedFromResources, false, "ResourceManager")]
    public class ResourceManager : UnitySingleton<ResourceManager>
    {
        /// <summary>
        /// Root of every cache path below, under Unity's per-user persistent data folder. The two
        /// image folder paths end in a slash so the Write methods can append a bare file name.
        /// </summary>
        public string GalreviaCacheDirPath => Application.persistentDataPath + "/cache";
        public string CachedClientWorldPath => GalreviaCacheDirPath + "/galrevia.cwrld";
        public string ItemCachePath => GalreviaCacheDirPath + "/items.cdata";
        public string EnchantmentCachePath => GalreviaCacheDirPath + "/enchantments.cdata";
        public string CachedMapTileDirPath => GalreviaCacheDirPath + "/map-images/";
        public string CachedItemIconDirPath => GalreviaCacheDirPath + "/item-images/";
        
        [SerializeField] private GameObject _entityNameTextPrefab; 
        [SerializeField] private GameObject _entityQuestMarkerPrefab;
        public GameObject EntityNameTextPrefab => _entityNameTextPrefab;
        public GameObject EntityQuestMarkerPrefab => _entityQuestMarkerPrefab;

        /// <summary>
        /// Exposed only as a read-only view, so callers can read the list but not add to it or
        /// reorder it.
        /// </summary>
        [SerializeField] private List<Sprite> _mapBlipSprites = new List<Sprite>();
        public IReadOnlyList<Sprite> MapBlipSprites => _mapBlipSprites;
        
        /// <summary>
        /// Both icon lists are indexed by the byte value of an enum in GetInteractionIcon and
        /// GetSkillIcon, so their inspector order must match the enum's declaration order.
        /// </summary>
        [SerializeField] private List<Sprite> _interactionIcons = new List<Sprite>();
        [SerializeField] private List<Sprite> _skillIcons = new List<Sprite>();

        /// <summary>
        /// Stays null until StoreMapTexture is called, either from the cached map image in
        /// Initialize or by outside rendering code.
        /// </summary>
        private Texture2D _mapTexture;
        public Texture2D MapTexture => _mapTexture;
        
        /// <summary>
        /// Null until LoadWorldFromBytes succeeds. GetZoneFromId checks for that, but the save and
        /// Write methods read it without a check.
        /// </summary>
        public GameTerrainData WorldData { get; private set; }

        /// <summary>
        /// Null until LoadItemDataFromBytes succeeds, and GetItem dereferences it directly.
        /// </summary>
        public ItemCache ItemCache { get; private set; }
        public EnchantmentCache EnchantmentCache { get; private set; }

        /// <summary>
        /// This property is named Resources, so inside the class UnityEngine.Resources has to be
        /// written out in full to reach Unity's loader.
        /// </summary>
        public GalreviaResources Resources { get; private set; } = new GalreviaResources();

        /// <summary>
        /// The customization lists are looked up by byte id through the Get methods below, where id
        /// n picks element n. An id past the end returns a grey colour or a null model instead of
        /// throwing.
        /// </summary>
        [Header("Character Customization")]
        
        [SerializeField] private List<GameObject> _hairModels = new List<GameObject>();
        [SerializeField] private List<GameObject> _facialHairModels = new List<GameObject>();
        [SerializeField] private List<Color> _hairColors = new List<Color>();
        [SerializeField] private List<Color> _clothingColors = new List<Color>();
        [SerializeField] private List<Color> _skinColors = new List<Color>();

        public IReadOnlyList<GameObject> HairModels => _hairModels;
        public IReadOnlyList<GameObject> FacialHairModels => _facialHairModels;
        public IReadOnlyList<Color> HairColors => _hairColors;
        public IReadOnlyList<Color> ClothingColors => _clothingColors;
        public IReadOnlyList<Color> SkinColors => _skinColors;

        /// <summary>
        /// Music tracks are indexed by a byte id in GetMusicTrack, so the inspector order defines
        /// each track's id.
        /// </summary>
        [Header("Audio")]
        
        [SerializeField] private List<AudioClip> _musicTracks = new List<AudioClip>();

        [SerializeField] private AudioEvent _footstepAudioEvent;
        [SerializeField] private AudioEvent _cookingSuccessAudioEvent;
        [SerializeField] private AudioEvent _cookingBurntAudioEvent;
        [SerializeField] private AudioEvent _cookingMoveCookwareAudioEvent;
        [SerializeField] private AudioEvent _cookingMoveIngredientAudioEvent;
        [SerializeField] private AudioEvent _errorBoopAudioEvent;
        [SerializeField] private AudioEvent _levelUpAudioEvent;
        [SerializeField] private AudioEvent _fishingStartAudioEvent;
        [SerializeField] private AudioEvent _fishingStopAudioEvent;
        [SerializeField] private AudioEvent _itemPickupAudioEvent;
        [SerializeField] private AudioEvent _itemPickupCoinsAudioEvent;

        public AudioEvent FootstepAudioEvent => _footstepAudioEvent;
        public AudioEvent CookingSuccessAudioEvent => _cookingSuccessAudioEvent;
        public AudioEvent CookingBurntAudioEvent => _cookingBurntAudioEvent;
        public AudioEvent CookingMoveCookwareAudioEvent => _cookingMoveCookwareAudioEvent;
        public AudioEvent CookingMoveIngredientAudioEvent => _cookingMoveIngredientAudioEvent;
        public AudioEvent ErrorBoopAudioEvent => _errorBoopAudioEvent;
        public AudioEvent LevelUpAudioEvent => _levelUpAudioEvent;
        public AudioEvent FishingStartAudioEvent => _fishingStartAudioEvent;
        public AudioEvent FishingStopAudioEvent => _fishingStopAudioEvent;
        public AudioEvent ItemPickupAudioEvent => _itemPickupAudioEvent;
        public AudioEvent ItemPickupCoinsAudioEvent => _itemPickupCoinsAudioEvent;

        /// <summary>
        /// Both controllers are assigned only in Initialize, so they are null before it has run.
        /// </summary>
        public RuntimeAnimatorController CharacterAnimatorController { get; private set; }
        public RuntimeAnimatorController TreasureChestAnimatorController { get; private set; }

        [SerializeField] private GameObject _characterViewCameraPrefab;
        [SerializeField] private GameObject _playerFogPrefab;
        [SerializeField] private GameObject _playerFootstepPuffParticlesPrefab;

        [SerializeField] private GameObject _fishingLinePrefab;
        [SerializeField] private GameObject _fishingBobberPrefab;
        
        public GameObject CharacterViewCameraPrefab => _characterViewCameraPrefab;
        public GameObject PlayerFogPrefab => _playerFogPrefab;
        public GameObject PlayerFootstepPuffParticlesPrefab => _playerFootstepPuffParticlesPrefab;
        
        public GameObject FishingLinePrefab => _fishingLinePrefab;
        public GameObject FishingBobberPrefab => _fishingBobberPrefab;

        /// <summary>
        /// Keyed by asset name, which is the file name without its extension, for textures found
        /// under a Resources/Textures folder.
        /// </summary>
        private Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Keyed by tile grid coordinates, each running from 0 to WorldData.Size minus 1 when
        /// loaded from the cache.
        /// </summary>
        private Dictionary<Vector2Int, Texture2D> _mapTileTextures = new Dictionary<Vector2Int, Texture2D>();
        /// <summary>
        /// Keyed by the same item id used as the ItemCache.Items key and as the icon's file name.
        /// </summary>
        private Dictionary<long, Texture2D> _itemIconTextures = new Dictionary<long, Texture2D>();

        /// <summary>
        /// LoadWorldFromBytes and LoadItemDataFromBytes set these flags to true. When a cache is
        /// read from disk, Initialize then overwrites its flag with whether any cached image file
        /// was missing.
        /// </summary>
        public bool MinimapTilesRequireRender { get; set; } = false;
        public bool ItemIconsRequireRender { get; set; } = false;

        /// <summary>
        /// Appends an event to the end of every clip named WalkHop, which calls OnAnimEventFootstep
        /// on the animated object. It has to run after CharacterAnimatorController is loaded.
        /// Because AddEvent accumulates, a second call would make each hop fire the event twice.
        /// </summary>
        private void SetupCharacterAnimatorEvents()
        {
            foreach (AnimationClip animationClip in CharacterAnimatorController.animationClips)
            {
                if (animationClip.name == "WalkHop")
                {
                    AnimationEvent animationEvent = new AnimationEvent();
                    animationEvent.functionName = "OnAnimEventFootstep";
                    // Placing the event at the clip's full length makes it fire once per hop
                    // cycle, on the last frame.
                    animationEvent.time = animationClip.length;
                    animationClip.AddEvent(animationEvent);
                }
            }
        }
        
        /// <summary>
        /// Guards Initialize against repeat calls, which would otherwise re-add the WalkHop events
        /// and hit duplicate-key failures in _textures.
        /// </summary>
        private bool _isInitialized = false;
        
        /// <summary>
        /// The order of steps matters here. Textures load first because ResetCursor looks one up.
        /// The world cache comes next, then the item cache, then the enchantment cache. A failed
        /// deserialization returns from the method and skips every later cache.
        /// </summary>
        public override void Initialize()
        {
            if (_isInitialized)
                return;
            
            // The flag is set before any loading. An exception or early return part way through
            // therefore still blocks a later retry.
            _isInitialized = true;
            
            foreach (Texture2D texture in UnityEngine.Resources.LoadAll<Texture2D>("Textures"))
            {
                // Add throws if two textures share a name, which would stop Initialize at this
                // point.
                _textures.Add(texture.name, texture);
            }

            CharacterAnimatorController = UnityEngine.Resources.Load<RuntimeAnimatorController>("Animations/Character");
            // If the controller is missing at that Resources path, Load returns null and this call
            // throws when it reads animationClips.
            SetupCharacterAnimatorEvents();

            TreasureChestAnimatorController = UnityEngine.Resources.Load<RuntimeAnimatorController>("Animations/TreasureChest");
            
            // This must follow the texture loop, since SetCursor resolves the cursor texture by
            // name from _textures.
            ResetCursor();

            Resources.Initialize();

            if (File.Exists(CachedClientWorldPath))
            {
                byte[] bytes = File.ReadAllBytes(CachedClientWorldPath);
                try
                {
                    LoadWorldFromBytes(bytes);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to load world cache from disc! Is it out of date? " + ex.Message);
                    // Leaving here skips the item and enchantment caches as well, and
                    // WorldResourceLoadedEvent is not raised.
                    return;
                }

                Debug.Log($"[ResourceManager] Loaded world from {CachedClientWorldPath}. Version: {WorldData.Version}");

                // Every tile file is checked before any is read, so a partial set is never loaded.
                // A single missing file causes all tiles to be rendered again.
                bool allMapTilesExist = true;

                // The grid is Size by Size. For example, a Size of 4 means 16 tile files plus the
                // single whole-map image checked below.
                for (int x = 0; x < WorldData.Size; x++)
                {
                    for (int y = 0; y < WorldData.Size; y++)
                    {
                        // Tile file names start with the world version, so images saved for an
                        // older world version do not match and count as missing.
                        if (!File.Exists(CachedMapTileDirPath + $"/{WorldData.Version}-{x}-{y}.png"))
                        {
                            allMapTilesExist = false;
                            break;
                        }
                    }
                    if (!allMapTilesExist)
                        break;
                }

                if (!File.Exists(CachedMapTileDirPath + $"/{WorldData.Version}-map.png"))
                {
                    allMapTilesExist = false;
                }
                
                if (allMapTilesExist)
                {
                    for (int x = 0; x < WorldData.Size; x++)
                    {
                        for (int y = 0; y < WorldData.Size; y++)
                        {
                            byte[] tileBytes = File.ReadAllBytes(CachedMapTileDirPath + $"/{WorldData.Version}-{x}-{y}.png");
                            // The size passed here is only an initial allocation, since LoadImage
                            // resizes the texture to the PNG's own dimensions. Point filtering
                            // keeps the map pixels sharp when scaled.
                            Texture2D image = new Texture2D(MapTileRendererComponent.MapTileImageWidth, MapTileRendererComponent.MapTileImageWidth, TextureFormat.RGB24, false);
                            image.filterMode = FilterMode.Point;
                            image.LoadImage(tileBytes);
                            StoreMapTileTexture(new Vector2Int(x, y), image);
                        }
                    }
                    
                    byte[] mapBytes = File.ReadAllBytes(CachedMapTileDirPath + $"/{WorldData.Version}-map.png");
                    // The whole map is the tile width times the tile count per side. For example,
                    // a tile width of 64 and a Size of 4 give a 256 by 256 image.
                    int mapImageSize = MapTileRendererComponent.MapTileImageWidth * WorldData.Size;
                    Texture2D mapImage = new Texture2D(mapImageSize, mapImageSize, TextureFormat.RGB24, false);
                    mapImage.filterMode = FilterMode.Point;
                    mapImage.LoadImage(mapBytes);
                    StoreMapTexture(mapImage);
                    
                    Debug.Log($"[ResourceManager] Loaded map tile cache from {CachedMapTileDirPath}. ({_mapTileTextures.Count} map tile textures)");
                }
                else
                {
                    Debug.Log("[ResourceManager] Map tile cache not found.");
                }
                
                // Rendering is needed when any tile or the whole-map image is missing.
                MinimapTilesRequireRender = !allMapTilesExist;
                
                // This is raised whenever the world cache loads, whether or not the tile images
                // were found.
                EventManager.Instance.TriggerEvent(new WorldResourceLoadedEvent());
            }

            if (File.Exists(ItemCachePath))
            {
                byte[] bytes = File.ReadAllBytes(ItemCachePath);
                try
                {
                    LoadItemDataFromBytes(bytes);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to load item cache from disc! Is it out of date? " + ex.Message);
                    // A failed item cache also skips the enchantment cache, and
                    // ItemCacheLoadedEvent is not raised.
                    return;
                }

                Debug.Log($"[ResourceManager] Loaded item cache from {ItemCachePath}. (Version: {ItemCache.Version}, Items: {ItemCache.Items.Count})");
                // This fires before the icon images are loaded, so listeners cannot rely on
                // GetItemIconTexture returning textures yet.
                EventManager.Instance.TriggerEvent(new ItemCacheLoadedEvent());
                
                bool allItemIconsExist = true;

                // Each item in the cache must have its own icon file. One missing file means none
                // are loaded.
                foreach (KeyValuePair<long, ItemResource> kv in ItemCache.Items)
                {
                    long itemId = kv.Key;
                    if (!File.Exists(CachedItemIconDirPath + $"/{itemId}.png"))
                    {
                        allItemIconsExist = false;
                        break;
                    }
                }

                if (allItemIconsExist)
                {
                    foreach (KeyValuePair<long, ItemResource> kv in ItemCache.Items)
                    {
                        long itemId = kv.Key;
                        
                        byte[] iconBytes = File.ReadAllBytes(CachedItemIconDirPath + $"/{itemId}.png");
                        // Icons use RGBA32, unlike the RGB24 map tiles, so their transparent
                        // backgrounds are kept.
                        Texture2D image = new Texture2D(ItemIconRendererComponent.ItemIconImageWidth, ItemIconRendererComponent.ItemIconImageWidth, TextureFormat.RGBA32, false);
                        image.filterMode = FilterMode.Point;
                        image.LoadImage(iconBytes);
                        StoreItemIconTexture(itemId, image);
                    }
                    
                    Debug.Log($"[ResourceManager] Loaded item icon cache from {CachedItemIconDirPath}. ({_itemIconTextures.Count} item icon textures)");
                }
                else
                {
                    Debug.Log("[ResourceManager] Item icon cache not found.");
                }

                ItemIconsRequireRender = !allItemIconsExist;
            }
            
            // The enchantment cache has no images, render flag or load event, only the data
            // itself.
            if (File.Exists(EnchantmentCachePath))
            {
                byte[] bytes = File.ReadAllBytes(EnchantmentCachePath);
                try
                {
                    LoadEnchantmentCacheFromBytes(bytes);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to load enchantment cache from disc! Is it out of date? " + ex.Message);
                    return;
                }

                Debug.Log($"[ResourceManager] Loaded enchantment cache from {EnchantmentCachePath}. (Version: {EnchantmentCache.Version}, Enchantments: {EnchantmentCache.Enchantments.Count})");
            }
        }

        /// <summary>
        /// Rewrites the world cache from the current WorldData, which must not be null. The cache
        /// folder is created if needed, and any old file is deleted before the new bytes are
        /// written.
        /// </summary>
        public void SaveWorldCacheToDisc()
        {
            if (!Directory.Exists(GalreviaCacheDirPath))
            {
                Directory.CreateDirectory(GalreviaCacheDirPath);
            }
            
            if (File.Exists(CachedClientWorldPath))
            {
                File.Delete(CachedClientWorldPath);
            }

            // Serialize receives a new, empty list of entity components.
            WorldData.Serialize(out List<byte> bytes, new List<EntityComponent>());
            File.WriteAllBytes(CachedClientWorldPath, bytes.ToArray());
            
            Debug.Log("[ResourceManager] World cache saved to " + CachedClientWorldPath);
        }

        /// <summary>
        /// Same pattern as the world save, applied to ItemCache, which must already be loaded.
        /// </summary>
        public void SaveItemCacheToDisc()
        {
            if (!Directory.Exists(GalreviaCacheDirPath))
            {
                Directory.CreateDirectory(GalreviaCacheDirPath);
            }
            
            if (File.Exists(ItemCachePath))
            {
                File.Delete(ItemCachePath);
            }

            ItemCache.Serialize(out List<byte> bytes);
            File.WriteAllBytes(ItemCachePath, bytes.ToArray());
            
            Debug.Log("[ResourceManager] Item cache saved to " + ItemCachePath);
        }
        
        /// <summary>
        /// Same pattern again for EnchantmentCache, which must already be loaded.
        /// </summary>
        public void SaveEnchantmentCacheToDisc()
        {
            if (!Directory.Exists(GalreviaCacheDirPath))
            {
                Directory.CreateDirectory(GalreviaCacheDirPath);
            }
            
            if (File.Exists(EnchantmentCachePath))
            {
                File.Delete(EnchantmentCachePath);
            }

            EnchantmentCache.Serialize(out List<byte> bytes);
            File.WriteAllBytes(EnchantmentCachePath, bytes.ToArray());
            
            Debug.Log("[ResourceManager] Enchantment cache saved to " + EnchantmentCachePath);
        }
        
        /// <summary>
        /// This is also called from Initialize. It replaces WorldData and marks the minimap for
        /// re-rendering, but it leaves the textures already stored in _mapTileTextures untouched.
        /// </summary>
        public void LoadWorldFromBytes(byte[] bytes)
        {
            WorldData = GameTerrainData.Deserialize(bytes);
            MinimapTilesRequireRender = true;
        }

        public void LoadItemDataFromBytes(byte[] bytes)
        {
            // Replaces the whole item cache and marks icons for re-rendering. Existing entries in
            // _itemIconTextures stay until they are overwritten.
            ItemCache = ItemCache.Deserialize(bytes);
            ItemIconsRequireRender = true;
        }
        
        public void LoadEnchantmentCacheFromBytes(byte[] bytes)
        {
            // Exceptions from Deserialize propagate to the caller. Initialize catches them and
            // logs them.
            EnchantmentCache = EnchantmentCache.Deserialize(bytes);
        }
        
        /// <summary>
        /// Forwards to the loaded ItemCache, so calling this before an item cache exists throws.
        /// </summary>
        public ItemResource GetItem(long id)
        {
            return ItemCache.GetItem(id);
        }

        /// <summary>
        /// A missing name logs a warning and returns null instead of throwing.
        /// </summary>
        public Texture2D GetTexture(string name)
        {
            if (!_textures.ContainsKey(name))
            {
                Debug.LogWarning("Texture " + name + " doesn't exist!");
                return null;
            }

            return _textures[name];
        }

        /// <summary>
        /// Returns null for coordinates that have not been stored, for example when the tile cache
        /// was incomplete and nothing has been rendered yet.
        /// </summary>
        public Texture2D GetMapTileTexture(Vector2Int coords)
        {
            if (!_mapTileTextures.ContainsKey(coords))
            {
                Debug.LogWarning($"Map tile texture for coords {coords} doesn't exist!");
                return null;
            }

            return _mapTileTextures[coords];
        }

        public Texture2D GetItemIconTexture(long itemId)
        {
            if (!_itemIconTextures.ContainsKey(itemId))
            {
                Debug.LogWarning($"Item icon texture for item {itemId} doesn't exist!");
                return null;
            }

            return _itemIconTextures[itemId];
        }

        /// <summary>
        /// The enum's byte value is the list index. For example, a value of 3 with only 3 icons
        /// assigned fails the Count check and returns null.
        /// </summary>
        public Sprite GetInteractionIcon(InteractionType interactionType)
        {
            if (_interactionIcons.Count <= (byte)interactionType)
            {
                Debug.LogWarning($"No icon for interaction type {interactionType}");
                return null;
            }

            return _interactionIcons[(byte)interactionType];
        }
        
        public Sprite GetSkillIcon(Skill skill)
        {
            if (_skillIcons.Count <= (byte)skill)
            {
                // Enum.GetName puts the skill's name in the warning, rather than its numeric
                // value.
                Debug.LogWarning($"No icon for skill " + Enum.GetName(typeof(Skill), skill));
                return null;
            }

            return _skillIcons[(byte)skill];
        }

        /// <summary>
        /// Colour lookups fall back to Color.gray because Color is a struct and cannot be null.
        /// </summary>
        public Color GetSkinColor(byte skinColorId)
        {
            if (_skinColors.Count <= skinColorId)
            {
                Debug.LogWarning($"Skin color with id {skinColorId} doesn't exist!");
                return Color.gray;
            }

            return _skinColors[skinColorId];
        }
        
        public Color GetClothingColor(byte clothingColorId)
        {
            if (_clothingColors.Count <= clothingColorId)
            {
                Debug.LogWarning($"Clothing color with id {clothingColorId} doesn't exist!");
                return Color.gray;
            }

            return _clothingColors[clothingColorId];
        }
        
        public Color GetHairColor(byte hairColorId)
        {
            if (_hairColors.Count <= hairColorId)
            {
                Debug.LogWarning($"Hair color with id {hairColorId} doesn't exist!");
                return Color.gray;
            }

            return _hairColors[hairColorId];
        }

        /// <summary>
        /// An id equal to or past the track count returns null.
        /// </summary>
        public AudioClip GetMusicTrack(byte musicTrackId)
        {
            if (_musicTracks.Count <= musicTrackId)
            {
                Debug.LogWarning($"Music track with id {musicTrackId} doesn't exist!");
                return null;
            }

            return _musicTracks[musicTrackId];
        }
        
        /// <summary>
        /// As with colours, the byte id is the list index, but a miss returns null instead of a
        /// default model.
        /// </summary>
        public GameObject GetHairModel(byte hairStyleId)
        {
            if (_hairModels.Count <= hairStyleId)
            {
                Debug.LogWarning($"Hair style with id {hairStyleId} doesn't exist!");
                return null;
            }

            return _hairModels[hairStyleId];
        }
        
        public GameObject GetFacialHairModel(byte facialHairStyleId)
        {
            if (_facialHairModels.Count <= facialHairStyleId)
            {
                Debug.LogWarning($"Hair style with id {facialHairStyleId} doesn't exist!");
                return null;
            }

            return _facialHairModels[facialHairStyleId];
        }

        /// <summary>
        /// Deletes the tile folder and its contents recursively, then recreates it empty, so the
        /// Write methods always have a folder to write into.
        /// </summary>
        public void ClearMapTileTextureFileCache()
        {
            if (Directory.Exists(CachedMapTileDirPath))
            {
                Directory.Delete(CachedMapTileDirPath, true);
            }

            Directory.CreateDirectory(CachedMapTileDirPath);
        }
        
        /// <summary>
        /// Same wipe-and-recreate step as the tile folder, applied to the item icon folder.
        /// </summary>
        public void ClearItemIconTextureFileCache()
        {
            if (Directory.Exists(CachedItemIconDirPath))
            {
                Directory.Delete(CachedItemIconDirPath, true);
            }

            Directory.CreateDirectory(CachedItemIconDirPath);
        }

        /// <summary>
        /// The version-x-y file name matches the pattern Initialize checks for, so the tiles
        /// written here are found on the next start. WorldData must be loaded.
        /// </summary>
        public void WriteMapTileTextureToFile(Vector2Int coords, Texture2D mapTileTexture)
        {
            string fileName = $"{WorldData.Version}-{coords.x}-{coords.y}.png";
            string fullPath = CachedMapTileDirPath + fileName;
            byte[] bytes = mapTileTexture.EncodeToPNG();
            File.WriteAllBytes(fullPath, bytes);
        }
        
        /// <summary>
        /// Saved next to the tiles with the version-map name that Initialize looks for.
        /// </summary>
        public void WriteMapTextureToFile(Texture2D mapTexture)
        {
            string fileName = $"{WorldData.Version}-map.png";
            string fullPath = CachedMapTileDirPath + fileName;
            byte[] bytes = mapTexture.EncodeToPNG();
            File.WriteAllBytes(fullPath, bytes);
        }

        /// <summary>
        /// Named by item id alone, so the icons have no version tag.
        /// </summary>
        public void WriteItemIconImageTextureToFile(long itemId, Texture2D itemIconTexture)
        {
            string fileName = $"{itemId}.png";
            string fullPath = CachedItemIconDirPath + fileName;
            byte[] bytes = itemIconTexture.EncodeToPNG();
            File.WriteAllBytes(fullPath, bytes);
        }

        /// <summary>
        /// Removing before Add lets a coordinate be re-stored, replacing the old texture instead of
        /// throwing a duplicate-key error.
        /// </summary>
        public void StoreMapTileTexture(Vector2Int coords, Texture2D mapTileTexture)
        {
            if (_mapTileTextures.ContainsKey(coords))
            {
                _mapTileTextures.Remove(coords);
            }
            
            _mapTileTextures.Add(coords, mapTileTexture);
        }
        
        public void StoreMapTexture(Texture2D mapTexture)
        {
            _mapTexture = mapTexture;
        }

        /// <summary>
        /// Same replace-on-store pattern as the map tiles, keyed by item id.
        /// </summary>
        public void StoreItemIconTexture(long itemId, Texture2D itemIconTexture)
        {
            if (_itemIconTextures.ContainsKey(itemId))
            {
                _itemIconTextures.Remove(itemId);
            }
            
            _itemIconTextures.Add(itemId, itemIconTexture);
        }

        /// <summary>
        /// Uses the texture named cursor-default, with its hotspot 16 pixels right and 16 pixels
        /// down from the top-left corner.
        /// </summary>
        public void ResetCursor()
        {
            SetCursor("cursor-default", new Vector2(16, 16));
        }

        public void SetCursor(string textureName)
        {
            SetCursor(textureName, new Vector2(16, 16));
        }
        
        public void SetCursor(string textureName, Vector2 hotspot)
        {
            // If the name is missing, GetTexture returns null, and Unity's SetCursor with a null
            // texture falls back to the system cursor.
            UnityEngine.Cursor.SetCursor(GetTexture(textureName), hotspot, CursorMode.Auto);
        }
        
        /// <summary>
        /// Does a linear scan of the world's zone entries. It returns the first entry whose Id
        /// matches, or null when no world is loaded or no zone matches.
        /// </summary>
        public ZoneData.ZoneDataEntry? GetZoneFromId(ulong zoneId)
        {
            if (WorldData == null)
                return null;
            
            foreach (var zone in WorldData.Zones.Entries)
            {
                if (zone.Id == zoneId)
                {
                    return zone;
                }
            }

            return null;
        }
    }
}
