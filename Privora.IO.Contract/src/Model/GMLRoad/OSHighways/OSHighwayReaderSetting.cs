using System;
using Privora.IO.Contract.GMLRoad;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways
{
    public struct OSHighwayReaderSetting
    {
        /// <summary>
        /// Receives a text message and a long count, such as a byte total for progress.
        /// </summary>
        public Action<string, long> Notifier { get; set; }
        public IExportLink ExportLink { get; set; }
        public string TempFolder { get; set; }
        public string RootAddress { get; set; }
    }

    public struct PostProcessingQueueItem<T>
    {
        public string FileName { get; set; }

        public T FeatureCollection { get; set; }

        /// <summary>
        /// Size of the whole source in bytes, used with the notifier to report progress.
        /// </summary>
        public long TotalByteLength { get; set; }
    }
}
