/*
 * Manages the web-map background of a MapControl and keeps vector data in a matching projection.
 * AddMapBackground first re-projects the feature sources of vector layers, to the WMS projection
 * when the background is enabled and otherwise to the project projection. Then AddBackground
 * inserts the overlay built by GetWMSOverlay under the key WMSMapsOverlay and swaps in the
 * background's zoom levels, which RemoveBackground undoes. The map's own zoom level set is kept in
 * a static field shared by all helper instances, so add and remove calls must pair up. The overlay
 * and layer factories read the current application settings on each call and attach request
 * handlers that set proxy credentials and clamp BBOX extents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Core.Contract;
using Core.Contract.Extensions;
using Core.Contract.Helpers;
using Core.Contract.Interfaces;
using Core.Contract.Params;
using Core.Contract.Sector;
using Core.Contract.Setting.WMSMapSetting;
using Core.Contract.Sources;
using PointMap;
using PointMap.Geometry;
using ThinkGeo.Core;
using MapType = Core.Contract.Setting.WMSMapSetting.MapType;

namespace Core.Map
{
    public class MapControlWmsHelper
    {
        /// <summary>
        /// Key under which the background overlay is stored in the map's overlay collection; every
        /// add, move and remove looks it up by this name.
        /// </summary>
        public const string WMSMapsOverlay = "WMSMapsOverlay";
        private readonly MapControl _mapControl;
        private readonly int _projectProjection;

        /// <summary>
        /// Read on each access, so every factory sees the settings current at call time rather than
        /// those at construction.
        /// </summary>
        private static MapTypeSettings Settings
        {
            get { return ApplicationLifeTimeService.CurrentSettings.MapTypeSettings; }
        }

        public MapControlWmsHelper(MapControl mapControl, int projectProjection)
        {
            _mapControl = mapControl;
            _projectProjection = projectProjection;
        }

        /// <summary>
        /// Zoom level set the map had before AddBackground replaced it. It is static, so every
        /// helper instance shares it, and RemoveBackground puts it back.
        /// </summary>
        static ZoomLevelSet _mapZoomLevelSet;

        public void ApplyProjectionToVectorSources()
        {
            ApplyProjectionToVectorSources(_mapControl, _projectProjection);
        }

        /// <summary>
        /// Only VectorSource layers with an overlay registered under their own Id are handled, and
        /// that overlay must be a LayerOverlay with a name. Each match gets fresh projection
        /// converters on its sector and main feature sources, and then its overlay is refreshed.
        /// </summary>
        public static void ApplyProjectionToVectorSources(MapControl mapControl, int projectProjection)
        {
            foreach (var source in mapControl.Layers.Where(x => x is VectorSource).Cast<VectorSource>())
            {
                if (source == null || !mapControl.Overlays.Contains(source.Id)) continue;
                var overlay = mapControl.Overlays[source.Id] as LayerOverlay;
                if (overlay == null || string.IsNullOrEmpty(overlay.Name)) continue;
                // The source projection comes from the layer whose Id equals the overlay name, and
                // First throws if none matches. The target is the WMS projection while the
                // background is enabled and the project projection otherwise.
                var projectionArgs = new ProjectionArgs(mapControl.Layers.First(x => x.Id == overlay.Name).ProjectionArgs.InternalProjection, ProjectionArgs.BackgroundEnabled ? ProjectionDefinitions.WmsProjectionId : projectProjection);

                //sector projections
                if (source is IFilterable filterableSource && filterableSource.HasSectors)
                {
                    // Sectors with no feature layer or no feature source are skipped rather than
                    // failing.
                    var featureSources = filterableSource.Sectors.Where(s => s?.FeatureLayer?.FeatureSource != null).Select(s => s.FeatureLayer.FeatureSource);
                    foreach (var featureSource in featureSources)
                    {
                        ApplyProjectionOnFeatureSource(projectionArgs, featureSource);
                    }
                }
                //Main data source projection
                if (source?.FeatureLayer?.FeatureSource != null)
                {
                    // The main source is projected after its sectors, and each feature source gets
                    // its own converter instance.
                    ApplyProjectionOnFeatureSource(projectionArgs, source.FeatureLayer.FeatureSource);
                }

                // Redraws the overlay so the new projection shows at once.
                mapControl.Refresh(overlay);
            }
        }

        /// <summary>
        /// The converter is opened before it is assigned. If ProjectionHelper returns null, null is
        /// assigned, which replaces any earlier converter on the source.
        /// </summary>
        private static void ApplyProjectionOnFeatureSource(ProjectionArgs projectionArgs, FeatureSource featureSource)
        {
            var projectionConverter = ProjectionHelper.GetProj4Projection(projectionArgs);
            projectionConverter?.Open();
            featureSource.ProjectionConverter = projectionConverter;
        }

        /// <summary>
        /// Project the selected and highlighted features only
        /// </summary>
        public async void ProjectSelectionAndHighlight(ProjectionArgs args)
        {
            //project selection
            var selectedFeatures = _mapControl.SelectedFeatures.Project(args);
            //project highlight
            var projectedHighlight = _mapControl.HighlightedFeatures.Project(args);

            //project drawn features
            ProjectDrawnFeatures(args);

            //project markers
            ProjectMarkers(args);

            // The projected collections were built before any assignment, so the originals stay in
            // place until these lines replace them.
            _mapControl.SelectedFeatures = selectedFeatures;
            // The selection is redrawn and awaited before the highlight is reassigned, so the two
            // refreshes run in that order.
            await _mapControl.RefreshSelection();

            _mapControl.HighlightedFeatures = projectedHighlight;
            _mapControl.RefreshHighlight();

            // Drawn features and markers were changed in place above; this redraws them.
            _mapControl.UpdateDrawnFeatures();
        }

        /// <summary>
        /// Adds the WMS background
        /// </summary>
        public void AddBackground()
        {
            // Returning here, before the zoom levels are touched, means a second call cannot
            // overwrite the saved set with the background's own set.
            if (_mapControl.Overlays.Contains(WMSMapsOverlay))
                return;

            var wmsLayer = GetWMSOverlay();
            // Inserted at index 0 of the overlay collection.
            _mapControl.Overlays.Insert(0, WMSMapsOverlay, wmsLayer);

            // Cloned before the swap below so that RemoveBackground can restore the map's own zoom
            // levels.
            _mapZoomLevelSet = _mapControl.ZoomLevelSet.Clone();

            // The background's zoom levels replace the map's, so zooming follows the levels
            // defined for the selected map type.
            _mapControl.ZoomLevelSet = ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.SelectedMapType.ZoomLevelSet;

            // Only custom WMS maps carry their own geography unit; RemoveBackground resets the
            // unit to meters.
            if (ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.BackgroundMapType == MapType.Custom)
            {
                _mapControl.MapUnit = ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.CustomMapSetting.GeographyUnit;
            }
        }

        /// <summary>
        /// Returns an <see cref="Overlay"/> for the selected background map
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public static Overlay GetWMSOverlay()
        {
            // Maps the configured background type to its overlay factory. None yields null, and
            // any type not listed throws with the type name in the message.
            switch (ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.BackgroundMapType)
            {
                case MapType.None:
                    return null;
                case MapType.GoogleMaps:
                    return MapControlWmsHelper.GetGoogleMapsOverlay();
                case MapType.BingMaps:
                    return MapControlWmsHelper.GetBingMapsOverlay();
                case MapType.OpenStreetMap:
                    return MapControlWmsHelper.GetOpenStreetMapOverlay();
                case MapType.Custom:
                    return MapControlWmsHelper.GetCustomMapsOverlay();
                case MapType.OsDataHub:
                    return MapControlWmsHelper.GetOsDataHubMapOverlay();
                default:
                    throw new Exception($"Create a map overlay for {ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.BackgroundMapType}");
            }
        }

        /// <summary>
        /// Returns a <see cref="WebBasedLayer"/> for the selected background map
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public static WebBasedLayer GetWMSLayer()
        {
            WebBasedLayer layer = null;
            // Works like GetWMSOverlay but returns a layer. Only None, Google, Bing, OpenStreetMap
            // and OsDataHub are listed, so Custom and any other type reach the throwing default.
            switch (ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.BackgroundMapType)
            {
                case MapType.None:
                    return null;
                case MapType.GoogleMaps:
                    layer = GetGoogleMapsLayer();
                    break;
                case MapType.BingMaps:
                    layer = GetBingMapsLayer();
                    break;
                case MapType.OpenStreetMap:
                    layer = GetOpenStreetMapLayer();
                    break;
                case MapType.OsDataHub:
                    layer = GetOsDataHubMapLayer();
                    break;
                default:
                    throw new Exception($"Create a map overlay for {ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.BackgroundMapType}");
            }
            // The overlay factories each test their own service's WebProxyEnabled, but this checks
            // the selected map type. A null result from CreateWebProxy keeps the layer's existing
            // proxy.
            if (Settings.SelectedMapType.WebProxyEnabled)
            {
                layer.WebProxy = CreateWebProxy() ?? layer.WebProxy;
            }
            return layer;
        }

        private static Overlay GetGoogleMapsOverlay()
        {
            var overlay = new GoogleMapsOverlay { MapType = Settings.GoogleMapSetting.MapType, ClientId = Settings.GoogleMapSetting.ClientId, PrivateKey = Settings.GoogleMapSetting.MapKey };
            // The cache key joins the overlay type and the Google map type, so tiles of different
            // map types are cached apart.
            overlay.TileCache = MapCache.CacheInitiate(WMSOverlayCacheId(overlay));

            if (Settings.GoogleMapSetting.WebProxyEnabled)
            {
                overlay.WebProxy = CreateWebProxy() ?? overlay.WebProxy;
            }

            // The handler attaches default credentials when a proxy is in use and clamps BBOX
            // extents.
            overlay.SendingWebRequest += LayerSendingWebRequest;
            return overlay;
        }

        private static GoogleMapsLayer GetGoogleMapsLayer()
        {
            var layer = new GoogleMapsLayer { MapType = Settings.GoogleMapSetting.MapType, ClientId = Settings.GoogleMapSetting.ClientId, PrivateKey = Settings.GoogleMapSetting.MapKey };
            layer.SendingWebRequest += LayerSendingWebRequest;
            return layer;
        }

        private static Overlay GetBingMapsOverlay()
        {
            // The cache key for this overlay includes the Bing map type, as it does for Google.
            var overlay = new BingMapsOverlay(Settings.BingMapSetting.MapKey)
            {
                MapType = Settings.BingMapSetting.MapType,
                TileSizeMode = TileSizeMode.Enlarged,
            };
            // The logo stays attached but is drawn fully transparent.
            overlay.Logo.Opacity = 0;
            overlay.TileCache = MapCache.CacheInitiate(WMSOverlayCacheId(overlay));

            if (Settings.BingMapSetting.WebProxyEnabled)
            {
                overlay.WebProxy = CreateWebProxy() ?? overlay.WebProxy;
            }

            overlay.SendingWebRequest += LayerSendingWebRequest;
            return overlay;
        }

        private static BingMapsLayer GetBingMapsLayer()
        {
            var layer = new BingMapsLayer(Settings.BingMapSetting.MapKey)
            {
                MapType = Settings.BingMapSetting.MapType,
                Logo = { Opacity = 0 },
            };
            return layer;
        }

        private static Overlay GetCustomMapsOverlay()
        {
            // The Uri constructor throws if the configured string is not a valid absolute URI.
            var overlay = new WmsOverlay
            {
                ServerUri = new Uri(Settings.CustomMapSetting.CustomUri),
            };

            // Each configured parameter is added to the overlay's request parameters.
            foreach (var item in Settings.CustomMapSetting.GetParameters())
            {
                overlay.Parameters.Add(item.Key, item.Value);
            }

            //NOTE: Sending Web Request is for ArcGIS Online consumption - ONLY!
#pragma warning disable 612,618
            overlay.SendingWebRequest += Backlayer_SendingWebRequest;
#pragma warning restore 612,618
            overlay.SendingWebRequest += LayerSendingWebRequest;

            if (Settings.CustomMapSetting.WebProxyEnabled)
            {
                overlay.WebProxy = CreateWebProxy() ?? overlay.WebProxy;
            }

            return overlay;
        }

        private static WmsRasterLayer GetCustomMapsLayer()
        {
            return new WmsRasterLayer();
        }

        private static Overlay GetOpenStreetMapOverlay()
        {
            // With DrawErrorImage, a failed tile draw shows an error image.
            var overlay = new OpenStreetMapOverlay
            {
                Name = "OpenStreetMap",
                DrawingExceptionMode = DrawingExceptionMode.DrawErrorImage,
            };
            // Uses the fixed cache id "OpenStreetMap", the same one GetOpenStreetMapLayer uses.
            overlay.TileCache = MapCache.CacheInitiate("OpenStreetMap");
            overlay.UserAgent = Settings.OpenStreetMapSetting.UserAgent;

            if (Settings.OpenStreetMapSetting.WebProxyEnabled)
            {
                overlay.WebProxy = CreateWebProxy() ?? overlay.WebProxy;
            }

            return overlay;
        }

        private static OpenStreetMapLayer GetOpenStreetMapLayer()
        {
            // The user agent from settings goes to the constructor. The layer is opened before it
            // is returned.
            var layer = new OpenStreetMapLayer(Settings.OpenStreetMapSetting.UserAgent)
            {
                TileCache = MapCache.CacheInitiate("OpenStreetMap"),
            };
            layer.Open();
            return layer;
        }

        private static Overlay GetOsDataHubMapOverlay()
        {
            // The layer comes back already opened and is wrapped in a plain LayerOverlay, so its
            // proxy is set on the layer itself.
            Layers.OsDataHubLayer Layer = GetOsDataHubMapLayer();
            if (Settings.OsDataHubMapSetting.WebProxyEnabled)
            {
                Layer.WebProxy = CreateWebProxy() ?? Layer.WebProxy;
            }
            return new LayerOverlay(new List<global::ThinkGeo.Core.Layer>() { Layer });
        }

        private static Layers.OsDataHubLayer GetOsDataHubMapLayer()
        {
            var Layer = new Layers.OsDataHubLayer
            {
                MapType = Settings.OsDataHubMapSetting.MapType,
                MapTypeProjection = Settings.OsDataHubMapSetting.Projection,
                MapKey = Settings.OsDataHubMapSetting.MapKey
            };
            // There is one cache id per OsDataHub map type: "OsDataHub_" followed by the enum
            // name.
            Layer.TileCache = MapCache.CacheInitiate("OsDataHub_" + Settings.OsDataHubMapSetting.MapType.ToString());
            Layer.Open();
            return Layer;
        }

        /// <summary>
        /// Creates the overlay id based off of the map type for cache
        /// </summary>
        private static string WMSOverlayCacheId(TileOverlay tileOverlay)
        {
            // The id is the overlay's class name, with the map type name appended for Google and
            // Bing overlays; any other overlay uses the class name alone. For example, a Bing
            // overlay gives "BingMapsOverlay" followed by its map type name.
            var id = tileOverlay.GetType().Name;

            if (tileOverlay is GoogleMapsOverlay googleMapTileOverly)
                id += googleMapTileOverly.MapType.ToString();

            if (tileOverlay is BingMapsOverlay bingMapTileOverly)
                id += bingMapTileOverly.MapType.ToString();

            return id;
        }

        private static void WmtsLayer_SendingWebRequest(object sender, SendingWebRequestEventArgs e)
        {
            UriBuilder queryUri = new UriBuilder(e.WebRequest.RequestUri.AbsoluteUri);
            string queryString = (queryUri.Query.Replace("?", "")) + "&key=" + Settings.OsDataHubMapSetting.MapKey;
            string tileMatrix = HttpUtility.ParseQueryString(queryString).Get("TileMatrix");
            if (tileMatrix != null)
            {
                int zoomLevel = 7;
                int nextTileMatrix = int.Parse(tileMatrix.Replace("EPSG:3857:", "")) + zoomLevel;
                queryString = queryString.Replace("&TileMatrix=" + tileMatrix + "&", $"&TileMatrix=EPSG:3857:{nextTileMatrix}&");
            }
            queryUri.Query = queryString;
            e.WebRequest = WebRequest.Create(queryUri.Uri);
        }

        /// <summary>
        /// Puts the WMS layer beneath all other layers to be used as a background.
        /// </summary>
        public void MoveWMSToBottom()
        {
            MoveWMSToBottom(_mapControl);
        }

        /// <summary>
        /// Does nothing when no background overlay is present.
        /// </summary>
        public static void MoveWMSToBottom(MapControl mapControl)
        {
            if (mapControl.Overlays.Contains(WMSMapsOverlay))
            {
                mapControl.Overlays.MoveToBottom(WMSMapsOverlay);
            }
        }

        /// <summary>
        /// Removes the WMS imagery from the map
        /// </summary>
        public void RemoveBackground()
        {
            RemoveBackground(_mapControl);
        }

        /// <summary>
        /// Static, so it runs without a helper instance; it restores the zoom levels saved by
        /// whichever helper last added a background.
        /// </summary>
        public static void RemoveBackground(MapControl mapControl)
        {
            if (mapControl.Overlays.Contains(WMSMapsOverlay))
            {
                mapControl.Overlays.Remove(WMSMapsOverlay);
            }

            // Meters are restored whenever the unit differs, which undoes the unit a custom map
            // may have set.
            if (mapControl.MapUnit != GeographyUnit.Meter)
            {
                mapControl.MapUnit = GeographyUnit.Meter;
            }

            // This stays null until some AddBackground call has run, and in that case the current
            // zoom levels are kept.
            if (_mapZoomLevelSet != null)
            {
                mapControl.ZoomLevelSet = _mapZoomLevelSet;
            }
        }

        /// <summary>
        /// Public file: Called from tool slider and settings
        /// </summary>
        public void AddMapBackground()
        {
            // A map with no overlays yet gets no background.
            if (!_mapControl.Overlays.Any()) return;
            // Projection comes first, so the vector data already matches the background's
            // projection when the background is inserted.
            this.ApplyProjectionToVectorSources();
            AddBackground();
        }

        /// <summary>
        /// Creates a web proxy based on user settings
        /// </summary>
        private static WebProxy CreateWebProxy()
        {
            // Proxy address, port and credentials are always read from the selected map type, even
            // when the caller checked a service-specific WebProxyEnabled flag.
            PrivoRaSetting SelectedMapType = ApplicationLifeTimeService.CurrentSettings.MapTypeSettings.SelectedMapType;
            var webProxy = SelectedMapType.WebProxy;
            var port = SelectedMapType.Port;
            WebProxy myProxy = null;
            // Explicit credentials are used only when both user name and password are non-empty;
            // otherwise the default credentials are used.
            if (!string.IsNullOrEmpty(SelectedMapType.Username) && !string.IsNullOrEmpty(SelectedMapType.Password))
            {
                // Port 0 passes the setting as a whole address with bypass-on-local set. Any other
                // port is combined with the setting as the host.
                if (port == 0)
                {
                    myProxy = new WebProxy(webProxy, true)
                    {
                        Credentials = new NetworkCredential(SelectedMapType.Username, SelectedMapType.Password),
                        UseDefaultCredentials = false
                    };
                }
                else
                {
                    myProxy = new WebProxy(webProxy, port)
                    {
                        Credentials = new NetworkCredential(SelectedMapType.Username, SelectedMapType.Password),
                        UseDefaultCredentials = false
                    };
                }
            }
            else
            {
                if (port == 0)
                {
                    myProxy = new WebProxy(webProxy, true)
                    {
                        UseDefaultCredentials = true
                    };

                }
                else
                {
                    myProxy = new WebProxy(webProxy, port)
                    {
                        UseDefaultCredentials = true
                    };
                }
            }
            return myProxy;
        }

        /// <summary>
        /// Runs before each tile request of the overlays and the Google layer it is attached to.
        /// </summary>
        private static void LayerSendingWebRequest(object sender, SendingWebRequestEventArgs e)
        {
            // When the request has a proxy, the process's default credentials are put on the
            // request itself.
            if (e.WebRequest.Proxy != null)
            {
                e.WebRequest.Credentials = CredentialCache.DefaultCredentials;
            }

            string url = e.WebRequest.RequestUri.ToString();
            // For example, BBOX=-200,-90,10,50 becomes -180,-85.0511287798,10,50. Left and bottom
            // are raised to the lower limits and right and top are lowered to the upper ones;
            // values already inside the world extent stay unchanged.
            if (url.Contains("BBOX"))
            {
                //get the position of BBOX part of url, and get the end position of BBOX
                int indexOfBBOX = url.IndexOf("BBOX=") + 5;
                // The value starts after the five characters of "BBOX=" and runs up to the next
                // ampersand.
                int endPos = url.IndexOf("&", indexOfBBOX);
                // The 180 longitude limits clamp the x values (left and right) and the
                // 85.0511287798 latitude limits clamp the y values (top and bottom), which is the
                // Web Mercator latitude limit.
                const double upperLimitLong = 180;
                const double lowerLimitLong = -180;
                const double upperLimitLat = 85.0511287798;
                const double lowerLimitLat = -85.0511287798;
                var bbox = url.Substring(indexOfBBOX, endPos - indexOfBBOX);
                var cordinates = bbox.Split(',');

                // Any count of values other than four leaves the request unchanged.
                if (cordinates.Length == 4)
                {
                    var right = double.Parse(cordinates[2], CultureInfo.InvariantCulture);
                    var left = double.Parse(cordinates[0], CultureInfo.InvariantCulture);
                    var top = double.Parse(cordinates[3], CultureInfo.InvariantCulture);
                    var bottom = double.Parse(cordinates[1], CultureInfo.InvariantCulture);

                    if (right > upperLimitLong) right = upperLimitLong;
                    if (left < lowerLimitLong) left = lowerLimitLong;
                    if (top > upperLimitLat) top = upperLimitLat;
                    if (bottom < lowerLimitLat) bottom = lowerLimitLat;
                    // Invariant formatting matches the invariant parsing, so a comma decimal
                    // separator can never split a value.
                    var newBBOX = FormattableString.Invariant($"{left},{bottom},{right},{top}");
                    var newBBOXUrl = url.Replace(bbox, newBBOX);
                    e.WebRequest = WebRequest.Create(newBBOXUrl);
                }
            }
        }

        [Obsolete("Added specially to consume ArcGIS Online maps with BBOX issue")]
        private static void Backlayer_SendingWebRequest(object sender, SendingWebRequestEventArgs e)
        {
            // Performs the same clamping as LayerSendingWebRequest, without the credential step;
            // only the custom WMS overlay subscribes to it.
            string url = e.WebRequest.RequestUri.ToString();
            if (url.Contains("BBOX"))
            {
                //get the position of BBOX part of url, and get the end position of BBOX
                int indexOfBBOX = url.IndexOf("BBOX=") + 5;
                int endPos = url.IndexOf("&", indexOfBBOX);
                const double upperLimitLong = 180;
                const double lowerLimitLong = -180;
                const double upperLimitLat = 85.0511287798;
                const double lowerLimitLat = -85.0511287798;
                var bbox = url.Substring(indexOfBBOX, endPos - indexOfBBOX);
                var cordinates = bbox.Split(',');

                if (cordinates.Length == 4)
                {
                    var right = double.Parse(cordinates[2], CultureInfo.InvariantCulture);
                    var left = double.Parse(cordinates[0], CultureInfo.InvariantCulture);
                    var top = double.Parse(cordinates[3], CultureInfo.InvariantCulture);
                    var bottom = double.Parse(cordinates[1], CultureInfo.InvariantCulture);

                    if (right > upperLimitLong) right = upperLimitLong;
                    if (left < lowerLimitLong) left = lowerLimitLong;
                    if (top > upperLimitLat) top = upperLimitLat;
                    if (bottom < lowerLimitLat) bottom = lowerLimitLat;
                    var newBBOX = FormattableString.Invariant($"{left},{bottom},{right},{top}");
                    var newBBOXUrl = url.Replace(bbox, newBBOX);
                    e.WebRequest = WebRequest.Create(newBBOXUrl);
                }
            }
        }

        private void ProjectDrawnFeatures(ProjectionArgs args)
        {
            // The edit layer is emptied and refilled with projected copies of the drawn features.
            _mapControl.EditOverlay.EditShapesLayer.InternalFeatures.Clear();
            var drawnFeature = _mapControl.DrawnFeatures.Project(args);
            foreach (var feature in drawnFeature)
            {
                _mapControl.EditOverlay.EditShapesLayer.InternalFeatures.Add(feature);
            }
        }

        private void ProjectMarkers(ProjectionArgs args)
        {
            if (_mapControl.SimpleMarkerOverlay != null)
            {
                // Each marker position is projected and passed through MapControl.GetMarker, and
                // only the resulting position is read back.
                var markers = _mapControl.SimpleMarkerOverlay.Markers
                                         .Select(marker => new PrivoraPoint(marker.Position.X, marker.Position.Y).ProjectUsingDotSpatial(args))
                                         .Select(point => MapControl.GetMarker(point.XCoord, point.YCoord))
                                         .ToList();

                var i = 0;
                foreach (var marker in markers)
                {
                    // Positions are written back by index, so the projected list must keep the
                    // same order as the overlay's markers; the marker objects themselves are kept.
                    _mapControl.SimpleMarkerOverlay.Markers[i++].Position = new System.Windows.Point(marker.Position.X, marker.Position.Y);
                }
            }
        }
    }
}
