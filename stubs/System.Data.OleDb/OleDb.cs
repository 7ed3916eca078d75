// Stand-in for System.Data.OleDb with the VisOLEDB provider and the practice database behind it,
// neither of which can be had here. It hands on to PostgreSQL through Npgsql: the server is the one
// that the environment variable VISOLEDB_SERVER names (an Npgsql connection string), signed in to
// with the User ID and Password of the OLE DB connection string. The practice database's schema is
// practice.sql beside this file, loaded by setup-db.sh.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.OleDb
{
    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Provider { set => this["Provider"] = value; }

        public string DataSource { set => this["Data Source"] = value; }
    }

    public sealed class OleDbConnection
    {
        internal readonly NpgsqlConnection Connection;

        public OleDbConnection(string connectionString)
        {
            var oleDb = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var server = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("VISOLEDB_SERVER") ?? "Host=localhost;Database=practice")
            {
                Username = oleDb["User ID"] as string,
                Password = oleDb["Password"] as string,
            };
            Connection = new NpgsqlConnection(server.ConnectionString);
        }

        public ConnectionState State => Connection.State;

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();
    }

    public sealed class OleDbCommand
    {
        internal readonly NpgsqlCommand Command;

        public OleDbCommand(string query, OleDbConnection connection)
        {
            Command = new NpgsqlCommand(Dialect(query), connection.Connection);
        }

        public OleDbParameterCollection Parameters => new OleDbParameterCollection(Command.Parameters);

        /// <summary>The provider's dialect in PostgreSQL's: "SELECT TOP n …" becomes "SELECT … LIMIT n",
        /// and the positional ? placeholders outside quoted text become $1, $2, … in order.</summary>
        private static string Dialect(string query)
        {
            var top = Regex.Match(query, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (top.Success) query = "SELECT " + top.Groups[2].Value + " LIMIT " + top.Groups[1].Value;
            int position = 0;
            return Regex.Replace(query, @"'[^']*'|\?", match => match.Value == "?" ? "$" + ++position : match.Value);
        }
    }

    public sealed class OleDbParameterCollection
    {
        private readonly NpgsqlParameterCollection parameters;

        internal OleDbParameterCollection(NpgsqlParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>OLE DB binds parameters by position, so the name is not passed on.</summary>
        public void AddWithValue(string parameterName, object value) => parameters.Add(new NpgsqlParameter { Value = value });
    }

    public sealed class OleDbDataAdapter
    {
        private readonly NpgsqlDataAdapter adapter;

        public OleDbDataAdapter(string query, OleDbConnection connection) : this(new OleDbCommand(query, connection)) { }

        public OleDbDataAdapter(OleDbCommand command)
        {
            adapter = new NpgsqlDataAdapter(command.Command);
        }

        public int Fill(DataSet dataSet) => adapter.Fill(dataSet);
    }
}
