/*
 * The server's answer to a login.
 */
namespace VelteTo.Network.Packets
{
    public enum LoginResponseStatus : byte
    {
        Accepted,
        AcceptedNeedsCharacterCreation,
        ErrorOccured,
        WrongCredentials,
        ServerFull,
        IllegalInput,
        AlreadyLoggedIn,
    }
}
