/*
 * Builds and rebuilds the visible equipment of a character model from an EquipmentState: it scales
 * the mesh by bulk and height, tints body materials, spawns hair and facial hair, and parents each
 * equipped item's model into a named socket on the mesh. Init (networked entities) or
 * InitWithoutEntity must run first to set the mesh transform; RestoreState then swaps in a new
 * state and calls RefreshEquipmentModels. Socket transforms and body materials are looked up once
 * and cached, while each later refresh destroys the previous socket children and repopulates them.
 * Other components query spawned items through FindSocketInEquipment, for example to attach a
 * fishing line.
 */
using Cinemachine;
using DG.Tweening;
using Galrevia.World;
using VelteTo.Managers;
using VelteTo.Network;
using System.Collections.Generic;
using UnityEngine;
using VelteTo.UI;
using VelteTo.Utility;
using VelteTo.Events;
using VelteTo.Resources;
using Galrevia.Utility;

namespace VelteTo.Components
{
    public class EquipmentComponent : MonoBehaviour
    {
        /// <summary>
        /// Editor toggle; OnDrawGizmos draws nothing unless this is set.
        /// </summary>
        [SerializeField] private bool _drawDebugGizmos;

        private bool _isInitialized;
        private InfoComponent _infoComponent;
        /// <summary>
        /// Spawned item object per slot, filled during RefreshEquipmentModels and cleared before
        /// each rebuild; FindSocketInEquipment reads from it.
        /// </summary>
        private Dictionary<ItemSlot, GameObject> _equipmentObjects = new Dictionary<ItemSlot, GameObject>();
        /// <summary>
        /// Set only after the socket and body lookup succeeds, so a failed lookup is repeated on
        /// the next refresh.
        /// </summary>
        private bool _didInitializeSockets;
        public EquipmentState EquipmentState { get; private set; }

        private bool _isLocalPlayer;

        private Transform _meshTransform;
        private Transform _hairSocket;
        private Transform _mainhandEquipmentSocket;
        private Transform _offhandEquipmentSocket;
        private Transform _headEquipmentSocket;
        private Transform _torsoEquipmentSocket;
        private Transform _legsEquipmentSocket;

        private Material _hairMaterial;
        private Material _facialHairMaterial;
        private Material _skinMaterial;
        private Material _shirtMaterial;
        private Material _pantsMaterial;

