/*
 * Asks to craft one recipe, sent as its signed 64-bit id, the same type as
 * ClientCraftingRecipe.Id.
 */
namespace VelteTo.Network.Packets
{
    public class CraftingCraftRequestPacket : NetworkPacket
    {
        public override byte PacketId => 76;

        public long RecipeId { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteInt64(RecipeId);
        }
    }
}
