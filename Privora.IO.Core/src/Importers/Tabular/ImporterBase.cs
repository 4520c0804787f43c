/*
 * Base for file importers: stores the file name and declares data holder, row, column and
 * row-count queries for subclasses to override; the base versions return null or throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Privora.IO.Core.Importers.Tabular
{
    public abstract class ImporterBase : IDisposable
    {
        protected ImporterBase(string filename)
        {
            Filename = filename;
        }
        public string Filename { get; set; }

        /// <summary>
        /// Dispose does nothing and is not virtual, so a using block around an importer does not
        /// close its reader's connection.
        /// </summary>
        public void Dispose()
        {

        }

        public virtual List<string> GetDataHoldersNames()
        {
            return null;
        }

        public virtual DataTable GetRows(string dataHolderName, int numberOfRows)
        {
            throw new NotImplementedException();
        }

        public virtual IList<string> GetColumnsNames(string dataHolderName)
        {
            throw new NotImplementedException();
        }

        public virtual int GetRowsCount(string dataHolderName)
        {
            throw new NotImplementedException();
        }
    }
}
