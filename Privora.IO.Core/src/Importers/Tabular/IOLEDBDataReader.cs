/*
 * Declares a Commands enum running from Hello to GoodBye, and an interface for reading tabular
 * sources through OLE DB: running queries and scalars, listing data holders and their columns,
 * counting rows, and fetching a given number of rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Privora.IO.Core.Importers.Tabular
{
    public enum Commands
    {
        Hello,
        Query,
        Scalar,
        Tables,
        Columns,
        Data,
        Exception,
        GoodBye
    };

    public interface IOLEDBDataReader
    {
        DataTable ExecuteQuery(string selectString);
        int ExecuteScalar(string query);
        List<string> GetDataHoldersNames();
        DataTable GetRows(string dataHolderName, int numberOfRows);
        int GetRowsCount(string dataHolderName);
        List<string> GetColumnsNames(string dataHolderName);
    }
}
