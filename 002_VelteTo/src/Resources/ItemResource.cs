/*
 * Holds one item definition and converts it to and from the BincodeReader and BincodeWriter
 * format. Deserialize reads the scalar fields and the nested ItemAttributes in a fixed order and
 * passes them to the constructor. Serialize writes the same fields in the same order, so the two
 * methods must change together to stay compatible. IsEquippable is worked out from the ItemType
 * flags each time it is read.
 */
using Galrevia.World.Utility;

namespace VelteTo.Resources {
    public class ItemResource {
        public long Id { get; set; }
        public string ResourceName { get; set; }
        public string Name { get; set; }
        public string PluralName { get; set; }
        public ItemType ItemType { get; set; }
        public ushort ModelId { get; set; }
        public ushort DroppedModelId { get; set; }
        public uint Value { get; set; }
        public bool IsTradeable { get; set; }
        public long EffectId { get; set; }
        public ItemAttributes Attributes { get; set; }

        /// <summary>
        /// HasFlag is true when every bit of the given flag is set, so a Weapon combined with
        /// another flag still counts; a type with neither bit set gives false.
        /// </summary>
        public bool IsEquippable => ItemType.HasFlag(ItemType.Weapon) || ItemType.HasFlag(ItemType.Armor);

        public ItemResource(long id, string resourceName, string name, string pluralName, ItemType itemType,
            ushort modelId, ushort droppedModelId, uint value, bool isTradeable, long effectId, ItemAttributes attributes) {
            Id = id;
            ResourceName = resourceName;
            Name = name;
            PluralName = pluralName;
            ItemType = itemType;
            ModelId = modelId;
            DroppedModelId = droppedModelId;
            Value = value;
            IsTradeable = isTradeable;
            EffectId = effectId;
            Attributes = attributes;
        }

        public static ItemResource Deserialize(BincodeReader reader) {
            long id = reader.ReadInt64();
            string resourceName = reader.ReadString();
            string name = reader.ReadString();
            string pluralName = reader.ReadString();
            // The type is one byte on the wire, so ItemType values must fit in 8 bits to
            // round-trip through Serialize.
            ItemType itemType = (ItemType)reader.ReadUInt8();
            ushort modelId = reader.ReadUInt16();
            ushort droppedModelId = reader.ReadUInt16();
            uint value = reader.ReadUInt32();
            bool isTradeable = reader.ReadBool();
            long effectId = reader.ReadInt64();
            // Object initializer members run in textual order, so the attribute reads follow the
            // serialized order: four uint values, the slot byte, then six flags ending with
            // HideHair.
            ItemAttributes attributes = new ItemAttributes {
                Damage = reader.ReadUInt32(),
                Armor = reader.ReadUInt32(),
                HealAmount = reader.ReadUInt32(),
                IngredientSlots = reader.ReadUInt32(),
                EquipmentSlot = (ItemSlot)reader.ReadUInt8(),
                CanBlock = reader.ReadBool(),
                CanFish = reader.ReadBool(),
                CanCastRituals = reader.ReadBool(),
                CanCraft = reader.ReadBool(),
                CanMine = reader.ReadBool(),
                HideHair = reader.ReadBool()
            };
            return new ItemResource(id, resourceName, name, pluralName, itemType, modelId, droppedModelId,
                value, isTradeable, effectId, attributes);
        }

        public void Serialize(BincodeWriter writer) {
            writer.WriteInt64(Id);
            writer.WriteString(ResourceName);
            writer.WriteString(Name);
            writer.WriteString(PluralName);
            // The cast to byte keeps only the low 8 bits of the enum value.
            writer.WriteUInt8((byte)ItemType);
            writer.WriteUInt16(ModelId);
            writer.WriteUInt16(DroppedModelId);
            writer.WriteUInt32(Value);
            writer.WriteBool(IsTradeable);
            writer.WriteInt64(EffectId);
            // The attribute fields go out in the order Deserialize reads them; adding a field to
            // one method but not the other shifts every later value.
            writer.WriteUInt32(Attributes.Damage);
            writer.WriteUInt32(Attributes.Armor);
            writer.WriteUInt32(Attributes.HealAmount);
            writer.WriteUInt32(Attributes.IngredientSlots);
            writer.WriteUInt8((byte)Attributes.EquipmentSlot);
            writer.WriteBool(Attributes.CanBlock);
            writer.WriteBool(Attributes.CanFish);
            writer.WriteBool(Attributes.CanCastRituals);
            writer.WriteBool(Attributes.CanCraft);
            writer.WriteBool(Attributes.CanMine);
            writer.WriteBool(Attributes.HideHair);
        }

        /// <summary>
        /// This is a struct, so Attributes returns a copy: assigning to item.Attributes.Damage does
        /// not compile, and the whole struct has to be replaced instead.
        /// </summary>
        public struct ItemAttributes {
            public uint Damage { get; set; }
            public uint Armor { get; set; }
            public uint HealAmount { get; set; }
            public uint IngredientSlots { get; set; }
            public ItemSlot EquipmentSlot { get; set; }
            public bool CanBlock { get; set; }
            public bool CanFish { get; set; }
            public bool CanCastRituals { get; set; }
            public bool CanCraft { get; set; }
            public bool CanMine { get; set; }
            public bool HideHair { get; set; }
        }
    }
}
