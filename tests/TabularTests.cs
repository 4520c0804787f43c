using System;
using System.IO;
using Privora.IO.Contract;
using Privora.IO.Core.Importers.Tabular;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    /// <summary>Tabular import through ProxyOLEDDataReader and the OLE DB proxy stand-in (tests/Data/make-tabular.py writes the DBF and xlsx).</summary>
    public class TabularTests
    {
        /// <summary>
        /// Line endings become \n so that expected text does not depend on the platform.
        /// </summary>
        private static string Run(params string[] args)
        {
            var (code, output) = Cli.Run(args);
            Assert.Equal(0, code);
            return output.Replace("\r\n", "\n");
        }

        /// <summary>
        /// CSV tables are named with # in place of the dot. Sheet names end in $ and are quoted
        /// when they hold a space. An empty table value means no table name is passed.
        /// </summary>
        [Theory]
        [InlineData("stops-in-cluster.csv", "stops-in-cluster#csv: 3 rows; columns: ID, Code, Name, ATCOCode, PhysicalID, Operator, Dist_From_CEP, Timing_Point, LineName, Direction\n",
            "2", "", "ID, Code, Name, ATCOCode, PhysicalID, Operator, Dist_From_CEP, Timing_Point, LineName, Direction\n" +
            "1, C001, Market Square, 0100BRA10001, 9000BRA1, BRB, 12, 1, 1, O\n2, C001, Market Square, 0100BRA10002, 0100BRA10002, BRB, 30, 0, 1, I\n")]
        [InlineData("stops.dbf", "stops.dbf: 3 rows; columns: ATCOCODE, NAME, EASTING\n",
            "1", "", "ATCOCODE, NAME, EASTING\n0100BRA10001, Market Square, 585100\n")]
        [InlineData("fares.xlsx", "Stops$: 2 rows; columns: Name, Code, Stage\n'Adult fares$': 2 rows; columns: From, To, Pence\n",
            "1", "'Adult fares$'", "From, To, Pence\n1, 2, 150\n")]
        public void TablesOfEachFileKindAreListedCountedAndReadThroughTheProxy(string file, string tables, string rows, string table, string firstRows)
        {
            Assert.Equal(tables, Run("table-list", Data(file), "--header"));
            Assert.Equal(firstRows, table == "" ? Run("table-rows", Data(file), rows, "--header") : Run("table-rows", Data(file), rows, table, "--header"));
        }

        [Fact]
        public void SelectsRunOnADbfFile()
        {
            // The table is named by the file name in brackets. Only rows with EASTING above 585110
            // are returned, highest first.
            Assert.Equal("NAME, EASTING\nStation Road, 586010\nMarket Square, 585120\n",
                Run("table-select", Data("stops.dbf"), "SELECT NAME, EASTING FROM [stops.dbf] WHERE EASTING > 585110 ORDER BY EASTING DESC"));
            Assert.Equal(2, new DBFImporter(Data("stops.dbf"), AccessReaderEngine.ProxyOLEDB).ExecuteScalar("SELECT count(*) FROM [stops.dbf] WHERE NAME = 'Market Square'"));
        }

        [Fact]
        public void AMissingTableGivesTheProxysMessageAsTheReadersError()
        {
            // The proxy's message reaches the caller unchanged, as a plain Exception.
            var error = Assert.Throws<Exception>(() => Run("table-rows", Data("stops-in-cluster.csv"), "1", "trips#csv"));
            Assert.Equal("Table 'trips#csv' not found in stops-in-cluster.csv.", error.Message);
        }
    }
}