        /// <summary>
        /// Destroys every child object under a socket and ignores a null socket. Unity defers
        /// Destroy to the end of the frame, so the old children still exist until then.
        /// </summary>
        private void ClearEquipment(Transform parentSocket)
        {
            if (parentSocket == null)
            {
                return;
            }

            foreach (Transform child in parentSocket)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Returns null without spawning when the model or socket is missing, which callers treat
        /// as nothing shown for that slot.
        /// </summary>
        private GameObject InstantiateEquipment(GameObject itemViewModel, GameObject effectModel, Transform parentSocket)
        {
            if (itemViewModel == null || parentSocket == null)
            {
                return null;
            }

            var go = Instantiate(itemViewModel, parentSocket);

            // Remove unnecessary component(s)
            var colliders = go.GetComponentsInChildren<Collider>();
            // Stripping colliders keeps attached equipment from adding its own physics shapes to
            // the entity.
            foreach(var col in colliders)
            {
                Destroy(col);
            }

            if (effectModel != null)
            {
                // The optional effect is parented under the item itself, so it moves with the item
                // and is destroyed with it.
                Instantiate(effectModel, go.transform);
            }
           
            // Reset scale and rotation, then set the layer recursively
            go.transform.localScale = Vector3.one;
            go.transform.localEulerAngles = Vector3.zero;

            // Only direct children are reset; deeper descendants keep their prefab scale and
            // rotation.
            foreach (Transform child in go.transform)
            {
                child.localScale = Vector3.one;
                child.localEulerAngles = Vector3.zero;
            }

            if (_isLocalPlayer)
            {
                // Only the local player's equipment is moved, recursively, to the
                // LocalPlayerEntity layer; other entities keep the prefab layers.
                go.SetLayerRecursively(LayerMask.NameToLayer("LocalPlayerEntity"));
            }

            return go;
        }

        /// <summary>
        /// Does nothing until an Init method has run. The first successful call locates sockets and
        /// body materials, and later calls destroy previously spawned socket children first. It
        /// then recolours the body, spawns hair, facial hair and each equipped item, and records
        /// the item objects per slot.
        /// </summary>
        public void RefreshEquipmentModels()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Each bulk step adds 4% width and depth and each height step 4% height, e.g. Bulk 5
            // and Height 5 give scale (1.1, 1.15, 1.1), while 0 and 0 give (0.9, 0.95, 0.9).
            var bulk = 0.9f + (EquipmentState.Bulk * 0.04f);
            var height = 0.95f + (EquipmentState.Height * 0.04f); // Make height ranges a little more subtle so shorter entities aren't too short
            _meshTransform.localScale = new Vector3(bulk, height, bulk);

            var resourceFactory = Utility.UnitySingleton<ResourceManager>.Instance;
            if (!_didInitializeSockets)
            {
                // A missing socket comes back null; ClearEquipment, InstantiateEquipment and the
                // hair checks skip a null socket, so that piece just stays unshown.
                _hairSocket = _meshTransform.Find("socket-hair");
                _mainhandEquipmentSocket = _meshTransform.Find("socket-mainhand");
                _offhandEquipmentSocket = _meshTransform.Find("socket-offhand");
                _headEquipmentSocket = _meshTransform.Find("socket-head");
                _torsoEquipmentSocket = _meshTransform.Find("socket-torso");
                _legsEquipmentSocket = _meshTransform.Find("socket-legs");

                // Initial initialize of equipment sockets, find the body parts.
                var body = _meshTransform.Find("human");
                // The body is searched under three names in turn; only the human body has its
                // materials captured, so skeleton and gremneer bodies are not recoloured.
                if (body == null)
                {
                    body = _meshTransform.Find("skeleton");
                    if (body == null)
                    {
                        body = _meshTransform.Find("gremneer");
                        if (body == null)
                        {
                            // Returning here leaves _didInitializeSockets false and spawns
                            // nothing, so the next refresh repeats the lookup.
                            Debug.LogError("EquipmentComponent failed to initialize sockets: human, skeleton, or gremneer model was not found as child of root model object.");
                            return;
                        }
                    }
                }
                else
                {
                    // Human materials are Skin, Pants, Shirt
                    var meshRenderer = body.gameObject.GetComponent<MeshRenderer>();

                    // Material order on the human mesh is taken as skin, pants, shirt; any other
                    // count aborts the refresh without marking the sockets initialised.
                    if(meshRenderer.materials.Length == 3)
                    {
                        _skinMaterial = meshRenderer.materials[0];
                        _pantsMaterial = meshRenderer.materials[1];
                        _shirtMaterial = meshRenderer.materials[2];
                    }
                    else
                    {
                        Debug.LogError($"EquipmentComponent failed to initialize sockets: Unsupported number of materials on the model ({meshRenderer.materials.Length} materials)");
                        return;
                    }
                }

                _didInitializeSockets = true;
            }
            else
            {
                // Clear equipment sockets
                ClearEquipment(_hairSocket);
                ClearEquipment(_mainhandEquipmentSocket);
                ClearEquipment(_offhandEquipmentSocket);
                ClearEquipment(_headEquipmentSocket);
                ClearEquipment(_torsoEquipmentSocket);
                ClearEquipment(_legsEquipmentSocket);

                // Cleared so the Add calls below start from an empty map for this rebuild.
                _equipmentObjects.Clear();
            }

            // Update skin/clothing colors where the body materials were found
            if (_skinMaterial != null)
            {
                // Colour indices from the state are turned into actual colours by the
                // ResourceManager.
                _skinMaterial.color = resourceFactory.GetSkinColor(EquipmentState.SkinColor);
            }
            if (_pantsMaterial != null)
            {
                _pantsMaterial.color = resourceFactory.GetClothingColor(EquipmentState.PantsColor);
            }
            if (_shirtMaterial != null)
            {
                _shirtMaterial.color = resourceFactory.GetClothingColor(EquipmentState.ShirtColor);
            }

            // Keep a record of the hair object if we instantiate and want to disable it later
            GameObject hairObject = null;

            // Instantiate Hair
            if (EquipmentState.Hair > 0)
            {
                // A Hair value of 0 means no hair; the model is spawned only when both the model
                // and the hair socket exist.
                var hairModel = resourceFactory.GetHairModel(EquipmentState.Hair);
                if (hairModel != null && _hairSocket != null)
                {
                    hairObject = InstantiateEquipment(hairModel, null, _hairSocket);
                    // The previous hair material is destroyed before the new one replaces it;
                    // reading .material on the renderer gives an instance, so tinting it affects
                    // only this hair object.
                    Destroy(_hairMaterial);
                    _hairMaterial = hairObject.GetComponent<MeshRenderer>().material;
                    _hairMaterial.color = resourceFactory.GetHairColor(EquipmentState.HairColor);
                }
            }

            // Instantiate Facial Hair
            if (EquipmentState.FacialHair > 0)
            {
                var facialHairModel = resourceFactory.GetFacialHairModel(EquipmentState.FacialHair);
                if (facialHairModel != null && _hairSocket != null)
                {
                    // Facial hair shares the hair socket with hair and takes its own colour index.
                    var facialHairObj = InstantiateEquipment(facialHairModel, null, _hairSocket);
                    Destroy(_facialHairMaterial);
                    _facialHairMaterial = facialHairObj.GetComponent<MeshRenderer>().material;
                    _facialHairMaterial.color = resourceFactory.GetHairColor(EquipmentState.FacialHairColor);
                }
            }

            // A null Equipped map skips item spawning but keeps the body and hair set above.
            if (EquipmentState.Equipped != null)
            {
                // Instantiate Equipment
                foreach (var entry in EquipmentState.Equipped)
                {
                    var slot = entry.Key;
                    var item = entry.Value;

                    var itemVM = resourceFactory.Resources.GetModel(item.Resource.ModelId);

                    bool useEffectDecal = false;
                    GameObject effectToInstantiate = null;
                    // An enchantment effect wins over the item's own effect: the item effect is
                    // used only when no enchantment effect was chosen, and -1 means none in both
                    // places.
                    if (item.PropertyBag.enchantment_id > -1)
                    {
                        var enchantment = resourceFactory.EnchantmentCache.GetEnchantment(item.PropertyBag.enchantment_id);
                        if (enchantment.EffectId > -1)
                        {
                            effectToInstantiate = resourceFactory.Resources.GetEffect(enchantment.EffectId);
                            useEffectDecal = true;
                        }
                    }

                    if(!useEffectDecal && item.Resource.EffectId > -1)
                    {
                        effectToInstantiate = resourceFactory.Resources.GetEffect(item.Resource.EffectId);
                    }

                    GameObject equipmentObject = null;

                    // Each supported slot maps to its own socket; any other slot logs a warning
                    // and spawns nothing.
                    if (slot == ItemSlot.MainHand)
                    {
                        equipmentObject = InstantiateEquipment(itemVM, effectToInstantiate, _mainhandEquipmentSocket);
                    }
                    else if (slot == ItemSlot.OffHand)
                    {
                        equipmentObject = InstantiateEquipment(itemVM, effectToInstantiate, _offhandEquipmentSocket);
                    }
                    else if (slot == ItemSlot.Head)
                    {
                        equipmentObject = InstantiateEquipment(itemVM, effectToInstantiate, _headEquipmentSocket);

                        // If the item hides hair, disable the hair object if we've already instantiated it
                        if(hairObject != null)
                        {
                            // Hiding applies only to hair already spawned above; facial hair stays
                            // visible.
                            if (item.Resource.Attributes.HideHair)
                            {
                                hairObject.SetActive(false);
                            }
                        }
                    }
                    else if (slot == ItemSlot.Torso)
                    {
                        equipmentObject = InstantiateEquipment(itemVM, effectToInstantiate, _torsoEquipmentSocket);
                    }
                    else if (slot == ItemSlot.Legs)
                    {
                        equipmentObject = InstantiateEquipment(itemVM, effectToInstantiate, _legsEquipmentSocket);
                    }
                    else
                    {
                        Debug.LogWarning($"EquipmentComponent.RefreshEquipmentModels() doesn't know how to handle equipment slot: {slot}!");
                    }

                    // Slots whose model or socket was missing are left out of the map, so
                    // FindSocketInEquipment reports them as empty.
                    if(equipmentObject != null)
                    {
                        _equipmentObjects.Add(slot, equipmentObject);
                    }
                }
            }
        }

