using System.IO;
using Core.Contract.Sources;
using ThinkGeo.Core;

namespace Core.Contract
{
    /// <summary>
    /// The map's tile caches: one folder per overlay id under the cache folder.
    /// </summary>
    public static class MapCache
    {
        public static string CacheDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "GARLELIO", "MapCache");

        public static TileCache CacheInitiate(string cacheId) => new FileRasterTileCache(CacheDirectory, cacheId);

        public static void RemoveCache(string cacheId) => CacheInitiate(cacheId).ClearCache();

        /// <summary>
        /// The visual's cache and, for a source with sectors, the caches of its sectors.
        /// </summary>
        public static void RemoveCache(IMapVisual visual)
        {
            RemoveCache(visual.Id);
            if (visual is IFilterable filterable && filterable.HasSectors)
            {
                foreach (var sector in filterable.Sectors)
                {
                    RemoveCache(sector.Id);
                }
            }
        }

        public static void RemoveCache(SourceCollection sources)
        {
            foreach (var source in sources)
            {
                RemoveCache(source);
            }
        }
    }

}

namespace Core.Contract.Cache
{
    /// <summary>
    /// Values the map windows share.
    /// </summary>
    public static class CacheStorage
    {
        public static PointShape MainWindowMapLastMouseClickPosition { get; set; }
    }
}
