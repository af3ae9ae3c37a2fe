/*
 * Decodes entity state records from network data into typed objects. EntityState.Deserialize reads
 * a 32-bit type tag and matches it against the Id constant of each concrete state class. It then
 * reads that class's fields from the same NetworkBufferReader in wire order and returns the tag
 * together with the filled object. Each subclass is a plain property holder whose Id is its tag
 * value, and only the equipment case uses the ResourceManager singleton, to turn item ids into
 * item resources.
 */
using System.Collections.Generic;
using VelteTo.Managers;
using VelteTo.UI;
using VelteTo.Utility;
using UnityEngine;

namespace VelteTo.Network {
    /// <summary>
    /// Holds no data of its own; every concrete state derives from it so Deserialize can return any
    /// of them through one static type.
    /// </summary>
    public abstract class EntityState {
        /// <summary>
        /// Returns (tag, state) and leaves the reader just past the record. No length frames a
        /// record, so each case must consume exactly the bytes of its layout, or every later read
        /// from this reader shifts.
        /// </summary>
        public static (uint type, EntityState state) Deserialize(NetworkBufferReader reader) {
            // Fetched before the switch but used only when equipped item ids are resolved.
            ResourceManager resManager = UnitySingleton<ResourceManager>.Instance;

            uint stateType = reader.ReadUInt32();
            EntityState state = null;
            switch (stateType) {
                case InfoState.Id: {
                    // Object initializer members run in textual order, so the order of these
                    // assignments is the wire order: a length-prefixed UTF-8 name, then a 2-byte
                    // model id.
                    state = new InfoState {
                        Name = reader.ReadString(),
                        ModelId = reader.ReadUInt16(),
                    };
                    break;
                }
                case TransformState.Id: {
                    // Eight big-endian floats, 32 bytes in all: position carries only X and Z,
                    // then three rotation and three scale components.
                    state = new TransformState {
                        PositionX = reader.ReadFloat(),
                        PositionZ = reader.ReadFloat(),
                        RotationX = reader.ReadFloat(),
                        RotationY = reader.ReadFloat(),
                        RotationZ = reader.ReadFloat(),
                        ScaleX = reader.ReadFloat(),
                        ScaleY = reader.ReadFloat(),
                        ScaleZ = reader.ReadFloat(),
                    };
                    break;
                }
                case MovementState.Id: {
                    // The point count comes first as a 64-bit value; for example, a count of 2 is
                    // followed by 16 bytes of (x, z) floats, then the 1-byte moving flag and the
                    // 4-byte speed.
                    ulong pathCount = reader.ReadUInt64();
                    var destinations = new List<(float x, float z)>();
                    for (ulong i = 0; i < pathCount; ++i) {
                        float destPosX = reader.ReadFloat();
                        float destPosZ = reader.ReadFloat();
                        destinations.Add((destPosX, destPosZ));
                    }

                    // IsMoving and the speed follow the point list on the wire, so they can only
                    // be read after the loop.
                    state = new MovementState {
                        Destinations = destinations,
                        IsMoving = reader.ReadBool(),
                        MoveSpeedPerSecond = reader.ReadFloat(),
                    };
                    break;
                }
                case HealthState.Id: {
                    // Current hit points, then maximum hit points, 4 bytes each.
                    state = new HealthState {
                        Hp = reader.ReadUInt32(),
                        MaxHp = reader.ReadUInt32(),
                    };
                    break;
                }
                case ItemState.Id: {
                    // The 4-byte quantity comes before the 8-byte id of the dropping entity.
                    state = new ItemState {
                        Quantity = reader.ReadUInt32(),
                        DroppingEntNetId = reader.ReadUInt64(),
                    };
                    break;
                }
                case InteractableState.Id: {
                    ulong interactionCount = reader.ReadUInt64();
                    var interactions = new List<InteractionType>();
                    for (ulong i = 0; i < interactionCount; ++i) {
                        // Each interaction is a single byte cast to the enum; the cast accepts
                        // values the enum does not name without raising an error.
                        var type = (InteractionType)reader.ReadUInt8();
                        interactions.Add(type);
                    }

                    state = new InteractableState {
                        Interactions = interactions,
                    };
                    break;
                }
                case PlayerState.Id: {
                    state = new PlayerState {
                        PlayerId = reader.ReadUInt64(),
                    };
                    break;
                }
                case EquipmentState.Id: {
                    // The appearance bytes are read into locals first because the equipped list
                    // sits between them and the object initializer. Bulk and Height come right
                    // after the colours on the wire, even though they are assigned last below.
                    byte hair = reader.ReadUInt8();
                    byte facialHair = reader.ReadUInt8();
                    byte hairColor = reader.ReadUInt8();
                    byte facialHairColor = reader.ReadUInt8();
                    byte skinColor = reader.ReadUInt8();
                    byte shirtColor = reader.ReadUInt8();
                    byte pantsColor = reader.ReadUInt8();
                    byte bulk = reader.ReadUInt8();
                    byte height = reader.ReadUInt8();
                    ulong equippedCount = reader.ReadUInt64();
                    var equipped = new Dictionary<ItemSlot, InventoryItem>();
                    for (ulong i = 0; i < equippedCount; ++i) {
                        // Each equipped record is a slot byte, an 8-byte item id, a 4-byte
                        // quantity, then a length-prefixed JSON property bag.
                        var slot = (ItemSlot)reader.ReadUInt8();
                        long itemId = reader.ReadInt64();
                        uint quantity = reader.ReadUInt32();
                        string propBag = reader.ReadString();
                        // An empty or whitespace-only bag becomes "{}", so JsonUtility parses an
                        // empty object and yields a property bag with default field values instead
                        // of receiving blank text.
                        propBag = string.IsNullOrWhiteSpace(propBag) ? "{}" : propBag;
                        ItemPropertyBag propertyBag = JsonUtility.FromJson<ItemPropertyBag>(propBag);

                        var item = new InventoryItem {
                            Resource = resManager.GetItem(itemId),
                            Quantity = quantity,
                            PropertyBag = propertyBag,
                        };
                        // Dictionary.Add throws ArgumentException on a repeated key, so two
                        // records naming the same slot abort the whole decode.
                        equipped.Add(slot, item);
                    }

                    state = new EquipmentState {
                        Hair = hair,
                        FacialHair = facialHair,
                        HairColor = hairColor,
                        FacialHairColor = facialHairColor,
                        SkinColor = skinColor,
                        ShirtColor = shirtColor,
                        PantsColor = pantsColor,
                        Equipped = equipped,
                        Bulk = bulk,
                        Height = height,
                    };
                    break;
                }
                case NPCState.Id: {
                    // NPC state has no payload; only the tag is consumed.
                    state = new NPCState();
                    break;
                }
                case FisherState.Id: {
                    // A flag byte, the 8-byte fishing node id, then the bobber X and Z floats.
                    state = new FisherState {
                        IsFishing = reader.ReadBool(),
                        FishNodeEntNetId = reader.ReadUInt64(),
                        BobberPositionX = reader.ReadFloat(),
                        BobberPositionZ = reader.ReadFloat(),
                    };
                    break;
                }
                case ClassState.Id: {
                    // ClassStats.Deserialize reads from this same reader, so its own layout
                    // decides where the next record starts.
                    state = new ClassState {
                        ClassStats = ClassStats.Deserialize(reader),
                    };
                    break;
                }
                case QuestGiverState.Id: {
                    state = new QuestGiverState {
                        QuestId = reader.ReadInt64(),
                    };
                    break;
                }
                case MinerState.Id: {
                    state = new MinerState {
                        IsInProgress = reader.ReadBool(),
                        NodeEntNetId = reader.ReadUInt64(),
                    };
                    break;
                }
                case AnimatorState.Id: {
                    long animationControllerId = reader.ReadInt64();
                    ulong count = reader.ReadUInt64();
                    var bools = new List<(string id, bool val)>();
                    for (ulong i = 0; i < count; ++i) {
                        // Tuple elements are evaluated left to right, so each pair is read as
                        // string then bool, matching the wire order.
                        bools.Add((reader.ReadString(), reader.ReadBool()));
                    }

                    state = new AnimatorState {
                        AnimationControllerId = animationControllerId,
                        Bools = bools
                    };
                    break;
                }
            }

            // An unrecognized tag leaves state null after only the 4 tag bytes have been consumed,
            // and (0, null) is returned. Because InfoState.Id is also 0, callers must test the
            // state for null rather than the tag.
            if (state == null) {
                return (0, null);
            }

            return (stateType, state);
        }
    }

