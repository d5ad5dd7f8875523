// Stand-in for System.Data.OleDb, which works on Windows only, and for the SQL Server that it reached:
// just the members that Program.cs calls, handing the SQL on to a SQLite file through Microsoft.Data.Sqlite.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : SqliteConnection
    {
        public OleDbConnection(string connectionString) : base(connectionString) { }
    }

    public class OleDbCommand : SqliteCommand
    {
        // OLE DB binds the ? marks in order, SQLite by name only: the marks become ?1, ?2, ... and the values take those names.
        public OleDbCommand(string SQL, OleDbConnection conn) : base(NumberMarks(SQL), conn)
        {
            Parameters = new OleDbParameterCollection(base.Parameters);
        }

        public new OleDbParameterCollection Parameters { get; }

        private static string NumberMarks(string SQL)
        {
            int n = 0;
            return Regex.Replace(SQL, @"\?", m => "?" + ++n);
        }
    }

    public class OleDbParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal OleDbParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public SqliteParameter AddWithValue(string parameterName, object value)
        {
            return parameters.AddWithValue("?" + (parameters.Count + 1), value);
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        /// <summary>
        /// The command is dropped here, while the real adapter keeps it as its SelectCommand.
        /// </summary>
        public OleDbDataAdapter(OleDbCommand cmd) { }

        public void Dispose() { }
    }
}
