// Stand-in for the System.Data.OleDb members that Menager calls. Mono has no OleDb and there is no
// Jet engine here, so each class hands its work on to SQLite through Mono.Data.Sqlite: the file
// named by "Data Source=" in the connection string is the database. Compiled into
// MenagerKatalogowDLL off Windows, where these types win over System.Data's (warning CS0436).
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection Inner;

        public OleDbConnection(string connectionString)
        {
            string source = connectionString.Split(';')
                .First(part => part.Trim().StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase));
            Inner = new SqliteConnection(source.Trim());
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }
    }

    public class OleDbCommand
    {
        internal readonly SqliteCommand Inner;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            Inner = new SqliteCommand(commandText, connection.Inner);
        }
    }

    public class OleDbDataAdapter
    {
        internal readonly SqliteDataAdapter Inner;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            Inner = new SqliteDataAdapter(selectCommand.Inner);
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            return Inner.Fill(dataSet, srcTable);
        }

        public int Update(DataSet dataSet, string srcTable)
        {
            return Inner.Update(dataSet, srcTable);
        }
    }

    public class OleDbCommandBuilder
    {
        internal readonly SqliteCommandBuilder Inner;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            Inner = new SqliteCommandBuilder(adapter.Inner);
        }
    }
}
