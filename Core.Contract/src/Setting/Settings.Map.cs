namespace Core.Contract
{
    public static partial class ApplicationLifeTimeService
    {
        /// <summary>
        /// The settings the program runs with.
        /// </summary>
        public static Setting.ApplicationSettings.Settings CurrentSettings { get; set; } = new Setting.ApplicationSettings.Settings();
    }
}

namespace Core.Contract.Setting.ApplicationSettings
{
    using System.Collections.Generic;
    using Core.Contract.Setting.WMSMapSetting;

    /// <summary>
    /// The program's settings; the map's part here.
    /// </summary>
    public partial class Settings
    {
        public PublishingSettings PublishingSettings { get; set; } = new PublishingSettings();

        public ScaleSettings ScaleSettings { get; set; } = new ScaleSettings();

        public MapTypeSettings MapTypeSettings { get; set; } = new MapTypeSettings();
    }

    public class PublishingSettings
    {
        /// <summary>
        /// The north arrow image; empty for the built-in one.
        /// </summary>
        public string NorthingArrowPath { get; set; }
    }

    public class ScaleSettings
    {
        /// <summary>
        /// One scale for each of the map's twenty zoom levels, in level order.
        /// </summary>
        public IList<ScaleItem> Scales { get; set; } = new List<ScaleItem>();
    }
}
