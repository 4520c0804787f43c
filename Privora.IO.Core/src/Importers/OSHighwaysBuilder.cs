/*
 * Imports an OS Highways road network from a folder of .gml or .gz files by running a fixed
 * sequence of readers, each given the same OSHighwayReaderSetting and a file-name pattern.
 * Connecting nodes and turn restrictions are read first on two parallel tasks, because
 * RoadLinkReader takes both of their results. Path links and connecting links are then read one
 * after another. Every reader's Exceptions are appended to the shared Exceptions list. Each reader
 * reports progress through OnProgressChanged, which turns the running ItemsToRead count into a
 * percentage of TotalItemsToRead and raises ProgressChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.Model.GMLRoad;
using PointMap.Geometry;
using Privora.IO.Contract.Model.GMLRoad.OSHighways;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Privora.IO.Contract.Model.GMLRoad.OSHighways.GML;
using Privora.IO.Contract.OSHighways.GML.TurnRestriction;

namespace Privora.IO.Core.Importers
{
    public class OSHighwaysBuilder
    {
        private readonly string _osHighwaysRoadSourceFolder;
        private readonly IExportLink _exportLink;
        private readonly string _tempFolder;

        public long TotalItemsToRead { get; set; }
        public long ItemsToRead { get; set; }

        public event EventHandler<OSHighwaysProgressArgs> ProgressChanged;

        public List<RoadImporterException> Exceptions = new List<RoadImporterException>();

        public OSHighwaysBuilder(string osHighwaysRoadSourceFolder, IExportLink exportLink)
        {
            // The default working folder lives under the user's application data and is created up
            // front, so it exists before any reader is given it.
            _tempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Spitfire", "OSHighwaysImporter");
            if (!Directory.Exists(_tempFolder))
            {
                Directory.CreateDirectory(_tempFolder);
            }

            _osHighwaysRoadSourceFolder = osHighwaysRoadSourceFolder;
            _exportLink = exportLink;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so the default application-data folder is still
        /// created before _tempFolder is replaced; the supplied folder itself is not created here.
        /// </summary>
        public OSHighwaysBuilder(string osHighwaysRoadSourceFolder, IExportLink exportLink, string tempFolder)
            : this(osHighwaysRoadSourceFolder, exportLink)
        {
            _tempFolder = tempFolder;
        }

        public bool ReadNetwork(CancellationToken cancellationToken = default)
        {
            // A null or empty source folder returns false without reading anything or reporting
            // progress.
            if (string.IsNullOrEmpty(_osHighwaysRoadSourceFolder))
                return false;


            var sw = Stopwatch.StartNew();
            var settings = new OSHighwayReaderSetting
            {
                ExportLink = _exportLink,
                TempFolder = _tempFolder,
                RootAddress = _osHighwaysRoadSourceFolder,
                Notifier = OnProgressChanged
            };


            // Must be set before any reader runs, since OnProgressChanged divides by it.
            TotalItemsToRead = GetTotalItemsToRead();

            // Task.Run with a delegate that returns a Task unwraps it, so this is a Task of the
            // dictionary itself; cancellation becomes a canceled task rather than a thrown
            // exception.
            var connectingNodeTask = Task.Run(() =>
            {
                try
                {
                    var connectingNodeReader = new ConnectingNodeReader(settings);
                    connectingNodeReader.Process("*ConnectingNode*.*", cancellationToken);
                    Exceptions.AddRange(connectingNodeReader.Exceptions);
                    return Task.FromResult(connectingNodeReader.ConnectingNodes);
                }
                catch (OperationCanceledException)
                {
                    return Task.FromCanceled<Dictionary<string, List<PrivoraPoint>>>(cancellationToken);
                }
            });

            var turnRestrictionTask = Task.Run(() =>
            {
                try
                {
                    var turnRestrictionReader = new TurnRestrictionReader(settings);
                    turnRestrictionReader.Process("*TurnRestriction*.*", cancellationToken);
                    Exceptions.AddRange(turnRestrictionReader.Exceptions);
                    return Task.FromResult(turnRestrictionReader.RoadLinksRestrictions);
                }
                catch (OperationCanceledException)
                {
                    return Task.FromCanceled<Dictionary<string, List<TurnRestriction>>>(cancellationToken);
                }
            });

            try
            {
                Task.WaitAll(connectingNodeTask, turnRestrictionTask);
            }
            catch (AggregateException aggregateException)
            {
                // A canceled inner task surfaces as TaskCanceledException inside the
                // AggregateException; in that case the token's own OperationCanceledException is
                // thrown instead, otherwise the original aggregate propagates.
                if (aggregateException.InnerExceptions.Any((x) => (x.InnerException ?? x).GetType().Name == typeof(TaskCanceledException).Name))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                else
                {
                    throw;
                }
            }

            var connectingNodes = connectingNodeTask.Result;
            var turnRestirctions = turnRestrictionTask.Result;

            // Both parallel results are passed to the road link reader, which is why it runs only
            // after WaitAll.
            var roadLinkReader = new RoadLinkReader(settings, turnRestirctions, connectingNodes);
            roadLinkReader.Process("*RoadLink*.*", cancellationToken);
            Exceptions.AddRange(roadLinkReader.Exceptions);

            var pathLinkReader = new PathLinkReader(settings);
            pathLinkReader.Process("*PathLink*.*", cancellationToken);
            Exceptions.AddRange(pathLinkReader.Exceptions);

            var connectingLinkReader = new ConnectingLinkReader(settings);
            connectingLinkReader.Process("*ConnectingLink*.*", cancellationToken);
            Exceptions.AddRange(connectingLinkReader.Exceptions);

            sw.Stop();
            // Passing 100 forces the final percentage to 100 regardless of the counts.
            OnProgressChanged("Completed", 100);
            return true;
        }

        private long GetTotalItemsToRead()
        {
            var sources = new DirectoryInfo(_osHighwaysRoadSourceFolder);
            // Only .gz and .gml extensions are counted, compared case-insensitively; a folder that
            // does not exist makes GetFiles throw DirectoryNotFoundException.
            var allFiles = sources.GetFiles().Where(f => Path.GetExtension(f.FullName).ToLower() == ".gz" || Path.GetExtension(f.FullName).ToLower() == ".gml");

            var connectingNodes = allFiles.LongCount(x => x.Name.ToLowerInvariant().Contains("ConnectingNode".ToLowerInvariant()));
            var turnRestrictions = allFiles.LongCount(x => x.Name.ToLowerInvariant().Contains("TurnRestriction".ToLowerInvariant()));
            var roadLinks = allFiles.LongCount(x => x.Name.ToLowerInvariant().Contains("RoadLink".ToLowerInvariant()));
            var pathLinks = allFiles.LongCount(x => x.Name.ToLowerInvariant().Contains("PathLink".ToLowerInvariant()));
            var connectingLinks = allFiles.LongCount(x => x.Name.ToLowerInvariant().Contains("ConnectingLink".ToLowerInvariant()));

            // Names are matched case-insensitively, so a file whose name contains two keywords is
            // counted twice. For example, two RoadLink files and one PathLink file give (2 + 1) *
            // 3 = 9.
            return (connectingNodes + turnRestrictions + roadLinks + pathLinks + connectingLinks) * 3;
        }


        protected virtual void OnProgressChanged(string message, long e)
        {
            // e is an increment added to the running total rather than a percentage, even for the
            // two special values handled below.
            ItemsToRead += e;
            // A negative e or exactly 100 reports 100 percent. Otherwise, for example, ItemsToRead
            // 3 against TotalItemsToRead 9 gives 33.3. If no files matched, TotalItemsToRead is
            // zero and the double division yields infinity or NaN.
            var percent = e < 0 || e == 100 ? 100 : (double)ItemsToRead / TotalItemsToRead * 100;
            ProgressChanged?.Invoke(this, new OSHighwaysProgressArgs
            {
                Message = message,
                Percent = percent
            });
        }
    }
}
