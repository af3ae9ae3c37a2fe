/*
 * The server's answer to a character creation request.
 */
namespace VelteTo.Network.Packets
{
    public enum CharacterCreationResponseStatus : byte
    {
        Success,
        ErrorInvalidBodyCustomization,
        ErrorInvalidClass,
        ErrorInvalidName,
        ErrorInvalidStats,
        ErrorNameTaken,
    }
}
