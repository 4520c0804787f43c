/*
 * Reads the service date range and the route types of a zipped GTFS feed without loading the whole
 * feed. GetGTFSMetadata extracts only the calendar, calendar-date and route files named by the
 * three entity readers into a fresh random folder under the temp path. It reads them from there
 * and deletes that folder in a finally block, whether reading succeeds or throws. Dates from both
 * calendar sources are filtered by GetValidDates and reduced to a min/max pair by
 * GetCalendarExtent. When no date survives, that pair falls back to a one-week window starting
 * now.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Privora.IO.Contract.Extensions;
using Privora.IO.Contract.Interfaces.Zip;
using DateTimeProviders;
using GTFS;
using GTFS.Entities.Enumerations;
using GTFS.GTFSReadWriter.Contracts;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSMetadataReader : IGTFSMetadataReader
    {
        private readonly IZipService _zipService;
        private readonly IGTFSEntityReader<GTFS.Entities.Calendar> _calendarReader;
        private readonly IGTFSEntityReader<GTFS.Entities.CalendarDate> _calendarDateReader;
        private readonly IGTFSEntityReader<GTFS.Entities.Route> _routeReader;
        private readonly IFileSystem _fileSystem;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly string[] _zipFiles;

        public GTFSMetadataReader(IZipService zipService, IGTFSEntityReader<GTFS.Entities.Calendar> calendarReader, IGTFSEntityReader<GTFS.Entities.CalendarDate> calendarDateReader, IGTFSEntityReader<GTFS.Entities.Route> routeReader, IFileSystem fileSystem, IDateTimeProvider dateTimeProvider)
        {
            _zipService = zipService;
            _calendarReader = calendarReader;
            _calendarDateReader = calendarDateReader;
            _routeReader = routeReader;
            _fileSystem = fileSystem;
            _dateTimeProvider = dateTimeProvider;
            // The file names come from the readers themselves, so extraction and the later reads
            // agree on names.
            _zipFiles = new[]
            {
                _calendarReader.EntityFileName,
                _calendarDateReader.EntityFileName,
                _routeReader.EntityFileName
            };
        }

        public IGTFSMetadataReader.GTFSMetadata GetGTFSMetadata(string gtfsFilePath)
        {
            var tempDirectory = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), _fileSystem.Path.GetRandomFileName());

            IGTFSMetadataReader.GTFSMetadata returnMetadata;

            try
            {
                _fileSystem.Directory.CreateDirectory(tempDirectory);

                var extractedMetadataFiles =
                    _zipService.ExtractZipFile(gtfsFilePath,
                        tempDirectory, _zipFiles, null);

                // If the archive yields none of the requested files, the default metadata is
                // returned, and the finally block still removes the temp folder.
                if (extractedMetadataFiles.IsNullOrEmpty())
                {
                    returnMetadata = default;
                    return returnMetadata;
                }

                
                // All files are read from the folder of the first extracted path, so the three
                // files are expected to sit side by side there.
                var directoryOfExtractedMetadataFiles = _fileSystem.Path.GetDirectoryName(extractedMetadataFiles[0]);

                var metadataDates = new List<DateTime>();

                // Each calendar file is optional; a missing one simply contributes no dates.
                if (_fileSystem.File.Exists(_fileSystem.Path.Combine(directoryOfExtractedMetadataFiles,
                     _calendarReader.EntityFileName)))
                {
                    var calendar = _calendarReader.Read(directoryOfExtractedMetadataFiles).ToList();
                    // Only the start and end of each calendar row count, since they bound its
                    // service period; Union also drops repeated dates.
                    var calendarDatesArray = calendar.Select(c => c.StartDate)
                        .Union(calendar.Select(c => c.EndDate));
                    metadataDates.AddRange(GetValidDates(calendarDatesArray));
                }

                if (_fileSystem.File.Exists(_fileSystem.Path.Combine(directoryOfExtractedMetadataFiles,
                    _calendarDateReader.EntityFileName)))
                {
                    // Only dates that add service widen the range; exceptions that remove service
                    // are ignored.
                    var calendarDates = _calendarDateReader.Read(directoryOfExtractedMetadataFiles)
                        .Where(d => d.ExceptionType == ExceptionType.Added)
                        .Select(c => c.Date);
                    metadataDates.AddRange(GetValidDates(calendarDates));
                }

                var (start, end) = GetCalendarExtent(metadataDates);

                var routeTypes = _routeReader.Read(directoryOfExtractedMetadataFiles).Select(r => r.Type).Distinct()
                    .ToList();

                returnMetadata = new IGTFSMetadataReader.GTFSMetadata(start, end, routeTypes);
            }
            finally
            {
                if (_fileSystem.Directory.Exists(tempDirectory))
                    _fileSystem.Directory.Delete(tempDirectory, true);
            }

            return returnMetadata;
        }

        private (DateTime start, DateTime end) GetCalendarExtent(IList<DateTime> dates)
        {
            return (MinOrDefault(dates), MaxOrDefault(dates));
        }

        /// <summary>
        /// With no dates, the end is a week after the provider's current time, which pairs with the
        /// current time that MinOrDefault returns as the start.
        /// </summary>
        private DateTime MaxOrDefault(IList<DateTime> dates)
        {
            return !dates.Any() ? _dateTimeProvider.Now.DateTime.AddDays(7) : dates.Max();
        }

        private DateTime MinOrDefault(IList<DateTime> dates)
        {
            return !dates.Any() ? _dateTimeProvider.Now.DateTime : dates.Min();
        }

        /// <summary>
        /// Dates in year 1 or year 9999, the years of DateTime.MinValue and MaxValue, are dropped
        /// so that placeholder values do not stretch the range.
        /// </summary>
        private IList<DateTime> GetValidDates(IEnumerable<DateTime> dateTimes)
        {
            return dateTimes
                .Where(d => d.Year != DateTime.MinValue.Year && d.Year != DateTime.MaxValue.Year).ToList();
        }
    }
}