        /// <summary>
        /// Searches the spawned item in a slot for a child transform by name with Transform.Find
        /// (direct child or slash path); returns null when the slot has no spawned object or the
        /// name is absent.
        /// </summary>
        public Transform FindSocketInEquipment(ItemSlot slot, string socketName)
        {
            if (!_equipmentObjects.ContainsKey(slot))
            {
                Debug.LogWarning($"[EquipmentComponent::FindSocketInEquipment] There was no equipment object in slot {slot}");
                return null;
            }

            return _equipmentObjects[slot].transform.Find(socketName);
        }

        /// <summary>
        /// Replaces the state and rebuilds the models at once; only for the local player does it
        /// then raise OnLocalPlayerEquipmentRestoredEvent.
        /// </summary>
        public void RestoreState(EquipmentState state)
        {
            EquipmentState = state;
            RefreshEquipmentModels();

            if(_isLocalPlayer)
            {
                // Trigger events that the inventory UI can use to update itself
                EventManager inst = UnitySingleton<EventManager>.Instance;
                inst.TriggerEvent(new OnLocalPlayerEquipmentRestoredEvent());
            }
        }

        /// <summary>
        /// Takes the mesh from the entity's InfoComponent root model, so InfoComponent.RestoreState
        /// must already have spawned that model; a null Player leaves the component treated as
        /// non-local.
        /// </summary>
        public void Init(NetworkEntityComponent netEnt)
        {
            if (netEnt.Player != null)
            {
                _isLocalPlayer = netEnt.Player.IsLocalPlayer;
            }

            _infoComponent = netEnt.Info;
            _meshTransform = _infoComponent.RootModelObject.transform;

            _isInitialized = true;

            RefreshEquipmentModels();
        }

