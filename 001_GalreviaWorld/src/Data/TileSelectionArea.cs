/*
 * Lists the full tile and each of its four corners as selectable areas.
 */
namespace Galrevia.World.Data
{
    public enum TileSelectionArea
    {
        Full, BottomLeft, BottomRight, TopLeft, TopRight
    }
}