    public class InfoState : EntityState {
        /// <summary>
        /// Each subclass's Id is the tag matched in Deserialize. C# rejects duplicate case labels,
        /// so no two listed states can share a value.
        /// </summary>
        public const uint Id = 0;

        public string Name { get; set; }

        public ushort ModelId { get; set; }
    }

    public class TransformState : EntityState {
        public const uint Id = 1;

        /// <summary>
        /// Ground position only; no Y component is carried.
        /// </summary>
        public float PositionX { get; set; }
        public float PositionZ { get; set; }
        public float RotationX { get; set; }
        public float RotationY { get; set; }
        public float RotationZ { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float ScaleZ { get; set; }
    }

    public class MovementState : EntityState {
        public const uint Id = 2;

        public List<(float x, float z)> Destinations { get; set; }

        public bool IsMoving { get; set; }

        public float MoveSpeedPerSecond { get; set; }
    }

    public class HealthState : EntityState {
        public const uint Id = 3;

        public uint Hp { get; set; }

        public uint MaxHp { get; set; }
    }

    public class ItemState : EntityState {
        public const uint Id = 4;

        public uint Quantity { get; set; }

        public ulong DroppingEntNetId { get; set; }
    }

    public class InteractableState : EntityState {
        public const uint Id = 5;

        public List<InteractionType> Interactions { get; set; }
    }

