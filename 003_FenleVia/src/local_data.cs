/*
 * local_data holds one SqliteConnection that init opens, so init has to run before any query.
 * query returns rows as string dictionaries, and query_ returns the provider's own values. insert
 * leaves the SQL to statement and reports the row's id, and execute runs any other statement.
 * Arguments arrive as a string dictionary and are bound as @name parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace FenleVia
{
    /// <summary>
    /// SQLite access shared by local_data_instance, statement and table_structure_update.
    /// </summary>
    public class local_data
    {
        protected MainPage page;
        private SqliteConnection connection;

        public void set_page(MainPage page)
        {
            this.page = page;
        }

        /// <summary>
        /// Opens (making it) the database name in folder, creates the tables and adds the columns an
        /// older database lacks.
        /// </summary>
        public void init(string create_tables, string folder, string name)
        {
            // CreateDirectory does nothing when the folder exists. Opening the connection creates
            // the database file if it is missing.
            Directory.CreateDirectory(folder);
            connection = new SqliteConnection("Data Source=" + Path.Combine(folder, name));
            connection.Open();
            // The tables are created before table_structure_update compares their structure with
            // create_tables.
            this.execute(create_tables);
            new table_structure_update(this).set_table_structure(create_tables);
        }

        public SqliteConnection get_connection()
        {
            return connection;
        }

        private SqliteCommand command(string sql, Dictionary<string, string> arguments)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            if (arguments != null)
            {
                foreach (KeyValuePair<string, string> argument in arguments)
                {
                    // Keys are given without "@", so {"id": "3"} binds @id. A null value is bound
                    // as SQL NULL.
                    command.Parameters.AddWithValue("@" + argument.Key, (object)argument.Value ?? DBNull.Value);
                }
            }
            return command;
        }

        /// <summary>
        /// Rows as strings (SQL NULL as null), holding the named fields or every column; a reader
        /// callback reads the rows itself.
        /// </summary>
        public List<Dictionary<string, string>> query(string sql, List<string> fields = null, Dictionary<string, string> arguments = null, Func<SqliteDataReader, bool> reader = null)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            using (SqliteDataReader result = command(sql, arguments).ExecuteReader())
            {
                if (reader != null)
                {
                    // With a callback, the callback does all the reading and its return value is
                    // ignored. fields is also ignored, and the returned list is empty.
                    reader(result);
                    return rows;
                }
                while (result.Read())
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    for (int i = 0; i < result.FieldCount; i++)
                    {
                        string field = result.GetName(i);
                        // Every row gets a dictionary, which is empty when no column is in fields.
                        // Names must match exactly.
                        if (fields == null || fields.Contains(field))
                        {
                            // The invariant culture keeps a REAL 1.5 as "1.5" whatever the locale.
                            row[field] = result.IsDBNull(i) ? null : Convert.ToString(result.GetValue(i), CultureInfo.InvariantCulture);
                        }
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public List<Dictionary<string, object>> query_(string sql)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqliteDataReader result = command(sql, null).ExecuteReader())
            {
                while (result.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < result.FieldCount; i++)
                    {
                        // Values keep the provider's types, and SQL NULL arrives as DBNull.Value
                        // rather than null.
                        row[result.GetName(i)] = result.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// An UPDATE when values holds "id", else an INSERT; returns the row's id, or "-1" when the
        /// statement fails.
        /// </summary>
        public string insert(Dictionary<string, object> values, string table)
        {
            // The id is read before the statement runs and decides whether an UPDATE or an INSERT
            // is built.
            object id = values.ContainsKey("id") ? values["id"] : null;
            try
            {
                new statement(connection).generate(values, table).ExecuteNonQuery();
                if (id != null)
                {
                    // For an UPDATE, the given id is returned without checking that any row
                    // changed.
                    return Convert.ToString(id, CultureInfo.InvariantCulture);
                }
                // last_insert_rowid is read on the same connection, so it gives the row just
                // inserted, for example "12".
                return Convert.ToString(command("SELECT last_insert_rowid()", null).ExecuteScalar(), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // Any failure, whether building or running the statement, is printed and reported
                // as "-1" instead of thrown.
                Console.WriteLine(e.Message);
                return "-1";
            }
        }

        public void execute(string sql, Dictionary<string, string> arguments = null)
        {
            // Unlike insert, a failure here propagates to the caller.
            command(sql, arguments).ExecuteNonQuery();
        }
    }
}
