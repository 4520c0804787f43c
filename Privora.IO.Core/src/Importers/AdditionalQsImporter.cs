/*
 * Reads a comma-separated file with a header row into typed records. The type given to the
 * constructor picks the layout, and only the stops-in-cluster layout is handled, so any other type
 * makes Import return null.
 */
using System;
using System.Collections.Generic;
using Privora.IO.Contract;
using Privora.IO.Core.Importers.Tabular;

namespace Privora.IO.Core.Importers
{
    public class AdditionalQsImporter
    {
        public AdditionalQsImporter(string fileName, AdditionalQsFiles type)
        {
            FileName = fileName;
            Type = type;
        }

        protected string FileName { get; set; }

        protected AdditionalQsFiles Type { get; set; }


        /// <summary>
        /// Returns object so each layout can produce its own list, and callers cast the result. For
        /// StopsInCluster the result is a List&lt;StopsInCluster&gt; with one item per data row.
        /// </summary>
        public virtual Object Import()
        {
            if (Type == AdditionalQsFiles.StopsInCluster)
            {
                List<StopsInCluster> objReturn = new List<StopsInCluster>();
                using (TextImporter importer = new TextImporter(FileName, true, ',', AccessReaderEngine.OleDb))
                {
                    foreach (System.Data.DataRow row in importer.GetRows().Rows)
                    {
                        // Every column is read by its header name, so a missing column throws. ID
                        // must parse as an integer or Convert.ToInt32 throws.
                        objReturn.Add(new StopsInCluster()
                        {
                            Id = Convert.ToInt32(row["ID"].ToString()),
                            Code = row["Code"].ToString(),
                            Name = row["Name"].ToString(),
                            ATCOCode = row["ATCOCode"].ToString(),
                            PhysicalID = row["PhysicalID"].ToString(),
                            Operator = row["Operator"].ToString(),
                            Dist_From_CEP = row["Dist_From_CEP"].ToString(),
                            Timing_Point = row["Timing_Point"].ToString(),
                            LineName = row["LineName"].ToString(),
                            Direction = row["Direction"].ToString()
                        });
                    }
                }

                return objReturn;
            }

            return null;
        }
    }
}
