/*
 * Raster tile layer that builds tile addresses for the OS Data Hub ZXY raster API from a map type,
 * projection id and key. Zoom levels the layer refuses are reported by throwing ArgumentException.
 * DrawCore catches drawing failures and writes a short message on the tile instead, so one bad
 * tile doesn't stop the map from drawing.
 */
using System;
using System.Net;
using ThinkGeo.Core;
using Core.Contract.Params;
using Core.Contract.Setting.WMSMapSetting;

namespace Core.Map.Layers
{
    internal class OsDataHubLayer : XyzTileLayer
    {
        private bool _isNotPremiumAccount = false;

        /// <summary>
        /// Path segment of the tile address, formed as "{MapType}_{MapTypeProjection}".
        /// </summary>
        public string LayerType => $"{MapType}_{MapTypeProjection}";

        public OsDataHubMapType MapType { get; set; } = OsDataHubMapType.Road;

        public int MapTypeProjection { get; set; } = ProjectionDefinitions.WmsProjectionId;

        public string MapKey { get; set; }

        /// <summary>
        /// Defaults to 256 pixel tiles, meter units and the Bing Maps maximum extent.
        /// </summary>
        public OsDataHubLayer() : this(256, GeographyUnit.Meter, MaxExtents.BingMaps)
        { }

        public OsDataHubLayer(int tileSize, GeographyUnit mapUnit, RectangleShape maxExtent) : base(tileSize, mapUnit, maxExtent)
        { }

        protected override Uri GetImageUriCore(int zoomLevel, long x, long y, float resolutionFactor)
        {
            // Levels below 7 are refused, and the message is shown on the tile by DrawCore's
            // ArgumentException catch.
            if (zoomLevel < 7)
            {
                throw new ArgumentException($"Min Level is 7");
            }

            if (zoomLevel > 16 && _isNotPremiumAccount)
            {
                throw new ArgumentException($"Premium Data");
            }

            return new Uri($"https://api.os.uk/maps/raster/v1/zxy/{LayerType}/{zoomLevel}/{x}/{y}.jpg?key={MapKey}");
        }

        protected override void DrawCore(GeoCanvas canvas, System.Collections.ObjectModel.Collection<SimpleCandidate> labelsInAllLayers)
        {
            try
            {
                base.DrawCore(canvas, labelsInAllLayers);
            }
            catch (ArgumentException ex)
            {
                canvas.DrawTextOnTile(ex.Message);
            }
            catch (Exception ex)
            {
                // Used when the failure carries no HTTP response. An HTTP 403 shows "Premium
                // Data", and any other status shows the status code's name.
                string message = $"    Image    {Environment.NewLine}Not Available";
                if (ex is WebException webEx)
                {
                    if (webEx.Response is HttpWebResponse response)
                    {
                        message = response.StatusCode == HttpStatusCode.Forbidden ? "Premium Data" : response.StatusCode.ToString();
                    }
                }

                canvas.DrawTextOnTile(message);
            }
        }
    }
}
