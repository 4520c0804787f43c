using System;
using System.Collections.Generic;
using System.Linq;
using ThinkGeo.Core;

namespace Core.Contract.Setting.WMSMapSetting
{
    /// <summary>
    /// The background map drawn under the data.
    /// </summary>
    public enum MapType
    {
        /// <summary>
        /// None is first, so it is the value of an unset field.
        /// </summary>
        None,
        GoogleMaps,
        BingMaps,
        OpenStreetMap,
        Custom,
        OsDataHub
    }

    public enum OsDataHubMapType
    {
        Road
    }

    /// <summary>
    /// What every background map has: its zoom levels and the web proxy to reach it through (a
    /// port of 0 means none given).
    /// </summary>
    public class PrivoRaSetting
    {
        public ZoomLevelSet ZoomLevelSet { get; set; } = new ZoomLevelSet();

        public bool WebProxyEnabled { get; set; }

        public string WebProxy { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class GoogleMapSetting : PrivoRaSetting
    {
        public GoogleMapsMapType MapType { get; set; }

        public string ClientId { get; set; }

        public string MapKey { get; set; }
    }

    public class BingMapSetting : PrivoRaSetting
    {
        public BingMapsMapType MapType { get; set; }

        public string MapKey { get; set; }
    }

    public class OpenStreetMapSetting : PrivoRaSetting
    {
        public string UserAgent { get; set; }
    }

    public class OsDataHubMapSetting : PrivoRaSetting
    {
        public OsDataHubMapType MapType { get; set; }

        /// <summary>
        /// Defaults to the WMS projection id of Params.
        /// </summary>
        public int Projection { get; set; } = Params.ProjectionDefinitions.WmsProjectionId;

        public string MapKey { get; set; }
    }

    /// <summary>
    /// A WMS server of the user's; Parameters are the request's extra parameters as a query string
    /// ("LAYERS=roads&amp;STYLES=").
    /// </summary>
    public class CustomMapSetting : PrivoRaSetting
    {
        public string CustomUri { get; set; }

        /// <summary>
        /// Defaults to meters.
        /// </summary>
        public GeographyUnit GeographyUnit { get; set; } = GeographyUnit.Meter;

        public string Parameters { get; set; }

        /// <summary>
        /// Splits at '&amp;', dropping empty parts, then at the first '=' only.
        /// "LAYERS=roads&amp;&amp;STYLES=" gives (LAYERS, roads) and (STYLES, ""); "A=x=y" gives
        /// (A, "x=y"); "FLAG" gives (FLAG, ""). Nothing is URL-decoded, and the split reruns on
        /// every enumeration.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetParameters() =>
            (Parameters ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(p[0], p.Length > 1 ? p[1] : string.Empty));
    }

    public class MapTypeSettings
    {
        /// <summary>
        /// Returned for None and any other type without a setting of its own, so SelectedMapType
        /// does not return null for those.
        /// </summary>
        private readonly PrivoRaSetting _noBackgroundSetting = new PrivoRaSetting();

        public MapType BackgroundMapType { get; set; }

        public GoogleMapSetting GoogleMapSetting { get; set; } = new GoogleMapSetting();

        public BingMapSetting BingMapSetting { get; set; } = new BingMapSetting();

        public OpenStreetMapSetting OpenStreetMapSetting { get; set; } = new OpenStreetMapSetting();

        public OsDataHubMapSetting OsDataHubMapSetting { get; set; } = new OsDataHubMapSetting();

        public CustomMapSetting CustomMapSetting { get; set; } = new CustomMapSetting();

        /// <summary>
        /// The setting of the background map type.
        /// </summary>
        public PrivoRaSetting SelectedMapType
        {
            get
            {
                switch (BackgroundMapType)
                {
                    case MapType.GoogleMaps: return GoogleMapSetting;
                    case MapType.BingMaps: return BingMapSetting;
                    case MapType.OpenStreetMap: return OpenStreetMapSetting;
                    case MapType.OsDataHub: return OsDataHubMapSetting;
                    case MapType.Custom: return CustomMapSetting;
                    default: return _noBackgroundSetting;
                }
            }
        }
    }

    public static class GeoCanvasExtensions
    {
        /// <summary>
        /// Writes the text in the middle of the tile being drawn.
        /// </summary>
        public static void DrawTextOnTile(this GeoCanvas canvas, string text)
        {
            // Drawn at the centre of the canvas in 10-point bold black Arial.
            canvas.DrawText(text, new GeoFont("Arial", 10, DrawingFontStyles.Bold), new GeoSolidBrush(GeoColors.Black), canvas.Width / 2, canvas.Height / 2, DrawingLevel.LevelFour);
        }
    }
}
