namespace Core.Contract.Properties
{
    /// <summary>
    /// The map's drawing settings: colours are names or #AARRGGBB, the point shape a point symbol
    /// name.
    /// </summary>
    public sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string SelectionColor { get; set; } = "#B400FFFF";

        public string MeasurementColor { get; set; } = "#B4FF0000";

        public string IndexColumnName { get; set; } = "Index";

        public float SelectionPointSize { get; set; } = 8;

        public string SelectionPointShape { get; set; } = "Circle";
    }
}
