/*
 * Keeps the client's copy of the game world in step with server packets. It holds spawned network
 * entities keyed by net id and player characters keyed by player id. Each public Handle...Packet
 * method casts its packet, looks up the entity it names, and passes the change to that entity, the
 * UIManager singleton or the EventManager bus. Entities are created through SpawnEntity, which
 * also registers any player they carry, and removed through DespawnEntity, which deregisters that
 * player first. Initialize must run before player spawns, because RegisterPlayer uses the input
 * controller it creates. InitializeMenuWorld sets up the terrain and listens for render-finished
 * events, whose textures it saves through ResourceManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galrevia.World;
using DG.Tweening;
using VelteTo.Attributes;
using VelteTo.Components;
using VelteTo.Events;
using VelteTo.Network;
using VelteTo.Network.Packets;
using VelteTo.Resources;
using VelteTo.Utility;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace VelteTo.Managers
{
    [UnitySingleton(UnitySingletonAttribute.Type.ExistsInScene, dontDestroyOnLoad: true, sceneName: "WorldManager", additiveLoad: false)]
    public class WorldManager : UnitySingleton<WorldManager>
    {
        /// <summary>
        /// Instantiated once for each new net id in SpawnEntity, which reads a
        /// NetworkEntityComponent from the clone, so the prefab needs one on its root.
        /// </summary>
        [SerializeField] private GameObject _entityPrefab;
        /// <summary>
        /// Instantiated once in Initialize, which reads a PlayerInputComponent from the clone;
        /// RegisterPlayer later binds that controller to the local player's entity.
        /// </summary>
        [SerializeField] private GameObject _playerControllerPrefab;
        /// <summary>
        /// Initialized by both Initialize and InitializeMenuWorld; its visible chunk region then
        /// follows world entity packets and local player chunk changes.
        /// </summary>
        [SerializeField] private TerrainComponent _terrain;
        
        /// <summary>
        /// Played at the healed entity's position, only for Food or Drink heals.
        /// </summary>
        [SerializeField] private AudioEvent _eatAudioEvent;
        /// <summary>
        /// Played from the delayed attack callback at the attacker's position when the hit lands
        /// with damage above zero.
        /// </summary>
        [SerializeField] private AudioEvent _combatAttackAudioEvent;
        /// <summary>
        /// Played when an attack is neither dodged nor missed but deals zero damage.
        /// </summary>
        [SerializeField] private AudioEvent _combatBadAttackAudioEvent;
        /// <summary>
        /// Played in addition to the hit or miss sound whenever DmgBlocked is above zero.
        /// </summary>
        [SerializeField] private AudioEvent _combatBlockAudioEvent;
        /// <summary>
        /// Played when the attack packet reports a dodge or a miss.
        /// </summary>
        [SerializeField] private AudioEvent _combatMissAudioEvent;
        /// <summary>
        /// Played when the target's health reads as dead after the attack's damage has been
        /// applied.
        /// </summary>
        [SerializeField] private AudioEvent _combatDeathAudioEvent;

        /// <summary>
        /// Started by RenderMapTiles; Update also reads IsRendering to hold back chunk view
        /// distance changes while a render runs.
        /// </summary>
        [SerializeField] private MapTileRendererComponent _mapTileRenderer;
        [SerializeField] private ItemIconRendererComponent _itemIconRenderer;

        /// <summary>
        /// Passed to the map tile renderer as the colour for water; also readable through
        /// MapTileWaterColor.
        /// </summary>
        [SerializeField] private Color _mapTileWaterColor = Color.blue;

        [SerializeField] private PostProcessVolume _postProcessVolume;

        /// <summary>
        /// Keyed by PlayerId. Registering an id that is already present replaces the earlier entry.
        /// </summary>
        private Dictionary<ulong, PlayerCharacter> _players = new Dictionary<ulong, PlayerCharacter>();
        public IReadOnlyDictionary<ulong, PlayerCharacter> Players => _players;
        
        /// <summary>
        /// Keyed by entity net id; every packet handler that names an entity looks it up here, and
        /// unknown ids are logged and dropped.
        /// </summary>
        private Dictionary<ulong, NetworkEntityComponent> _ents = new Dictionary<ulong, NetworkEntityComponent>();
        public IReadOnlyDictionary<ulong, NetworkEntityComponent> Ents => _ents;
        /// <summary>
        /// Set by RegisterPlayer for the local player and never cleared by DeregisterPlayer. The
        /// exp, level and skills handlers use it without a null check, so those packets need the
        /// local player registered first.
        /// </summary>
        private PlayerCharacter _localPlayerCharacter;
        public PlayerCharacter LocalPlayer => _localPlayerCharacter;
        private PlayerInputComponent _playerController;
        public PlayerInputComponent LocalPlayerController => _playerController;
        public TerrainComponent Terrain => _terrain;
        public PostProcessVolume PostProcessVolume => _postProcessVolume;
        public Color MapTileWaterColor => _mapTileWaterColor;

        /// <summary>
        /// Null until Initialize or InitializeMenuWorld runs; until then Update does nothing.
        /// </summary>
        private PreferencesManager _prefsManager;

        /// <summary>
        /// Set to true by the first incremental world entities packet and cleared after a full sync
        /// that is applied at once. It decides whether a full sync is applied directly or behind
        /// the loading screen.
        /// </summary>
        private bool _completedWorldLoad;

        /// <summary>
        /// Checks the preferences every frame. A changed chunk view distance is copied to the
        /// terrain, and the visible chunks are then reactivated. While a map tile render is
        /// running, the method returns early; the two values still differ, so the change is picked
        /// up on a later frame after the render ends.
        /// </summary>
        private void Update()
        {
            if (_prefsManager != null)
            {
                if (Terrain.ChunkViewDistance != _prefsManager.Preferences.ChunkViewDistance)
                {
                    if (_mapTileRenderer != null && _mapTileRenderer.IsRendering)
                    {
                        return;
                    }

                    Debug.Log($"Chunk view distance changed from {Terrain.ChunkViewDistance} to {_prefsManager.Preferences.ChunkViewDistance}.");
                    Terrain.ChunkViewDistance = _prefsManager.Preferences.ChunkViewDistance;
                    // Runs after the new distance is set, so the chunk set it activates matches
                    // that distance.
                    Terrain.ActivateVisibleChunks();
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown net id instead of throwing, so callers must check the
        /// result.
        /// </summary>
        public NetworkEntityComponent GetNetworkEntity(ulong entNetId)
        {
            if (_ents.ContainsKey(entNetId))
            {
                return _ents[entNetId];
            }

            return null;
        }

        /// <summary>
        /// Builds a PlayerCharacter around the InfoComponent on the player's GameObject. The entry
        /// is removed before Add because Dictionary.Add throws on a duplicate key; re-registering
        /// an id therefore replaces the old character.
        /// </summary>
        public void RegisterPlayer(PlayerComponent playerComponent)
        {
            PlayerCharacter playerCharacter = new PlayerCharacter
            {
                WorldCharacter = playerComponent.gameObject.GetComponent<InfoComponent>()
            };
            
            if (_players.ContainsKey(playerComponent.PlayerId))
            {
                _players.Remove(playerComponent.PlayerId);
            }
            
            _players.Add(playerComponent.PlayerId, playerCharacter);

            // When the local player registers again, its skills are copied from the previous local
            // character. This keeps skill data already received from SkillsPacket, ExpPacket or
            // LvlUpPacket.
            if (playerComponent.IsLocalPlayer)
            {
                if (_localPlayerCharacter != null)
                {
                    playerCharacter.Skills = _localPlayerCharacter.Skills;
                }

                _localPlayerCharacter = playerCharacter;
                // _playerController is created in Initialize; if Initialize has not run, this
                // dereferences null.
                _playerController.Initialize(playerComponent.gameObject.GetComponent<NetworkEntityComponent>());
                // Fired after the controller is bound, so listeners see a local player that is
                // already controllable.
                EventManager.Instance.TriggerEvent(new LocalPlayerSpawnedEvent { GameObject = playerComponent.gameObject });
            }
            
            Debug.Log($"[WorldManager] Player {playerComponent.PlayerId} registered. IsLocalPlayer = {playerComponent.IsLocalPlayer}");
        }
        
        /// <summary>
        /// Removes the player only from _players; _localPlayerCharacter is kept so its skills can
        /// carry over to the next local registration. An unknown id is logged as an error and
        /// nothing changes.
        /// </summary>
        public void DeregisterPlayer(PlayerComponent playerComponent)
        {
            if (!_players.ContainsKey(playerComponent.PlayerId))
            {
                Debug.LogError($"Failed to deregister player character with player id {playerComponent.PlayerId}");
                return;
            }
            
            _players.Remove(playerComponent.PlayerId);
            
            Debug.Log($"[WorldManager] Player {playerComponent.PlayerId} deregistered.");
        }
        
        /// <summary>
        /// An unknown net id is logged and ignored. A player carried by the entity is deregistered
        /// before the entity leaves _ents and its GameObject is destroyed. Unity's Destroy takes
        /// effect at the end of the current frame, not immediately.
        /// </summary>
        private void DespawnEntity(ulong entityNetId)
        {
            if (!_ents.TryGetValue(entityNetId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to despawn entity net id {entityNetId}");
                return;
            }

            if (ent.Player != null)
            {
                DeregisterPlayer(ent.Player);
            }
            
            _ents.Remove(entityNetId);
            Destroy(ent.gameObject);
        }

        /// <summary>
        /// A net id that already exists is not duplicated: the existing entity is reinitialized
        /// with the new state and its player is not registered again.
        /// </summary>
        private void SpawnEntity(ulong entNetId, List<(uint, EntityState)> state)
        {
            if (_ents.ContainsKey(entNetId))
            {
                Debug.LogWarning($"[WorldManager::SpawnEntity] Entity with net id {entNetId} already exists, will update transform state instead");
                _ents[entNetId].Initialize(entNetId, state);
                return;
            }

            // Created at the origin with identity rotation; the state list is handed to Initialize
            // straight afterwards.
            var ent = Instantiate(_entityPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkEntityComponent>();
            ent.Initialize(entNetId, state);

            _ents.Add(entNetId, ent);

            // Registration happens after the entity is added to _ents, so the entity can already
            // be found by net id when RegisterPlayer fires LocalPlayerSpawnedEvent.
            if (ent.Player != null)
            {
                RegisterPlayer(ent.Player);
            }
        }

        /// <summary>
        /// Remains Guid.Empty until Initialize subscribes; OnDestroy uses that to tell whether
        /// there is a listener to remove.
        /// </summary>
        private Guid _localPlayerChunkChangedEventListenerGuid;

        /// <summary>
        /// Subscribes to local player chunk changes, creates the player input controller, caches
        /// the preferences singleton, and initializes the terrain with the current chunk view
        /// distance. Later player registration relies on the controller created here.
        /// </summary>
        public override void Initialize()
        {
            _localPlayerChunkChangedEventListenerGuid = EventManager.Instance.AddEventListener<LocalPlayerChunkChangedEvent>(OnLocalPlayerChunkChanged);
            
            _playerController = Instantiate(_playerControllerPrefab, Vector3.zero, Quaternion.identity).GetComponent<PlayerInputComponent>();

            _prefsManager = UnitySingleton<PreferencesManager>.Instance;

            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            _terrain.Initialize(resourceManager.WorldData, resourceManager.Resources, _prefsManager.Preferences.ChunkViewDistance);
        }

        /// <summary>
        /// Guards InitializeMenuWorld so the four render listeners are added once, and tells
        /// OnDestroy whether they need removing.
        /// </summary>
        private bool _didAddWorldRenderCallbacks;
        private Guid _itemIconFinishedRenderingEventListenerGuid;
        private Guid _allItemIconsFinishedRenderingEventListenerGuid;
        private Guid _mapTileFinishedRenderingEventListenerGuid;
        private Guid _allMapTilesFinishedRenderingEventListenerGuid;
        
        /// <summary>
        /// Can be called more than once. The render listeners are added only on the first call,
        /// while the preferences lookup and terrain initialization are repeated on every call.
        /// </summary>
        public void InitializeMenuWorld()
        {
            if (!_didAddWorldRenderCallbacks)
            {
                _didAddWorldRenderCallbacks = true;
                
                _itemIconFinishedRenderingEventListenerGuid = EventManager.Instance.AddEventListener<ItemIconFinishedRenderingEvent>(OnItemIconFinishedRendering);
                _allItemIconsFinishedRenderingEventListenerGuid = EventManager.Instance.AddEventListener<AllItemIconsFinishedRenderingEvent>(OnAllItemIconsFinishedRendering);
            
                _mapTileFinishedRenderingEventListenerGuid = EventManager.Instance.AddEventListener<MapTileFinishedRenderingEvent>(OnMapTileFinishedRendering);
                _allMapTilesFinishedRenderingEventListenerGuid = EventManager.Instance.AddEventListener<AllMapTilesFinishedRenderingEvent>(OnAllMapTilesFinishedRendering);
            }

            _prefsManager = UnitySingleton<PreferencesManager>.Instance;
            
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            _terrain.Initialize(resourceManager.WorldData, resourceManager.Resources, _prefsManager.Preferences.ChunkViewDistance);
        }

        /// <summary>
        /// Removes every listener this manager added so the event bus keeps no callbacks into a
        /// destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            // Removal is skipped when the manager no longer exists.
            if (!EventManager.InstanceExists)
            {
                return;
            }

            // An empty guid means Initialize never subscribed, so there is nothing to remove.
            if (_localPlayerChunkChangedEventListenerGuid != Guid.Empty)
            {
                EventManager.Instance.RemoveEventListener<LocalPlayerChunkChangedEvent>(_localPlayerChunkChangedEventListenerGuid);
            }

            if (_didAddWorldRenderCallbacks)
            {
                EventManager.Instance.RemoveEventListener<ItemIconFinishedRenderingEvent>(_itemIconFinishedRenderingEventListenerGuid);
                EventManager.Instance.RemoveEventListener<AllItemIconsFinishedRenderingEvent>(_allItemIconsFinishedRenderingEventListenerGuid);
                EventManager.Instance.RemoveEventListener<MapTileFinishedRenderingEvent>(_mapTileFinishedRenderingEventListenerGuid);
                EventManager.Instance.RemoveEventListener<AllMapTilesFinishedRenderingEvent>(_allMapTilesFinishedRenderingEventListenerGuid);
            }
        }

        /// <summary>
        /// Clears the cached tile files first so the render can write fresh ones. The finished
        /// tiles are saved only if InitializeMenuWorld has added the render listeners.
        /// </summary>
        public void RenderMapTiles()
        {
            UnitySingleton<ResourceManager>.Instance.ClearMapTileTextureFileCache();
            _mapTileRenderer.StartMapTileRender(_terrain, _mapTileWaterColor);
        }

        /// <summary>
        /// Each finished tile is written to disk and also stored in memory under its coordinates.
        /// </summary>
        private void OnMapTileFinishedRendering(MapTileFinishedRenderingEvent e)
        {
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            resourceManager.WriteMapTileTextureToFile(e.Coords, e.Texture);
            resourceManager.StoreMapTileTexture(e.Coords, e.Texture);
        }

        /// <summary>
        /// The combined map is saved the same way. Clearing MinimapTilesRequireRender marks the
        /// render as done.
        /// </summary>
        private void OnAllMapTilesFinishedRendering(AllMapTilesFinishedRenderingEvent e)
        {
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            resourceManager.WriteMapTextureToFile(e.FinalMapTexture);
            resourceManager.StoreMapTexture(e.FinalMapTexture);
            resourceManager.MinimapTilesRequireRender = false;
        }

        /// <summary>
        /// Clears the cached icon files, then renders an icon for each entry in the resource
        /// manager's item cache; results arrive through the item icon events.
        /// </summary>
        public void RenderItemIcons()
        {
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            resourceManager.ClearItemIconTextureFileCache();
            _itemIconRenderer.StartItemIconRender(resourceManager.ItemCache);
        }

        /// <summary>
        /// Each finished icon is written to disk and stored in memory under its item id.
        /// </summary>
        private void OnItemIconFinishedRendering(ItemIconFinishedRenderingEvent e)
        {
            ResourceManager resourceManager = UnitySingleton<ResourceManager>.Instance;
            resourceManager.WriteItemIconImageTextureToFile(e.ItemId, e.Texture);
            resourceManager.StoreItemIconTexture(e.ItemId, e.Texture);
        }
        
        /// <summary>
        /// Marks item icons as no longer needing a render once the whole batch has finished.
        /// </summary>
        private void OnAllItemIconsFinishedRendering(AllItemIconsFinishedRenderingEvent e)
        {
            UnitySingleton<ResourceManager>.Instance.ItemIconsRequireRender = false;
        }

        /// <summary>
        /// Despawns run before spawns. Example: if id 7 is in both lists, the old entity 7 is
        /// removed and destroyed, then a new entity 7 is created from the new state. In the reverse
        /// order, the spawn would only reinitialize entity 7 and the despawn would then delete it.
        /// </summary>
        private void SpawnAndDespawnEnts(List<EntityData> spawnedEnts, List<ulong> despawnedEnts)
        {
            foreach (ulong despawnedEnt in despawnedEnts.ToList())
            {
                DespawnEntity(despawnedEnt);
            }
            
            foreach (EntityData n in spawnedEnts)
            {
                SpawnEntity(n.EntNetId, n.State);
            }
        }

        // This gets called when we change chunks, a new player enters our chunk or player leaves our chunk.
        public void HandleWorldEntitiesPacket(NetworkPacket pckt)
        {
            // Handlers cast the packet directly, so the caller must route only matching packet
            // types here; any other type throws InvalidCastException.
            WorldEntitiesPacket worldEntsPckt = (WorldEntitiesPacket)pckt;

            Debug.Log($"[WorldManager] Handling WorldEntitiesPacket for chunk {worldEntsPckt.ChunkCoords}: {worldEntsPckt.Ents.Count} ents added and {worldEntsPckt.RemovedEnts.Count} ents removed");

            // Trace: the first full sync arrives with _completedWorldLoad false and is applied at
            // once. Incremental packets then set the flag to true. A later full sync, such as a
            // world change, goes through the loading screen instead.
            if (worldEntsPckt.IsFullSync)
            {
                if (_completedWorldLoad)
                {
                    // The key list is copied because DespawnEntity removes entries from _ents, and
                    // changing a Dictionary while enumerating it throws.
                    if (worldEntsPckt.RemovedEnts.Count == 0)
                    {
                        // Sometimes we're the only client in this world and there are no ents to despawn,
                        // we'll manually despawn all ents and empty the dictionary manually.
                        foreach (ulong entKey in new List<ulong>(_ents.Keys))
                        {
                            DespawnEntity(entKey);
                        }
                    }

                    // Runs from the loading screen. The camera is turned off, the visible region
                    // moves to the packet's chunk, the entity lists are applied and NetworkManager
                    // is told the load is complete.
                    void Callback()
                    {
                        _playerController.SetIsCameraActive(false);
                        _terrain.SetVisibleChunkRegion(worldEntsPckt.ChunkCoords);
                        SpawnAndDespawnEnts(worldEntsPckt.Ents, worldEntsPckt.RemovedEnts);
                        UnitySingleton<NetworkManager>.Instance.LoadComplete();
                    }

                    // Turns the camera back on; passed to the loading screen as its second
                    // callback, so it runs when the screen hides.
                    void HideLoadingScreenCallback()
                    {
                        _playerController.SetIsCameraActive(true);
                    }

                    // Returns here so the direct path below does not also apply the packet.
                    UnitySingleton<UIManager>.Instance.ShowLoadingScreen(Callback, HideLoadingScreenCallback);
                    return;
                }

                // Direct path for a full sync received before any incremental packet; it does the
                // same work as Callback but without a loading screen or camera toggling.
                _terrain.SetVisibleChunkRegion(worldEntsPckt.ChunkCoords);
                SpawnAndDespawnEnts(worldEntsPckt.Ents, worldEntsPckt.RemovedEnts);
                UnitySingleton<NetworkManager>.Instance.LoadComplete();
                // Cleared so that another full sync arriving before an incremental packet is also
                // applied directly.
                _completedWorldLoad = false;
            }
            else
            {
                // So when entering a new world, we get some world entities packets before the client is done loading / initializing stuff.
                // We should just wait until the initializing is completed before actually allowing the player to get transforms.
                _terrain.SetVisibleChunkRegion(worldEntsPckt.ChunkCoords);
                SpawnAndDespawnEnts(worldEntsPckt.Ents, worldEntsPckt.RemovedEnts);
                if (!_completedWorldLoad)
                {
                    _completedWorldLoad = true;
                }
            }
        }
        
        /// <summary>
        /// Replaces the entity's state with the packet's state; an unknown net id is logged and the
        /// packet dropped.
        /// </summary>
        public void HandleEntityStatePacket(NetworkPacket pckt)
        {
            EntityStatePacket statePckt = (EntityStatePacket)pckt;
            if (!_ents.TryGetValue(statePckt.NetworkEntityId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to get entity with id {statePckt.NetworkEntityId}");
                return;
            }
            ent.RestoreState(statePckt.State);
        }

        /// <summary>
        /// The entity's queued transform state is discarded before the new destination list is
        /// handed to its movement component.
        /// </summary>
        public void HandleMovePacket(NetworkPacket pckt)
        {
            MovePacket movementPckt = (MovePacket)pckt;
            
            if (!_ents.TryGetValue(movementPckt.NetworkEntityId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to get entity with id {movementPckt.NetworkEntityId}");
                return;
            }

            ent.ClearQueuedTransformState();
            ent.Movement.HandleMove(movementPckt.Dests);
        }

        /// <summary>
        /// The movement indicator is hidden before the lookup, so it is hidden even when the entity
        /// id is unknown.
        /// </summary>
        public void HandleHaltPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handle HaltPacket");
            
            HaltPacket haltPckt = (HaltPacket)pckt;

            EventManager.Instance.TriggerEvent(new HideMovementIndicatorEvent());
            
            if (!_ents.TryGetValue(haltPckt.NetEntId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to get entity with id {haltPckt.NetEntId}");
                return;
            }

            ent.Movement.Halt();
        }

        public void HandleSpawnEntityPacket(NetworkPacket pckt)
        {
            // This is usually redundant, we should be getting spawn packets from the WorldEntitiesPacket but happens in special circumstances
            // e.g. a bunch of monsters next to each other all spawn into a chunks range at the same time as the player, we might only get
            // some spawn packets and not others.
            SpawnEntityPacket spawnEntPckt = (SpawnEntityPacket)pckt;
            // SpawnEntity reinitializes an entity that already exists, so a spawn packet that
            // repeats one from a world entities packet creates no duplicate.
            SpawnEntity(spawnEntPckt.Data.EntNetId, spawnEntPckt.Data.State);
        }

        /// <summary>
        /// The log line runs after DespawnEntity, including when that call has already logged a
        /// failure for an unknown id.
        /// </summary>
        public void HandleDespawnEntityPacket(NetworkPacket pckt)
        {
            DespawnEntityPacket despawnEntPckt = (DespawnEntityPacket)pckt;
            DespawnEntity(despawnEntPckt.EntNetId);
            Debug.Log("[WorldManager] Handle DespawnEntityPacket");
        }

        /// <summary>
        /// A PlayerId of 0 keeps the packet's SenderUsername. A known player's name is taken from
        /// their world character, and a chat bubble is added only on the Local channel. An unknown
        /// non-zero id falls back to SenderUsername with no bubble. The chat event is fired in all
        /// three cases.
        /// </summary>
        public void HandleChatPacket(NetworkPacket pckt)
        {
            ChatPacket chatPckt = (ChatPacket)pckt;
            string username = chatPckt.SenderUsername;
            if (chatPckt.PlayerId != 0)
            {
                if (_players.TryGetValue(chatPckt.PlayerId, out PlayerCharacter playerCharacter))
                {
                    username = playerCharacter.WorldCharacter.Name;

                    if (chatPckt.Channel == ChatChannel.Local)
                    {
                        UnitySingleton<UIManager>.Instance.CreateChatBubble(chatPckt.Message, playerCharacter.WorldCharacter);
                    }                    
                }
            }
            
            ChatMessageEvent msgEvent = new ChatMessageEvent
            {
                SenderUsername = username,
                Message = chatPckt.Message,
                Channel = chatPckt.Channel
            };
            EventManager.Instance.TriggerEvent(msgEvent);
        }

        /// <summary>
        /// Puts the message in a chat bubble above the speaking entity. An id of 0 is rejected
        /// before lookup; an unknown id or an entity without an InfoComponent is logged and
        /// ignored.
        /// </summary>
        public void HandleSpeakPacket(NetworkPacket pckt)
        {
            SpeakPacket speakPckt = (SpeakPacket)pckt;

            if (speakPckt.EntNetId == 0)
            {
                Debug.LogWarning($"Got a SpeakPacket with EntId = 0");
                return;
            }
            
            if (!_ents.TryGetValue(speakPckt.EntNetId, out NetworkEntityComponent ent))
            {
                Debug.LogWarning($"Failed to get entity with id {speakPckt.EntNetId}");
                return;
            }

            InfoComponent infoComponent = ent.Info;
            if (infoComponent == null)
            {
                Debug.LogError($"Failed to get CharacterInfoComponent for net ent {speakPckt.EntNetId}");
                return;
            }
            
            UnitySingleton<UIManager>.Instance.CreateChatBubble(speakPckt.Message, infoComponent);
        }

        /// <summary>
        /// Both the attacker and the target must be known, and the target must have an
        /// InfoComponent. Health changes at once; the effects, sounds and UI texts follow 0.05
        /// seconds later in a DOTween sequence.
        /// </summary>
        public void HandleAttackPacket(NetworkPacket pckt)
        {
            AttackPacket attackPckt = (AttackPacket)pckt;
            if (!_ents.TryGetValue(attackPckt.SrcEntId, out NetworkEntityComponent sourceNetEnt))
            {
                Debug.LogError($"Failed to get entity with id {attackPckt.SrcEntId}");
                return;
            }
            
            if (!_ents.TryGetValue(attackPckt.TargetEntId, out NetworkEntityComponent targetNetEnt))
            {
                Debug.LogError($"Failed to get entity with id {attackPckt.TargetEntId}");
                return;
            }
            
            InfoComponent targetEnt = targetNetEnt.Info;
            if (targetEnt == null)
            {
                Debug.LogError($"Failed to get CharacterInfoComponent for net ent {attackPckt.TargetEntId}");
                return;
            }

            // Subtraction that stops at zero. Example: Hp 10 and Dmg 3 give 7; Hp 5 and Dmg 8 give
            // 0 instead of wrapping around as an unsigned value.
            uint hp = targetEnt.Health.Hp;
            if (targetEnt.Health.Hp > attackPckt.Dmg)
            {
                hp -= attackPckt.Dmg;
            }
            else
            {
                hp = 0;
            }
            
            targetEnt.Health.RestoreState(new HealthState { Hp = hp, MaxHp = targetEnt.Health.MaxHp });

            // The attack animation trigger fires immediately; ?. skips it when the entity has no
            // animator.
            sourceNetEnt.Animator?.SetTrigger("AttackTrigger");

            DOTween.Sequence().AppendCallback(() =>
            {
                // The red flash depends only on damage above zero, whatever the dodge or miss
                // flags say.
                if (attackPckt.Dmg > 0)
                {
                    targetEnt.FlashMaterialColor(Color.red);
                }
                
                // Exactly one of the miss, hit or bad-attack sounds plays. The block and death
                // sounds can be added on top of it.
                if (attackPckt.DidDodge || attackPckt.DidMiss)
                {
                    _combatMissAudioEvent?.Play(sourceNetEnt.transform.position);
                }
                else
                {
                    if (attackPckt.Dmg > 0)
                    {
                        _combatAttackAudioEvent?.Play(sourceNetEnt.transform.position);
                    }
                    else
                    {
                        _combatBadAttackAudioEvent?.Play(sourceNetEnt.transform.position);
                    }
                }

                if (attackPckt.DmgBlocked > 0)
                {
                    _combatBlockAudioEvent?.Play(sourceNetEnt.transform.position);
                }

                // Health was already updated above, so a killing blow reads as dead here and plays
                // the death sound.
                if (targetEnt.Health.IsDead)
                {
                    _combatDeathAudioEvent?.Play(sourceNetEnt.transform.position);
                }
                
                UnitySingleton<UIManager>.Instance.CreateHealthbar(targetEnt);
                UnitySingleton<UIManager>.Instance.CreateDamageText(targetEnt, attackPckt.Dmg, attackPckt.DmgBlocked, attackPckt.DidDodge, attackPckt.DidMiss, DamageType.None);
            }).SetDelay(0.05f);
        }

        /// <summary>
        /// Announces combat against the target entity through the event bus; an unknown id is
        /// logged as an error.
        /// </summary>
        public void HandleCombatStartPacket(NetworkPacket pckt)
        {
            CombatStartPacket combatStartPckt = (CombatStartPacket)pckt;
            
            if (!_ents.TryGetValue(combatStartPckt.TgtEntNetId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to get entity with id {combatStartPckt.TgtEntNetId}");
                return;
            }
            
            EventManager.Instance.TriggerEvent(new OnCombatStartEvent { TargetEnt = ent });
        }

        /// <summary>
        /// Same as combat start, but an unknown target id is only a warning.
        /// </summary>
        public void HandleCombatStopPacket(NetworkPacket pckt)
        {
            CombatStopPacket combatStopPckt = (CombatStopPacket)pckt;
            
            if (!_ents.TryGetValue(combatStopPckt.TgtEntNetId, out NetworkEntityComponent ent))
            {
                Debug.LogWarning($"[HandleCombatStopPacket] Failed to get entity with id {combatStopPckt.TgtEntNetId}");
                return;
            }
            
            EventManager.Instance.TriggerEvent(new OnCombatStopEvent { TargetEnt = ent });
        }

        /// <summary>
        /// The raw skill value is cast to Skill. For an undefined value, Enum.GetName returns null
        /// and the chat line shows no skill name. The exp is added to the local character before
        /// the chat message and event go out.
        /// </summary>
        public void HandleExpPacket(NetworkPacket pckt)
        {
            ExpPacket expPacket = (ExpPacket)pckt;
            _localPlayerCharacter.AddSkillExp((Skill)expPacket.Skill, expPacket.Exp);
            string skillName = Enum.GetName(typeof(Skill), (Skill)expPacket.Skill);
            EventManager.Instance.TriggerEvent(new ChatMessageEvent { SenderUsername = null, Message = $"<color=#b55088>+{expPacket.Exp} {skillName} exp</color>", Channel = ChatChannel.System });
            EventManager.Instance.TriggerEvent(new OnSkillExpGainedEvent { Skill = (Skill)expPacket.Skill, Exp = expPacket.Exp, });
        }

        /// <summary>
        /// The level shown in the message and the event is read back from the local character after
        /// SetSkillLvl, not taken straight from the packet.
        /// </summary>
        public void HandleLvlUpPacket(NetworkPacket pckt)
        {
            LvlUpPacket lvlUpPacket = (LvlUpPacket)pckt;
            _localPlayerCharacter.SetSkillLvl((Skill)lvlUpPacket.Skill, lvlUpPacket.Level, lvlUpPacket.ExperienceToCurrentLevel, lvlUpPacket.ExperienceToNextLevel);
            uint skillLvl = _localPlayerCharacter.GetSkillLevel((Skill)lvlUpPacket.Skill);
            string skillName = Enum.GetName(typeof(Skill), lvlUpPacket.Skill);
            EventManager.Instance.TriggerEvent(new ChatMessageEvent { SenderUsername = String.Empty, Message = $"<color=#2ce8f5>Your {skillName} skill has leveled up to {skillLvl}!</color>", Channel = ChatChannel.System });
            EventManager.Instance.TriggerEvent(new OnSkillLevelGainedEvent { Skill = (Skill)lvlUpPacket.Skill, Level = skillLvl, ExpToCurrentLevel = lvlUpPacket.ExperienceToCurrentLevel, ExpToNextLevel = lvlUpPacket.ExperienceToNextLevel});
            
            // The level-up sound plays without a position and without a null check on the resource
            // manager's audio event.
            UnitySingleton<ResourceManager>.Instance.LevelUpAudioEvent.Play();
        }

        /// <summary>
        /// Replaces the local character's whole skills collection, then tells listeners to refresh.
        /// </summary>
        public void HandleSkillsPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling Skills Packet");
            SkillsPacket skillsPacket = (SkillsPacket)pckt;
            _localPlayerCharacter.Skills = skillsPacket.Skills;
            EventManager.Instance.TriggerEvent(new OnLocalPlayerSkillsUpdatedEvent());
        }
        
        /// <summary>
        /// Bonuses go straight to the character UI; stats and spell effects are sent out as two
        /// separate events, in that order.
        /// </summary>
        public void HandleStatsPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling Stats Packet");
            StatsPacket statsPacket = (StatsPacket)pckt;
            
            UnitySingleton<UIManager>.Instance.CharacterUI.UpdateStats(statsPacket.Bonuses, statsPacket.ClassBonuses);
            
            EventManager.Instance.TriggerEvent(new OnLocalPlayerStatsUpdatedEvent
            {
                Stats = statsPacket.Stats
            });
            
            EventManager.Instance.TriggerEvent(new OnLocalPlayerSpellEffectsUpdatedEvent
            {
                SpellEffects = statsPacket.SpellEffects
            });
        }

        /// <summary>
        /// Hands the full item list to the inventory UI to restore.
        /// </summary>
        public void HandleInventoryPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling Inventory Packet");
            InventoryPacket inventoryPacket = (InventoryPacket)pckt;
            UnitySingleton<UIManager>.Instance.InventoryUI.RestoreItems(inventoryPacket.Items);
        }

        /// <summary>
        /// The log shows only the first three tuple fields, while all four are passed to AddItem.
        /// </summary>
        public void HandleInventoryAddPacket(NetworkPacket pckt)
        {
            InventoryAddPacket addPacket = (InventoryAddPacket)pckt;
            Debug.Log($"[WorldManager] Handling InventoryAddPacket. ({addPacket.Item.Item1}, {addPacket.Item.Item2}, {addPacket.Item.Item3})");
            UnitySingleton<UIManager>.Instance.InventoryUI.AddItem(addPacket.Item.Item1, addPacket.Item.Item2, addPacket.Item.Item3, addPacket.Item.Item4);
        }

        /// <summary>
        /// Passes the two tuple fields of the packet's item to the inventory UI's RemoveItem.
        /// </summary>
        public void HandleInventoryRemovePacket(NetworkPacket pckt)
        {
            InventoryRemovePacket removePacket = (InventoryRemovePacket)pckt;
            Debug.Log($"[WorldManager] Handling InventoryRemovePacket. ({removePacket.Item.Item1}, {removePacket.Item.Item2})");
            UnitySingleton<UIManager>.Instance.InventoryUI.RemoveItem(removePacket.Item.Item1, removePacket.Item.Item2);
        }
        
        
        /// <summary>
        /// The packet's equipment slot is cast to ItemSlot before the character UI removes that
        /// equipment.
        /// </summary>
        public void HandleInventoryUnequipPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling InventoryUnequip Packet");
            InventoryUnequipPacket unequipPacket = (InventoryUnequipPacket)pckt;
            UnitySingleton<UIManager>.Instance.CharacterUI.RemoveEquipment((ItemSlot)unequipPacket.EquipmentSlot);
        }

        /// <summary>
        /// The eat sound plays only for Food or Drink heals. Health is capped at MaxHp; example: Hp
        /// 90, MaxHp 100 and Amount 25 give 100, while Amount 5 gives 95.
        /// </summary>
        public void HandleHealPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling HealPacket");
            HealPacket healPacket = (HealPacket)pckt;
            
            if (!_ents.TryGetValue(healPacket.EntNetId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to get entity with id {healPacket.EntNetId}");
                return;
            }

            InfoComponent infoComponent = ent.Info;
            if (infoComponent == null)
            {
                Debug.LogError($"Failed to get CharacterInfoComponent for net ent {healPacket.EntNetId}");
                return;
            }

            if (healPacket.HealType == HealType.Food || healPacket.HealType == HealType.Drink)
            {
                _eatAudioEvent?.Play(ent.transform.position);
            }
            
            uint hp = infoComponent.Health.Hp;
            if (hp + healPacket.Amount > infoComponent.Health.MaxHp)
            {
                hp = infoComponent.Health.MaxHp;
            }
            else
            {
                hp += healPacket.Amount;
            }

            infoComponent.Health.RestoreState(new HealthState { Hp = hp, MaxHp = infoComponent.Health.MaxHp });
            UnitySingleton<UIManager>.Instance.CreateHealthbar(infoComponent);
            UnitySingleton<UIManager>.Instance.CreateHealText(infoComponent, healPacket.Amount);
        }

        /// <summary>
        /// Checked subtraction throws OverflowException when the damage exceeds current health, and
        /// the catch turns that into 0. Example: Hp 4 and Amount 9 give 0; Hp 4 and Amount 4 reach
        /// 0 without an exception.
        /// </summary>
        public void HandleDamagePacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling DamagePacket");
            
            DamagePacket damagePacket = (DamagePacket)pckt;

            if (!_ents.TryGetValue(damagePacket.EntNetId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to get entity with id {damagePacket.EntNetId}");
                return;
            }

            InfoComponent infoComponent = ent.Info;
            if (infoComponent == null)
            {
                Debug.LogError($"Failed to get CharacterInfoComponent for net ent {damagePacket.EntNetId}");
                return;
            }

            uint hp = infoComponent.Health.Hp;

            try
            {
                hp = checked(hp - damagePacket.Amount);
            }
            catch (OverflowException)
            {
                hp = 0;
            }
            
            infoComponent.Health.RestoreState(new HealthState { Hp = hp, MaxHp = infoComponent.Health.MaxHp });
            UnitySingleton<UIManager>.Instance.CreateHealthbar(infoComponent);
            UnitySingleton<UIManager>.Instance.CreateDamageText(infoComponent, damagePacket.Amount, 0, false, false, damagePacket.DamageType);
        }

        /// <summary>
        /// Only hides the movement indicator; the packet's contents are not read.
        /// </summary>
        public void HandleMovementFailedPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling MovementFailedPacket");
            EventManager.Instance.TriggerEvent(new HideMovementIndicatorEvent());
        }

        /// <summary>
        /// The effect is looked up by resource id in the terrain's resources; an unknown id is
        /// logged and skipped.
        /// </summary>
        public void HandleSpawnEffectPacket(NetworkPacket pckt)
        {
            SpawnEffectPacket spawnEffectPacket = (SpawnEffectPacket)pckt;
            
            Debug.Log($"[WorldManager] Handling SpawnEffectPacket. " +
                      $"EffectResId: {spawnEffectPacket.EffectResId}, " +
                      $"PositionX: {spawnEffectPacket.PositionX}, " +
                      $"PositionZ: {spawnEffectPacket.PositionZ}"
                     );

            GameObject effect = Terrain.Resources.GetEffect(spawnEffectPacket.EffectResId);

            if (effect == null)
            {
                Debug.LogWarning($"[WorldManager] Unknown effect {spawnEffectPacket.EffectResId}");
                return;
            }
            
            Vector3 position = new Vector3(spawnEffectPacket.PositionX, 0f, spawnEffectPacket.PositionZ);
            // The packet gives only X and Z, so the height is sampled from the terrain at that
            // spot before spawning.
            position.y = Terrain.GetHeightAtPosition(position, true);
            
            // Takes the prefab's own rotation, so each effect keeps the orientation it was
            // authored with.
            Instantiate(effect, position, effect.transform.rotation);
        }

        /// <summary>
        /// An equipment slot takes precedence and goes to the character UI. Otherwise an inventory
        /// slot goes to the inventory UI, and a packet with neither is ignored.
        /// </summary>
        public void HandleItemPropertyBagDeltaPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling ItemPropertyBagDelta Packet");
            ItemPropertyBagDeltaPacket propertyBagDelta = (ItemPropertyBagDeltaPacket)pckt;
            if (propertyBagDelta.EquipmentSlot.HasValue)
            {
                UnitySingleton<UIManager>.Instance.CharacterUI.HandleItemPropertyBagDeltaPacket(propertyBagDelta);
                return;
            }

            if (propertyBagDelta.InventorySlot.HasValue)
            {
                UnitySingleton<UIManager>.Instance.InventoryUI.HandleItemPropertyBagDeltaPacket(propertyBagDelta);
            }
        }

        /// <summary>
        /// Passes the whole quest log to the quest log UI.
        /// </summary>
        public void HandleQuestLogPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling QuestLog Packet");
            QuestLogPacket questLogPacket = (QuestLogPacket)pckt;
            UnitySingleton<UIManager>.Instance.QuestLogUI.HandleQuestLogPacket(questLogPacket);
        }

        /// <summary>
        /// Passes a single quest update to the quest log UI.
        /// </summary>
        public void HandleQuestPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling Quest Packet");
            QuestPacket questPacket = (QuestPacket)pckt;
            UnitySingleton<UIManager>.Instance.QuestLogUI.HandleQuestPacket(questPacket);
        }
        
        /// <summary>
        /// Sets one animator bool on the named entity; an unknown entity or one without an
        /// AnimatorComponent is logged and ignored.
        /// </summary>
        public void HandleAnimatorSetBoolPacket(NetworkPacket pckt)
        {
            Debug.Log("[WorldManager] Handling AnimatorSetBool Packet");
            AnimatorSetBoolPacket setAnimatorBool = (AnimatorSetBoolPacket)pckt;
            
            if (!_ents.TryGetValue(setAnimatorBool.EntNetId, out NetworkEntityComponent ent))
            {
                Debug.LogError($"Failed to get entity with id {setAnimatorBool.EntNetId}");
                return;
            }

            AnimatorComponent animatorComponent = ent.Animator;
            if (animatorComponent == null)
            {
                Debug.LogError($"Failed to get AnimatorComponent for net ent {setAnimatorBool.EntNetId}");
                return;
            }
            
            animatorComponent.SetBool(setAnimatorBool.BoolId, setAnimatorBool.BoolValue);
        }

        /// <summary>
        /// Subscribed in Initialize; moves the terrain's visible region to follow the local
        /// player's new chunk.
        /// </summary>
        public void OnLocalPlayerChunkChanged(LocalPlayerChunkChangedEvent ev)
        {
            _terrain.SetVisibleChunkRegion(ev.ChunkCoords);
        }
    }
}
