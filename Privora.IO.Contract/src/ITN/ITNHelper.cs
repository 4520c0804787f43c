/*
 * Converts between point lists and their text forms, and decompresses gzip files to disk.
 * ConvertMultipleXY writes points as space-separated coordinates with a comma between points.
 * ExtractMultipleXY reads the other form: comma-separated coordinates with spaces between points.
 * RemoveSpaceAndExtraCharacters is a string extension that strips characters so free text can be
 * compared with names.
 */
namespace Privora.IO.Contract.ITN
{
    using PointMap.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// ITN Helper class
    /// </summary>
    public static class ITNHelper
    {
        /// <summary>
        /// Unzip GZ file for GML file
        /// </summary>
        public static void GzUnzipper(string gzipFileName, string unZipFileName)
        {
            // Removes any earlier output first, so the output file holds only this archive's
            // contents.
            if (File.Exists(unZipFileName))
                // delete if there is such a
                // uncompressed file
                File.Delete(path: unZipFileName);

            using (Stream originalFileStream =
                new FileStream(path: gzipFileName, mode: FileMode.Open,
                    access: FileAccess.Read))
            {
                using (GZipStream gZipStream =
                    new GZipStream(stream: originalFileStream, mode: CompressionMode.Decompress))
                {
                    using (FileStream unzipStreamContents = File.Create(path: unZipFileName))
                    {
                        // Streams the decompressed bytes straight into the new file, so the whole
                        // file is never loaded into memory.
                        gZipStream.CopyTo(destination: unzipStreamContents);
                    }
                }
            }
        }

        /// <summary>
        /// Convert multiple XY points
        /// </summary>        
        public static string ConvertMultipleXY(List<PrivoraPoint> points)
        {
            // Each point adds "x y," or "x y z,", depending on Is3D. For (1,2) and (3,4,5) the
            // result is "1 2,3 4 5," before the trailing comma is trimmed.
            string result = points.Aggregate(seed: string.Empty,
                func: (current, coord) => current + (coord.Is3D
                    ? $"{coord.XCoord} {coord.YCoord} {coord.Z}{","}"
                    : $"{coord.XCoord} {coord.YCoord}{","}"));

            // remove last character which is ','
            return result.Length > 0 ? result.Remove(result.Length - 1, 1) : result;
        }

        /// <summary>
        /// Extract single XY point
        /// </summary>        
        public static PrivoraPoint ExtractSingleXY(string point)
        {
            // Only the first two parts are used, so "3.5,7" gives (3.5, 7) and any third value is
            // dropped. Input without a comma throws IndexOutOfRangeException.
            var coordinates = point.Split(',');

            return new PrivoraPoint(Convert.ToDouble(value: coordinates[0], provider: CultureInfo.InvariantCulture),
                Convert.ToDouble(value: coordinates[1], provider: CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Extract multiple XY points
        /// </summary>        
        public static List<PrivoraPoint> ExtractMultipleXY(string value)
        {
            // Repeated spaces produce empty entries, and these are skipped. For example, "1,2
            // 3,4" yields two points.
            return value.Split(' ')
                .Where(val => !string.IsNullOrEmpty(value: val))
                .Select(val => ExtractSingleXY(point: val)).ToList();
        }

        /// <summary>
        /// To remove unwanted characters from string
        /// </summary>        
        public static string RemoveSpaceAndExtraCharacters(this string s)
        {
            // Removes spaces, hyphens and dots. For example, "A-B. C" becomes "ABC".
            return s.Replace(" ", string.Empty)
                .Replace("-", string.Empty)
                .Replace(".", string.Empty);
        }
    }
}
