using System.Data;
using System.Data.Common;

namespace Core.Contract.Data
{
    /// <summary>
    /// Builds a command for the text on the connection passed in.
    /// </summary>
    public interface IDbCommandFactory
    {
        IDbCommand CreateCommand(DbConnection connection, string commandText);
    }
}
