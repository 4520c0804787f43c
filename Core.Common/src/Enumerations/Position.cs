namespace Core.Common.Enumerations
{
    /// <summary>
    /// A corner of the map.
    /// </summary>
    public enum Position
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
