/*
 * Reads a folder of OS Highways GML files through a three-stage pipeline and hands each parsed
 * file to a subclass. Process runs on the caller's thread, unzipping .gz files to the temp folder
 * and queuing each file's bytes. One background task deserializes those bytes into T, and a second
 * calls PostProcessing on each result in queue order. The stages hand off through two concurrent
 * queues and two finish flags: Process sets _finish after its last file, the deserializer sets
 * _finishDeserialize once its queue is empty, and the post-processor stops after draining its own
 * queue. A failure in one file is added to Exceptions and the run continues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.ITN;
using Privora.IO.Contract.OSHighways.GML.RoadLink;
using Privora.IO.Contract.OSHighways.GML.TurnRestriction;
using Privora.IO.Core.Extensions;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways
{
    /// <summary>
    ///     All OS Highways File, Apart from Points
    /// </summary>
    public abstract class OSHighwayFileReader<T> where T : class, new()
    {
        protected readonly OSHighwayReaderSetting Setting;

        private Task _threadInitDeserialize;
        private Task _threadInitPostProcessing;

        /// <summary>
        /// Shared by all three stages; each entry names the file and the message of the failure.
        /// </summary>
        public List<RoadImporterException> Exceptions = new List<RoadImporterException>();

        private bool _finish;
        private bool _finishDeserialize;

        /// <summary>
        /// Link ids already written, kept across files so a subclass can skip duplicates; cleared
        /// only when post-processing finishes.
        /// </summary>
        public HashSet<string> LinkExported = new HashSet<string>();

        private readonly ConcurrentQueue<(byte[] bytes, string FileNameWithExtension)> _queueFile =
            new ConcurrentQueue<(byte[], string)>();

        private readonly ConcurrentQueue<PostProcessingQueueItem<T>> _queuePostProcessing =
            new ConcurrentQueue<PostProcessingQueueItem<T>>();

        public abstract void PostProcessing(T featureCollection, string fileName,
            CancellationToken cancellationToken = default);

        protected OSHighwayFileReader(OSHighwayReaderSetting setting)
        {
            Setting = setting;
        }

        public void Process(string searchPattern, CancellationToken cancellationToken)
        {
            // Both tasks must start before any file is queued, because ReadData waits for the
            // deserializer to drain _queueFile and would block forever without it.
            InitDeserialize(cancellationToken);
            InitPostProcessing(cancellationToken);

            var directory = new DirectoryInfo(Setting.RootAddress);

            // The extension check ignores case, so .GZ and .Gml also pass; any other files
            // matching the pattern are skipped.
            var files = directory.GetFiles(searchPattern)
                .Where(f => Path.GetExtension(f.FullName).ToLower() == ".gz" ||
                            Path.GetExtension(f.FullName).ToLower() == ".gml")
                .WithCancellation(cancellationToken);

            foreach (var file in files)
            {
                try
                {
                    var fileName = file.FullName;
                    var gz = Path.GetExtension(file.FullName).ToLower() == ".gz";
                    if (gz)
                    {
                        // For example, roads.gz unzips to roads.GML inside the temp folder, and
                        // that copy is deleted once its bytes are queued.
                        fileName = Path.Combine(Setting.TempFolder, Path.GetFileNameWithoutExtension(file.FullName))+".GML";
                        ITNHelper.GzUnzipper(file.FullName, fileName);
                    }

                    ReadData(fileName);


                    if (gz) File.Delete(fileName);
                }
                catch (Exception exception)
                {
                    // A failing file is recorded and reported with -1 progress, and the loop moves
                    // on to the next file.
                    Exceptions.Add(new RoadImporterException(string.Empty, file.Name,
                        exception.Message));
                    Setting.Notifier(file.Name, -1);
                }
            }

            // Setting this only after the loop lets the deserializer tell a momentarily empty
            // queue from the end of input.
            _finish = true;
            try
            {
                Task.WaitAll(_threadInitDeserialize, _threadInitPostProcessing);
            }
            catch (AggregateException ex)
            {
                // Cancellation may surface directly or wrapped as an inner exception. Either way
                // it is rethrown as OperationCanceledException through the token, while any other
                // failure rethrows the AggregateException.
                if (ex.InnerExceptions.Any(x => x is OperationCanceledException) ||
                    ex.InnerExceptions.Any(x => x.InnerException != null
                                                && x.InnerException.GetType().Name == "TaskCanceledException"))
                    cancellationToken.ThrowIfCancellationRequested();
                else
                    throw;
            }
        }

        protected virtual void ReadData(string filename)
        {
            // Back-pressure: waits in 100 ms steps while two or more files' bytes are queued, so
            // at most two read files sit in memory ahead of the deserializer.
            while (_queueFile.Count > 1)
            {
                Thread.Sleep(100);
            }

            var r = File.ReadAllBytes(filename);
            _queueFile.Enqueue((r, filename));
            Setting.Notifier("Reading " + filename, 1);
        }

        public void InitDeserialize(CancellationToken cancellationToken)
        {
            _threadInitDeserialize = Task.Run(async () =>
            {
                try
                {
                    while (!_finish || _queueFile.Count > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Also pauses while two or more parsed collections wait for
                        // post-processing, so a slow subclass throttles parsing and, through
                        // ReadData, file reading too.
                        if (_queueFile.Count == 0 || _queuePostProcessing.Count > 1)
                            await Task.Delay(50);
                        else
                        {
                            _queueFile.TryDequeue(out var buffer);
                            // A file that fails to parse still yields an item, because
                            // ReadFeatureCollection then returns an empty new T.
                            var featureCollection = ReadFeatureCollection(buffer.bytes, "");
                            _queuePostProcessing.Enqueue(new PostProcessingQueueItem<T>
                            {
                                FileName = buffer.FileNameWithExtension, FeatureCollection = featureCollection,
                                TotalByteLength = buffer.bytes.Length
                            });
                            Setting.Notifier("Deserializing", 1);
                        }
                    }

                    _finishDeserialize = true;
                    // An async lambda returning Task.FromResult wraps a Task inside a Task, so the
                    // outer task is unwrapped to take on the inner task's result, including
                    // cancellation.
                    return Task.FromResult(0);
                }
                catch (OperationCanceledException)
                {
                    return Task.FromCanceled<int>(cancellationToken);
                }
            }).Unwrap();
        }

        private void InitPostProcessing(CancellationToken cancellationToken)
        {
            _threadInitPostProcessing = Task.Run(async () =>
            {
                try
                {
                    // The loop ends only after the deserializer has set its flag and this queue is
                    // empty, so no parsed file is dropped.
                    while (!_finishDeserialize || _queuePostProcessing.Count > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (_queuePostProcessing.Count == 0)
                            await Task.Delay(50);
                        else
                        {
                            _queuePostProcessing.TryDequeue(out var queueItem);
                            // A file that fails here (a broken geometry, an unknown code) is
                            // recorded like a file that fails to read, and the next one follows.
                            try
                            {
                                PostProcessing(queueItem.FeatureCollection, queueItem.FileName, cancellationToken);
                            }
                            catch (Exception exception) when (!(exception is OperationCanceledException))
                            {
                                Exceptions.Add(new RoadImporterException(string.Empty, Path.GetFileName(queueItem.FileName), exception.Message));
                            }
                            Setting.Notifier("Post Processing", 1);
                        }
                    }

                    // Clearing here means the set spans one whole Process run.
                    LinkExported.Clear();

                    return Task.FromResult(0);
                }
                catch (OperationCanceledException)
                {
                    return Task.FromCanceled<int>(cancellationToken);
                }
            }).Unwrap();
        }

        private T ReadFeatureCollection(byte[] bytes, string filename)
        {
            var featureCollection = new T();
            // CheckCharacters false lets characters outside the XML character range through
            // instead of failing the read; comments are skipped.
            var rs = new XmlReaderSettings {CheckCharacters = false, IgnoreComments = true};
            var serializer = new XmlSerializer(typeof(T));
            using var memoryStream = new MemoryStream();
            memoryStream.Write(bytes, 0, bytes.Length);
            memoryStream.Position = 0;
            using var reader = XmlReader.Create(memoryStream, rs);
            try
            {
                featureCollection = (T) serializer.Deserialize(reader);
            }
            catch (Exception exception)
            {
                // Each exception in the InnerException chain gets its own entry, so the cause
                // beneath the serializer's outer message is kept.
                Exceptions.Add(new RoadImporterException("Deserialize failure", filename,
                    exception.Message));
                while (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                    Exceptions.Add(new RoadImporterException("Deserialize failure", filename,
                        exception.Message));
                }
            }

            return featureCollection;
        }
    }
}
