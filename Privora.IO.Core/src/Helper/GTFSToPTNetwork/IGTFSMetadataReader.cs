/*
 * Extracts the start date, end date and route types from a GTFS file path and returns them in a
 * nested record struct.
 */
using GTFS.Entities.Enumerations;
using System;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public interface IGTFSMetadataReader
    {
        GTFSMetadata GetGTFSMetadata(string gtfsFilePath);

        public record struct GTFSMetadata(DateTime StartDate, DateTime EndDate, List<RouteTypeExtended> RouteTypes);
    }
}
