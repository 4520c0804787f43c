// Stand-in for the map engine's canvas, images, tile caches and drawn layers (ThinkGeo.Core, not
// served here). The canvas is plain: it holds its size, extent and scale and draws nothing. The
// tile layer fetches the tile under the canvas centre over HTTP; the other web layers and
// overlays fetch nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;

namespace ThinkGeo.Core
{
    public enum DrawingLevel
    {
        LevelOne,
        LevelTwo,
        LevelThree,
        LevelFour
    }

    public class SimpleCandidate
    {
    }

    public class GeoImage
    {
        public GeoImage(Stream stream)
        {
            var frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            Width = frame.PixelWidth;
            Height = frame.PixelHeight;
        }

        public GeoImage(string imagePathFilename)
            : this(File.OpenRead(imagePathFilename))
        {
        }

        public int Width { get; }

        public int Height { get; }
    }

    public class GeoCanvas
    {
        public GeoCanvas(float width, float height, RectangleShape currentWorldExtent, GeographyUnit mapUnit)
        {
            Width = width;
            Height = height;
            CurrentWorldExtent = currentWorldExtent;
            MapUnit = mapUnit;
        }

        public float Width { get; }

        public float Height { get; }

        public RectangleShape CurrentWorldExtent { get; }

        public GeographyUnit MapUnit { get; }

        public double CurrentScale => CurrentWorldExtent == null ? 0 : MapUtil.GetScale(MapUnit, CurrentWorldExtent, Width, Height);

        public void DrawFeature(Feature feature, ZoomLevel zoomLevel)
        {
        }

        public void DrawScreenImage(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
        }

        public void DrawWorldImage(GeoImage image, double centerXInWorld, double centerYInWorld, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel)
        {
        }

        public void DrawText(string text, GeoFont font, GeoBrush brush, float centerXInScreen, float centerYInScreen, DrawingLevel drawingLevel)
        {
        }
    }

    public abstract class AdornmentLayer : Layer
    {
    }

    /// <summary>
    /// An image placed on the map at a world position.
    /// </summary>
    public class ImagePrinterLayer : Layer
    {
        private RectangleShape _position;

        public GeoImage Image { get; set; }

        public void SetPosition(RectangleShape position) => _position = position;

        public override RectangleShape GetBoundingBox() => _position;

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }

    public static class PrinterHelper
    {
        /// <summary>
        /// Printer points (1/72 inch) in one map unit.
        /// </summary>
        public static double GetPointsPerGeographyUnit(GeographyUnit unit) => Units.ToMeters(1, unit) * 39.3701 * 72;
    }

    public static class MaxExtents
    {
        public static RectangleShape BingMaps => new RectangleShape(-20037508.3427892, 20037508.3427892, 20037508.3427892, -20037508.3427892);
    }

    public enum TileType
    {
        Default,
        SingleTile,
        MultiTile
    }

    public enum RasterTileFormat
    {
        Png,
        Jpeg
    }

    public abstract class TileCache
    {
        protected TileCache(string cacheId)
        {
            CacheId = cacheId;
        }

        public string CacheId { get; }

        public abstract byte[] GetTile(string tileKey);

        public abstract void SaveTile(string tileKey, byte[] tile);

        public abstract void ClearCache();
    }

    public abstract class RasterTileCache : TileCache
    {
        protected RasterTileCache(string cacheId)
            : base(cacheId)
        {
        }
    }

    /// <summary>
    /// Tiles as files in a folder of their own under the cache folder.
    /// </summary>
    public class FileRasterTileCache : RasterTileCache
    {
        public FileRasterTileCache(string cacheDirectory, string cacheId)
            : base(cacheId)
        {
            CacheDirectory = Path.Combine(cacheDirectory, cacheId);
        }

        public string CacheDirectory { get; }

        public override byte[] GetTile(string tileKey)
        {
            var path = Path.Combine(CacheDirectory, tileKey);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public override void SaveTile(string tileKey, byte[] tile)
        {
            Directory.CreateDirectory(CacheDirectory);
            File.WriteAllBytes(Path.Combine(CacheDirectory, tileKey), tile);
        }

        public override void ClearCache()
        {
            if (Directory.Exists(CacheDirectory))
                Directory.Delete(CacheDirectory, true);
        }
    }

