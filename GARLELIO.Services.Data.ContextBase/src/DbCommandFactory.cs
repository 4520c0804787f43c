using System.Data;
using System.Data.Common;
using Core.Contract.Data;

namespace GARLELIO.Services.Data.ContextBase
{
    /// <summary>
    /// Commands of the connection's own provider.
    /// </summary>
    public class DbCommandFactory : IDbCommandFactory
    {
        /// <summary>
        /// The command comes from the connection itself, so it uses that connection's provider and
        /// is bound to it.
        /// </summary>
        public IDbCommand CreateCommand(DbConnection connection, string commandText)
        {
            var command = connection.CreateCommand();
            command.CommandText = commandText;
            return command;
        }
    }
}
