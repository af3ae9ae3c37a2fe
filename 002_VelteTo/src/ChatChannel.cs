/*
 * The chat channels.
 */
namespace VelteTo
{
    /// <summary>
    /// Byte-backed; members take the values 0 through 5 in order.
    /// </summary>
    public enum ChatChannel : byte
    {
        All,
        Combat,
        Party,
        Global,
        System,
        Local,
    }
}