    public class SendingWebRequestEventArgs : EventArgs
    {
        public SendingWebRequestEventArgs(WebRequest webRequest)
        {
            WebRequest = webRequest;
        }

        public WebRequest WebRequest { get; set; }
    }

    public abstract class WebBasedLayer : Layer
    {
        public WebProxy WebProxy { get; set; }

        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        /// <summary>
        /// Creates the request through the proxy and lets the handlers change or replace it.
        /// </summary>
        protected WebRequest CreateWebRequest(Uri uri)
        {
            var args = new SendingWebRequestEventArgs(WebRequest.Create(uri));
            if (WebProxy != null)
                args.WebRequest.Proxy = WebProxy;
            SendingWebRequest?.Invoke(this, args);
            return args.WebRequest;
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }

    /// <summary>
    /// Square tiles in Web Mercator, addressed by zoom level, column and row.
    /// </summary>
    public abstract class XyzTileLayer : WebBasedLayer
    {
        private const double HalfWorld = 20037508.3427892;
        private readonly int _tileSize;

        protected XyzTileLayer(int tileSize, GeographyUnit mapUnit, RectangleShape maxExtent)
        {
            _tileSize = tileSize;
            MapUnit = mapUnit;
            MaxExtent = maxExtent;
        }

        public GeographyUnit MapUnit { get; }

        public RectangleShape MaxExtent { get; }

        public TileCache TileCache { get; set; }

        protected abstract Uri GetImageUriCore(int zoomLevel, long x, long y, float resolutionFactor);

        /// <summary>
        /// Draws the tile under the canvas centre at the zoom level nearest the canvas scale, from
        /// the cache where it is there, else from the web.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var zoomLevels = new ZoomLevelSet().GetZoomLevels();
            var zoom = 0;
            for (var i = 1; i < zoomLevels.Count; i++)
                if (Math.Abs(zoomLevels[i].Scale - canvas.CurrentScale) < Math.Abs(zoomLevels[zoom].Scale - canvas.CurrentScale))
                    zoom = i;
            var tileWorldSize = 2 * HalfWorld / Math.Pow(2, zoom);
            var center = canvas.CurrentWorldExtent.GetCenterPoint();
            var x = (long)Math.Floor((center.X + HalfWorld) / tileWorldSize);
            var y = (long)Math.Floor((HalfWorld - center.Y) / tileWorldSize);
            var tileKey = $"{zoom}_{x}_{y}";
            var tile = TileCache?.GetTile(tileKey);
            if (tile == null)
            {
                using (var response = CreateWebRequest(GetImageUriCore(zoom, x, y, 1)).GetResponse())
                using (var stream = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(stream);
                    tile = stream.ToArray();
                }

                TileCache?.SaveTile(tileKey, tile);
            }

            canvas.DrawWorldImage(new GeoImage(new MemoryStream(tile)), (x + 0.5) * tileWorldSize - HalfWorld, HalfWorld - (y + 0.5) * tileWorldSize, _tileSize, _tileSize, DrawingLevel.LevelOne);
        }
    }

    public enum GoogleMapsMapType
    {
        RoadMap,
        Satellite,
        Hybrid,
        Terrain
    }

    public enum BingMapsMapType
    {
        Road,
        Aerial,
        AerialWithLabels
    }

    public class LogoImage
    {
        public double Opacity { get; set; } = 1;
    }

    public class GoogleMapsLayer : WebBasedLayer
    {
        public GoogleMapsMapType MapType { get; set; }

        public string ClientId { get; set; }

        public string PrivateKey { get; set; }
    }

    public class BingMapsLayer : WebBasedLayer
    {
        public BingMapsLayer(string applicationId)
        {
            ApplicationId = applicationId;
        }

        public string ApplicationId { get; }

        public BingMapsMapType MapType { get; set; }

        public LogoImage Logo { get; } = new LogoImage();
    }

    public class OpenStreetMapLayer : WebBasedLayer
    {
        public OpenStreetMapLayer(string userAgent)
        {
            UserAgent = userAgent;
        }

        public string UserAgent { get; }

        public TileCache TileCache { get; set; }
    }

    public class WmsRasterLayer : WebBasedLayer
    {
    }
}
