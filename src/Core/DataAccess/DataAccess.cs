/*
 * Connects the program to its SQLite database. DataAccessFactory works out the connection string
 * once per process, on the first GetInstance, resolving the file path from the settings and
 * running the schema script; after that it opens a new connection on each call. DataAccess wraps
 * that one connection, and every query, execute, insert and update goes through Command, which
 * binds values by position and enlists any open transaction. Callers own each instance and dispose
 * it, which also disposes an uncommitted transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using Microsoft.Data.Sqlite;

using TrackIt.Core.Configuration;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Hands out connections to the database that the settings name. The first call of the process
    /// applies the shipped schema, which only creates what is missing.
    /// </summary>
    public static class DataAccessFactory
    {
        private const string SchemaFileName = "Purchasing.schema.sql";

        /// <summary>
        /// Lazy runs PrepareDatabase once, on first use, and other threads wait for it; if it
        /// throws, the same exception is rethrown on every later call.
        /// </summary>
        private static readonly Lazy<string> ConnectionString = new Lazy<string>(PrepareDatabase);

        public static DataAccess GetInstance()
        {
            return new DataAccess(ConnectionString.Value);
        }

        private static string PrepareDatabase()
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(
                SettingsFile.GetSection("DataAccess").GetParameter("Database").GetAttribute("ConnectionString").Value);
            // The data source from the settings is turned into a path through
            // SettingsFile.ResolvePath before the string is rebuilt, so every connection opens
            // that resolved file.
            builder.DataSource = SettingsFile.ResolvePath(builder.DataSource);

            using (DataAccess db = new DataAccess(builder.ToString()))
            {
                // The whole schema file goes through one Execute with no values, on a connection
                // that is closed before the string is handed out.
                db.Execute(File.ReadAllText(SettingsFile.ResolvePath(SchemaFileName)));
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// One open connection. Values are bound as parameters named @p0, @p1, ... in the order given.
    /// While a transaction is open every command runs in it.
    /// </summary>
    public class DataAccess : IDisposable
    {
        private readonly SqliteConnection _connection;
        private SqliteTransaction _transaction;

        internal DataAccess(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
            _connection.Open();
        }

        /// <summary>
        /// Each name has its own generator row; it hands out 1, 2, 3 ... and never a number twice.
        /// </summary>
        public int GetNextGeneratedId(DBSession session, string generatorName)
        {
            // The insert creates the generator with LAST_ID 1; if the name already has a row, ON
            // CONFLICT adds 1 instead, and RETURNING gives the value now stored. The first call
            // for a name returns 1, the next returns 2.
            return Convert.ToInt32(Scalar(
                "INSERT INTO ID_GENERATOR (NAME, LAST_ID) VALUES (@p0, 1) " +
                "ON CONFLICT (NAME) DO UPDATE SET LAST_ID = LAST_ID + 1 RETURNING LAST_ID", generatorName));
        }

        /// <summary>
        /// Runs a query and returns its rows as the one table, of the given name, of a DataSet.
        /// With readOnly set the table's columns refuse changes.
        /// </summary>
        public DataSet ExecuteSQLQueryAsDataSet(DBSession session, string sql, string tableName, bool readOnly)
        {
            // The SQL runs with no bound values.
            DataTable table = Query(sql);
            table.TableName = tableName;
            foreach (DataColumn column in table.Columns)
            {
                column.ReadOnly = readOnly;
            }

            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }

        public DataTable Query(string sql, params object[] values)
        {
            DataTable table = new DataTable();
            using (SqliteCommand command = Command(sql, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Each column is typed object, so any value SQLite returns fits whatever its
                    // type in that row.
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    // GetValues fills the array in column order, with DBNull for NULL values.
                    reader.GetValues(row);
                    table.Rows.Add(row);
                }
            }
            return table;
        }

        public int Execute(string sql, params object[] values)
        {
            using (SqliteCommand command = Command(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a row and returns its generated key.
        /// </summary>
        public int Insert(string table, IDictionary<string, object> columns)
        {
            // Placeholders @p0, @p1 ... follow the dictionary's key order, and Values enumerates
            // in that same order, so each value lands on its column. Columns NAME and TYPE give
            // INSERT INTO T (NAME, TYPE) VALUES (@p0, @p1) RETURNING rowid.
            List<string> placeholders = new List<string>();
            for (int i = 0; i < columns.Count; i++)
            {
                placeholders.Add("@p" + i);
            }
            return Convert.ToInt32(Scalar(
                "INSERT INTO " + table + " (" + string.Join(", ", columns.Keys) + ") VALUES (" + string.Join(", ", placeholders) + ") RETURNING rowid",
                new List<object>(columns.Values).ToArray()));
        }

        public void Update(string table, string keyColumn, int key, IDictionary<string, object> columns)
        {
            List<string> assignments = new List<string>();
            // The key takes @p0, so the column values start at @p1: NAME and TYPE give SET NAME =
            // @p1, TYPE = @p2 WHERE key = @p0.
            List<object> values = new List<object> { key };
            foreach (KeyValuePair<string, object> column in columns)
            {
                values.Add(column.Value);
                assignments.Add(column.Key + " = @p" + (assignments.Count + 1));
            }
            Execute("UPDATE " + table + " SET " + string.Join(", ", assignments) + " WHERE " + keyColumn + " = @p0", values.ToArray());
        }

        public void BeginTransaction()
        {
            // From here until Commit, Command attaches this transaction to every command.
            _transaction = _connection.BeginTransaction();
        }

        public void Commit()
        {
            // Needs an earlier BeginTransaction. Clearing the field sends later commands outside
            // any transaction and keeps Dispose from disposing a committed one.
            _transaction.Commit();
            _transaction = null;
        }

        public void Dispose()
        {
            // A transaction still open here is disposed without a commit, which rolls its work
            // back.
            if (_transaction != null)
            {
                _transaction.Dispose();
            }
            _connection.Dispose();
        }

        private object Scalar(string sql, params object[] values)
        {
            using (SqliteCommand command = Command(sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        private SqliteCommand Command(string sql, object[] values)
        {
            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            // This is null when no transaction is open.
            command.Transaction = _transaction;
            for (int i = 0; i < values.Length; i++)
            {
                // A null value is bound as DBNull.Value, which stores SQL NULL.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
