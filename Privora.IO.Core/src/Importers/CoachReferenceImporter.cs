/*
 * Loads pairs of ATCO code and national coach code from a comma-separated file with a header row.
 * It first checks, in a separate read of the file, that both required columns are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Core.Importers.Tabular;
using System.Data;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers
{
    [Serializable]
    public class CoachReferenceImporter
    {
        /// <summary>
        /// Required header names. Import reads index 0 as the ATCO code and index 1 as the national
        /// coach code.
        /// </summary>
        private readonly List<string> _columnNames;
        private readonly string _fileName;

        public CoachReferenceImporter(string fileName)
        {
            _fileName = fileName;
            _columnNames = new List<string>() { "ATCOCode", "NationalCoachCode" };
        }

        public List<CoachReference> Import()
        {
            // A file lacking either column fails here with a plain Exception before any rows are
            // read.
            if (!CheckColumns())
            {
                throw new Exception("Wrong Format!");
            }

            List<CoachReference> references = new List<CoachReference>();
            using (TextImporter importer = new TextImporter(_fileName, true, ',', AccessReaderEngine.OleDb))
            {
                references.AddRange(importer.GetRows().Rows.Cast<DataRow>().Select(row => new CoachReference()
                {
                    ATCOCode = row[_columnNames[0]].ToString(),
                    NationalCoachCode = row[_columnNames[1]].ToString(),
                }));
            }

            return references;
        }

        private bool CheckColumns()
        {
            using (TextImporter importer = new TextImporter(_fileName, true, ',', AccessReaderEngine.OleDb))
            {
                // The match is exact and case-sensitive, and extra columns are allowed.
                List<string> columns = importer.GetColumnsNames().ToList();
                //Check whether all is in
                return _columnNames.All(columns.Contains);
            }
        }
    }
}
