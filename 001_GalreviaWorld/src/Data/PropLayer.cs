/*
 * Byte-backed enum that sorts props into flora, decoration or other.
 */
namespace Galrevia.World.Data
{
    public enum PropLayer : byte
    {
        Flora, Decoration, Other
    }
}