        /// <summary>
        /// Initializes the equipment component WITHOUT a connected NetworkEntityComponent.
        /// The GameObject this component is attached to is used as the mesh transform.
        /// </summary>
        public void InitWithoutEntity()
        {
            // Unlike Init, this does not rebuild models; a later RestoreState or
            // RefreshEquipmentModels call is needed to show anything.
            _isInitialized = true;
            // Use the GameObject this component is attached to as the mesh transform
            _meshTransform = this.transform;
        }

        /// <summary>
        /// Provides an API to retrieve an equipment item in a given slot.
        /// This API returns null if no item is equipped in the given slot.
        /// </summary>
        /// <param name="slot"></param>
        /// <returns></returns>
        public InventoryItem? GetItemInSlot(ItemSlot slot)
        {
            // Reads Equipped directly, so EquipmentState and its Equipped map must be set before
            // calling.
            InventoryItem? item = null;

            if(EquipmentState.Equipped.ContainsKey(slot))
            {
                item = EquipmentState.Equipped[slot];
            }

            return item;
        }

        public void SetItemInSlot(ItemSlot slot, InventoryItem item)
        {
            // Changes only the state; the models change on the next RefreshEquipmentModels call.
            EquipmentState.Equipped[slot] = item;
        }

        public void OnDrawGizmos()
        {
            if(!_drawDebugGizmos)
            {
                return;
            }

            // Draws 0.1-unit wire cubes at each socket position.
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(_hairSocket.position, Vector3.one * 0.1f);

            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(_mainhandEquipmentSocket.position, Vector3.one * 0.1f);
            Gizmos.DrawWireCube(_offhandEquipmentSocket.position, Vector3.one * 0.1f);
            Gizmos.DrawWireCube(_headEquipmentSocket.position, Vector3.one * 0.1f);
            Gizmos.DrawWireCube(_torsoEquipmentSocket.position, Vector3.one * 0.1f);
            Gizmos.DrawWireCube(_legsEquipmentSocket.position, Vector3.one * 0.1f);
        }
    }
}
