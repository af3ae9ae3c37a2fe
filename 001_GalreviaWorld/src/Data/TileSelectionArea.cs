namespace Galrevia.World.Data
{
    public enum TileSelectionArea
    {
        Center, BottomLeft, BottomRight, TopLeft, TopRight
    }
}
