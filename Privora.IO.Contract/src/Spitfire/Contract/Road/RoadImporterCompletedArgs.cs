/*
 * Event data for a finished road import, holding the links found and the problems collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.GMLRoad;
namespace Spitfire.Contract.Road {
    public class RoadImporterCompletedArgs : EventArgs
    {
        public List<Link> Links { get; set; }
        public List<RoadImporterException> Exceptions { get; set; }
        public RoadImporterCompletedArgs(List<Link> links, List<RoadImporterException> exception)
        {
            Links = links;
            Exceptions = exception;

            // An empty Links list adds a problem to the caller's own exception list, which must
            // then be non-null; a null links list throws from Any.
            if (!Links.Any())
            {
                Exceptions.Add(new RoadImporterException(string.Empty, string.Empty, "Unable to find any road links for this import, please check your ITN road networks."));
            }
        }

        public RoadImporterCompletedArgs()
        {
            Links = new List<Link>();
            Exceptions = new List<RoadImporterException>();
        }
    }
}
