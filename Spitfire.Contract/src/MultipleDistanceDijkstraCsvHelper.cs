using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PointMap;

namespace Spitfire.Contract
{
    public class MultipleDistanceDijkstraCsvHelper
    {
        /// <summary>
        /// Holds the most recent fallback file path; it is static, so all calls share it and each
        /// fallback overwrites it.
        /// </summary>
        private static string _tempFilename = string.Empty;
        private const string DefaultHeaderString = "OriginId, DestinationId, TotalJourneyDistance, TotalJourneyTime";

        public static void SaveAsCsv<T>(List<T> results, string filename, List<string> ignoreColumns, string headerString = DefaultHeaderString, bool withHeader = false, bool useSpecificODMatching = false)
        {
            // The matched-ID header applies only when the caller kept the default header.
            if (headerString == DefaultHeaderString)
            {
                if (useSpecificODMatching == true)
                {
                    headerString = "OriginId, DestinationId, TotalJourneyDistance, TotalJourneyTime, Matched ID";
                }
            }
            if (withHeader)
            {
                AddCsvHeader(filename, headerString, ignoreColumns);
            }
            // The header and the records go through separate appends, so a failed record write can
            // land in a different file from its header; the failure is raised with that file's name.
            var records = results.ToCSV(ignoreColumns:ignoreColumns).ToString();
            AppendTextFile(filename, records);
        }

        protected static void AppendTextFile(string fileName, string text)
        {
            try
            {
                File.AppendAllText(fileName, text);
            }
            catch (Exception ex)
            {
                // Tries a fresh random name and stops when that write succeeds, then raises the
                // failure naming that file; if it also throws, both exceptions are raised together.
                while (ex != null)
                {
                    try
                    {
                        FileInfo fi = new FileInfo(fileName);
                        string parentDirectory = fi.DirectoryName;
                        string uniqueName = Guid.NewGuid().ToString().Replace("-", "");
                        _tempFilename =  Path.Combine(parentDirectory, $"{uniqueName}.csv");
                        File.AppendAllText(_tempFilename, text);
                        break;
                    }
                    catch (Exception ex2)
                    {
                        throw new AggregateException(ex, ex2);
                    }
                }

                throw new IOException($"'{fileName}' could not be written, so the text went to '{_tempFilename}'.", ex);
            }
        }
        protected static void AddCsvHeader(string filename, string headerString, List<string> ignoreColumns = null)
        {            
            if (ignoreColumns != null) // remove ignore columns from header string if present
            {
                // remove whitespace in header  
                List<string> headerColumns = Regex.Replace(headerString, @"\s+", "").Split(',').ToList();
                // Except also drops duplicate names, and the match is case-sensitive against the
                // names with whitespace stripped, so "Matched ID" becomes "MatchedID" here.
                headerColumns = headerColumns.Except(ignoreColumns).ToList();
                headerString = string.Join(",", headerColumns);
            }
            var initText = new StringBuilder();
            initText.Append(headerString);
            initText.Append(Environment.NewLine);
            AppendTextFile(filename, initText.ToString());
        }

    }
}
