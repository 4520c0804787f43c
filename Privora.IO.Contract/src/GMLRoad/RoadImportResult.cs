/*
 * Carries the output of a road import: links keyed by id, and a list of problems recorded per item
 * instead of being thrown. RoadImporterException is a plain data holder, not a System.Exception.
 */
using System.Collections.Generic;

namespace Privora.IO.Contract.GMLRoad
{
    public class RoadImporterException
    {
        public string Id { get; set; }
        public string Filename { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Stores the offending value, the file it came from and a message, as RoadReader does for
        /// unknown instructions.
        /// </summary>
        public RoadImporterException(string id, string filename, string message)
        {
            Id = id;
            Filename = filename;
            Message = message;
        }
    }

    public class RoadImportResult<T>
    {
        public Dictionary<string, T> Links;
        public List<RoadImporterException> Exceptions { get; set; }

        public RoadImportResult(Dictionary<string, T> links, List<RoadImporterException> exceptions)
        {
            Links = links;
            Exceptions = exceptions;
        }

        /// <summary>
        /// The parameterless form starts both collections empty so readers can add to them
        /// directly. The other constructor keeps whatever it is given, null included.
        /// </summary>
        public RoadImportResult()
        {
            Links = new Dictionary<string, T>();
            Exceptions = new List<RoadImporterException>();
        }
    }
}
