// Stand-in for SQL Server, which these machines can't have: an ADO.NET provider over SQLite
// (Mono.Data.Sqlite) that reads the page's T-SQL as it is, mapping what SQLite lacks.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Transaction = System.Transactions.Transaction;

namespace SqlServerStandIn
{
    public class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        /// <summary>
        /// Only CreateConnection is overridden, so this factory's other Create methods keep the
        /// base behaviour of returning null, unlike SqlClientFactory.
        /// </summary>
        public override DbConnection CreateConnection() { return new StandInConnection(); }
    }

    public class StandInConnection : DbConnection
    {
        // SQL Server's catalog, as far as the page reads it; pragma_table_info's columns pass
        // through as expressions, since the reader cannot look up their origin
        const string Catalog = @"
CREATE TEMP VIEW sysobjects AS SELECT name AS id, name, 'U' AS xtype FROM main.sqlite_master WHERE type = 'table';
CREATE TEMP VIEW cols AS SELECT o.name AS tab, c.name || '' AS col, c.cid + 1 AS colid,
    lower(c.type) AS type, c.""notnull"" + 0 AS nn, c.pk + 0 AS pk
    FROM sysobjects o, pragma_table_info(o.name) c;
CREATE TEMP VIEW syscolumns AS SELECT tab AS id, col AS name, colid, tab || '.' || col AS xtype, 1 - nn AS isnullable FROM cols;
CREATE TEMP VIEW systypes AS SELECT tab || '.' || col AS xusertype, type AS name FROM cols;
CREATE TEMP VIEW sysindexkeys AS SELECT tab AS id, colid, pk AS keyno FROM cols WHERE pk > 0;
CREATE TEMP VIEW fn_listextendedproperty AS SELECT NULL AS value, NULL AS name, NULL AS objtype, NULL AS objname WHERE 0;";

        // Connections opened in one TransactionScope share one SQLite connection, as SQL Server's
        // pool hands the enlisted one back; a second SQLite connection would wait on its lock
        static readonly Dictionary<Transaction, SqliteConnection> Enlisted = new Dictionary<Transaction, SqliteConnection>();

        SqliteConnection inner = new SqliteConnection();
        Transaction transaction;

        public override string ConnectionString { get { return inner.ConnectionString; } set { inner.ConnectionString = value; } }
        public override string Database { get { return inner.Database; } }
        public override string DataSource { get { return inner.DataSource; } }
        public override string ServerVersion { get { return inner.ServerVersion; } }
        public override ConnectionState State { get { return inner.State; } }
        public override void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
        /// <summary>
        /// Inside a TransactionScope this Close leaves the connection open with State still Open,
        /// whereas SqlConnection reports Closed after Close.
        /// </summary>
        public override void Close() { if (transaction == null) inner.Close(); }

        public override void Open()
        {
            transaction = Transaction.Current;
            if (transaction != null)
                lock (Enlisted)
                    if (Enlisted.ContainsKey(transaction)) { inner = Enlisted[transaction]; return; }
            inner.Open();
            using (SqliteCommand cmd = inner.CreateCommand())
            {
                // Here fn_listextendedproperty is a view with no rows, whereas SQL Server's
                // function returns stored extended properties.
                cmd.CommandText = Catalog;
                cmd.ExecuteNonQuery();
            }
            if (transaction == null) return;
            lock (Enlisted) Enlisted[transaction] = inner;
            SqliteConnection kept = inner;
            Transaction enlisted = transaction;
            transaction.TransactionCompleted += delegate
            {
                lock (Enlisted) Enlisted.Remove(enlisted);
                kept.Close();
            };
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel level) { return inner.BeginTransaction(level); }
        protected override DbCommand CreateDbCommand() { return new StandInCommand(inner.CreateCommand(), this); }

        // Close, not Dispose: Mono.Data.Sqlite's Dispose breaks the commit of a TransactionScope
        // that the connection is enlisted in
        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public class StandInCommand : DbCommand
    {
        // T-SQL → SQLite
        static readonly string[,] Map = {
            { @"\bisnull\(", "ifnull(" },
            { @"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name AS TABLE_NAME FROM sysobjects)" },
            { @"\bfn_listextendedproperty\([^)]*\)", "fn_listextendedproperty" },
            { @"\bconvert\(\w+(\(\d+\))?,", "(" },
            { @"\bCollate \w+_CI_AS\b", "COLLATE NOCASE" },
        };

        readonly SqliteCommand inner;

        public StandInCommand(SqliteCommand inner, DbConnection connection)
        {
            this.inner = inner;
            DbConnection = connection;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// The timeout is stored but never applied, unlike SqlCommand, which stops a command after
        /// it, 30 seconds by default.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (SqliteTransaction)value; } }
        public override void Cancel() { inner.Cancel(); }
        /// <summary>
        /// Does nothing, whereas SqlCommand.Prepare creates a prepared version of the command on
        /// the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }

        // SQLite's text for the SQL; DateTime2, unknown to Mono.Data.Sqlite, bound as a DateTime
        SqliteCommand Ready()
        {
            string sql = CommandText;
            for (int i = 0; i < Map.GetLength(0); i++)
                sql = Regex.Replace(sql, Map[i, 0], Map[i, 1], RegexOptions.IgnoreCase);
            inner.CommandText = sql;
            foreach (SqliteParameter p in inner.Parameters)
                if (p.DbType == DbType.DateTime2) p.DbType = DbType.DateTime;
            return inner;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Ready().ExecuteReader(behavior); }
        public override int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Ready().ExecuteScalar(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