    public class PlayerState : EntityState {
        public const uint Id = 6;

        public ulong PlayerId { get; set; }
    }

    public class EquipmentState : EntityState {
        public const uint Id = 7;

        public byte Hair { get; set; }
        public byte FacialHair { get; set; }
        public byte HairColor { get; set; }
        public byte FacialHairColor { get; set; }
        public byte SkinColor { get; set; }
        public byte ShirtColor { get; set; }
        public byte PantsColor { get; set; }
        public byte Bulk { get; set; }
        public byte Height { get; set; }
        /// <summary>
        /// Keyed by slot, so it holds at most one item per slot.
        /// </summary>
        public Dictionary<ItemSlot, InventoryItem> Equipped { get; set; }
    }

    public class NPCState : EntityState {
        public const uint Id = 8;
    }

    public class FisherState : EntityState {
        public const uint Id = 9;

        public bool IsFishing { get; set; }
        public ulong FishNodeEntNetId { get; set; }
        public float BobberPositionX { get; set; }
        public float BobberPositionZ { get; set; }
    }

    public class ClassState : EntityState {
        public const uint Id = 10;

        public ClassStats ClassStats { get; set; }
    }

    public class QuestGiverState : EntityState {
        public const uint Id = 11;

        public long QuestId { get; set; }
    }
    
    public class MinerState : EntityState {
        public const uint Id = 12;

        public bool IsInProgress { get; set; }
        public ulong NodeEntNetId { get; set; }
    }

    public class AnimatorState : EntityState {
        public const uint Id = 13;

        public long AnimationControllerId { get; set; }
        /// <summary>
        /// Animator boolean parameter names with their values, in wire order; a repeated name stays
        /// as a separate entry.
        /// </summary>
        public List<(string id, bool val)> Bools { get; set; }
    }
}
