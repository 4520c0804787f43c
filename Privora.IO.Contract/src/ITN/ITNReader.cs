/*
 * Walks one directory's .gz and .gml files and reports progress before each file. Gzip files are
 * decompressed into the temp folder, and each resulting path is handed to the virtual ReadData,
 * which does nothing here. A file that throws is recorded in the shared result and the loop moves
 * on. ReadDirectedNode turns a node's XML attributes into a DirectedNode.
 */
namespace Privora.IO.Contract.ITN
{
    using Privora.IO.Contract.GMLRoad;
    using Privora.IO.Core.Extensions;
    using PointMap.Delegates;
    using PointMap.Memory;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;

    /// <summary>
    /// ITN base class to read ITN files
    /// </summary>
    public class ITNReader<T> where T : Link
    {
        protected readonly ProgressNotifier Notifier;

        protected readonly string Directory;
        protected readonly string TempFolder;

        /// <summary>
        /// One instance collects results for every file. Process returns this same object, so
        /// repeated calls keep adding to it.
        /// </summary>
        protected readonly RoadImportResult<T> RoadImportResult = new RoadImportResult<T>();
        
        public ITNReader(ProgressNotifier notifier, string path, string tempFolder)
        {
            Notifier = notifier;
            Directory = path;
            TempFolder = tempFolder;
        }

        public virtual RoadImportResult<T> Process(string searchPattern, int baseProgress, int slice, CancellationToken cancellationToken = default)
        {
            var dir = new DirectoryInfo(Directory);
            // Counts every file matching searchPattern, including files the extension filter below
            // skips, so progress may stop short of baseProgress + slice. When no file matches, the
            // loop never runs, so the division below cannot see zero.
            var fileCount = dir.GetFiles(searchPattern: searchPattern).Length;

            long counter = 0;
            // Extensions are lower-cased before comparing, so ".GZ" and ".GML" are accepted too.
            foreach (FileInfo file in dir.GetFiles(searchPattern: searchPattern)
                .Where(f => Path.GetExtension(f.FullName).ToLower() == ".gz" || Path.GetExtension(f.FullName).ToLower() == ".gml")
                .WithCancellation(cancellationToken))
            {
                // Progress uses integer arithmetic. With baseProgress 20, slice 40 and four files,
                // the reported values are 20, 30, 40 and 50, each sent before its file is read.
                Notifier(new ProgressNotifierParams
                {
                    PercentProgress = (int)(baseProgress + (counter++ * slice / fileCount))
                });
                
                try
                {
                    var filePath = file.FullName;
                    if (Path.GetExtension(file.FullName).ToLower() == ".gz")
                    {
                        // "roads.gz" becomes TempFolder/roads.GML. Two archives with the same base
                        // name write to the same temp file.
                        filePath = System.IO.Path.Combine(TempFolder, Path.GetFileNameWithoutExtension(file.FullName)) + ".GML";
                        ITNHelper.GzUnzipper(file.FullName, filePath);
                    }

                    ReadData(filePath);
                    Memory.ReEvaluateWorkingSet();
                }
                catch (Exception ex)
                {
                    // Any failure is recorded with the file name and message, so one bad file does
                    // not stop the others.
                    RoadImportResult.Exceptions.Add(new RoadImporterException(string.Empty, file.Name, ex.Message));
                }
            }

            return RoadImportResult;
        }

        /// <summary>
        /// The base implementation is empty, so on this type Process only decompresses files and
        /// records failures.
        /// </summary>
        protected virtual void ReadData(string filename, CancellationToken cancellationToken = default)
        {
        }
        
        /// <summary>
        /// Help to Read Directed Links for Road link
        /// </summary>
        protected static DirectedNode ReadDirectedNode(System.Collections.Generic.IEnumerable<XAttribute> attList, CancellationToken cancellationToken = default)
        {
            // -1 marks a node whose gradeSeparation attribute is absent.
            var directedNode = new DirectedNode
            {
                GradeSeparation = -1
            };

            foreach (XAttribute att in attList.WithCancellation(cancellationToken))
            {
                // Attributes are matched by local name, so any namespace prefix is ignored.
                switch (att.Name.LocalName)
                {
                    // Exp: <gml:RoadLinkRef "ITN/RoadLink.zip#osgb1000024872735">
                    case "href":
                        // Every '#' is removed, so "#osgb1000024872735" gives "osgb1000024872735".
                        directedNode.LinkId = att.Value.Replace("#", "");
                        break;
                    // Exp: <itn:gradeSeparation>0</itn:gradeSeparation> 
                    case "gradeSeparation":
                        // A value that is not an integer throws FormatException.
                        directedNode.GradeSeparation = int.Parse(att.Value);
                        break;
                    // Exp: <itn:orientation>-</itn:orientation>
                    case "orientation":
                        // Any value other than "-" or "+" leaves Orientation at its default.
                        switch (att.Value)
                        {
                            case "-":
                                directedNode.Orientation = Orientation.A;
                                break;
                            case "+":
                                directedNode.Orientation = Orientation.B;
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }

            return directedNode;
        }
    }
}
