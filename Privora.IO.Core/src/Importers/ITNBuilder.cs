/*
 * Builds a link network by reading road links from one source folder and, optionally, path links
 * from a second folder, then merging both into one list returned with every collected import
 * exception. Roads are read first because the path reader receives the road link dictionary. Both
 * readers share the builder's TempFolder.
 */
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.ITN;
using Spitfire.Contract.Road;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace Privora.IO.Core.Importers
{

    public class ITNBuilder : GmlRoaduilder
    {
        /// <summary>
        /// These folders belong to each builder instance.
        /// </summary>
        private string _itnRoadSourceFolder;
        private string _itnPathSourceFolder;
        private readonly IVirtualLinkProvider _virtualLinkProvider;

        public ITNBuilder(string itnRoadSourceFolder, string itnPathSourceFolder, IVirtualLinkProvider virtualLinkProvider)
        {
            // Default temp folder under the user's application data folder, created here if it
            // does not exist yet.
            TempFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),"Spitfire", "ITNImporter");

            if (!System.IO.Directory.Exists(TempFolder))
                System.IO.Directory.CreateDirectory(TempFolder);

            _itnRoadSourceFolder = itnRoadSourceFolder;
            _itnPathSourceFolder = itnPathSourceFolder;
            _virtualLinkProvider = virtualLinkProvider;

        }

        public ITNBuilder(string itnRoadSourceFolder, string itnPathSourceFolder,string tempFolder, IVirtualLinkProvider virtualLinkProvider) 
            : this (itnRoadSourceFolder, itnPathSourceFolder, virtualLinkProvider)
        {
            // The chained constructor runs first, so the default folder is still created before
            // being replaced; the supplied folder itself is not created here.
            TempFolder = tempFolder;
        }

        protected override RoadImporterCompletedArgs ReadNetwork(CancellationToken cancellationToken = default)
        {
            var exceptions = new List<RoadImporterException>();

            List<Link> importedLinks = new List<Link>();

            // With no road folder nothing is read, and an empty link list with no exceptions is
            // returned.
            if (!String.IsNullOrEmpty(_itnRoadSourceFolder))
            {
                var roadReader = new RoadReader(NotifiyProgress, _itnRoadSourceFolder,TempFolder);
                RoadImportResult<RoadLink> roadLinkOutput = roadReader.Process("*.*", 0, 50, cancellationToken);

                var roadLinks = roadLinkOutput.Links;

                exceptions.AddRange(roadLinkOutput.Exceptions);

                // Starts empty so that, with no path folder, the merge below yields only the road
                // links.
                Dictionary<string, PathLink> pathLinks = new Dictionary<string, PathLink>();
                if (!String.IsNullOrEmpty(_itnPathSourceFolder))
                {
                    var pathLinkReader = new PathReader(NotifiyProgress, _itnPathSourceFolder, roadLinks, TempFolder, _virtualLinkProvider);

                    RoadImportResult<PathLink> pathLinkOutput = pathLinkReader.Process("*.*", 50, 40, cancellationToken);

                    pathLinks = pathLinkOutput.Links;

                    exceptions.AddRange(pathLinkOutput.Exceptions);
                }

                // Union drops links that compare equal; if roadLinks is null, a null list is
                // passed to the result.
                importedLinks = roadLinks != null ? (pathLinks != null ? roadLinks.Values.Cast<Link>().ToList().Union(pathLinks.Values).ToList() : roadLinks.Values.Cast<Link>().ToList()) : null;
            }

            return new RoadImporterCompletedArgs(importedLinks, exceptions);


        }

    }
}
