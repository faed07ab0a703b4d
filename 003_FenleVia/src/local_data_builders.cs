/*
 * Builds SQLite commands from column dictionaries and brings existing tables up to a schema script
 * by adding the columns they lack. statement turns one dictionary into a parameterised INSERT, or
 * into an UPDATE keyed on id when the dictionary holds an "id" entry, bound to the connection it
 * was given. table_structure_update splits a script of CREATE TABLE IF NOT EXISTS statements into
 * one chunk per table. It reads each table's current column names through local_data.query and
 * runs an ALTER TABLE ADD COLUMN through local_data.execute for every listed column not yet
 * present, so existing columns are never changed or dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace FenleVia
{
    public class statement
    {
        private SqliteConnection connection;

        public statement(SqliteConnection connection)
        {
            this.connection = connection;
        }

        public SqliteCommand generate(Dictionary<string, object> values, string table)
        {
            string command_text = "";
            object id = null;
            string sql;
            if (values.ContainsKey("id"))
            {
                id = values["id"];
                values.Remove("id");
                string update = command_text + "UPDATE " + table + " SET ";
                int count = 0;
                foreach (KeyValuePair<string, object> value in values)
                {
                    if (count > 0)
                    {
                        update += ", ";
                    }
                    update = update + value.Key + " = @" + value.Key;
                    count++;
                }
                sql = update + " WHERE id = @id";
            }
            else
            {
                string insert = command_text + "INSERT INTO " + table + " (";
                int column_count = 0;
                foreach (KeyValuePair<string, object> value in values)
                {
                    if (column_count > 0)
                    {
                        insert += ", ";
                    }
                    insert += value.Key;
                    column_count++;
                }

                // The columns are walked a second time in the same dictionary order, so each
                // placeholder lines up with its column: {a, b} gives "(a, b) VALUES (@a, @b)".
                int value_count = 0;
                string insert_values = insert + ") VALUES (";
                foreach (KeyValuePair<string, object> value in values)
                {
                    if (value_count > 0)
                    {
                        insert_values += ", ";
                    }
                    insert_values = insert_values + "@" + value.Key;
                    value_count++;
                }
                sql = insert_values + ")";
            }

            SqliteCommand command = new SqliteCommand(sql, connection);
            foreach (KeyValuePair<string, object> value in values)
            {
                SqliteParameter parameter = new SqliteParameter(value.Key, value.Value);
                command.Parameters.Add(parameter);
            }
            // id is bound last and only on the update path; it was taken out of values above, so
            // the loop before this does not bind it a second time.
            if (id != null)
            {
                SqliteParameter id_parameter = new SqliteParameter("id", id);
                command.Parameters.Add(id_parameter);
            }
            return command;
        }
    }

    public class table_structure_update
    {
        private local_data local_data;

        public table_structure_update(local_data local_data)
        {
            this.local_data = local_data;
        }

        /// <summary>
        /// Each chunk after the split has the form " name (columns);". The name is everything
        /// before the character ahead of the first '(', so a space must precede the parenthesis: "
        /// shows (id INTEGER, title TEXT);" gives open_index 7 and the name "shows". The column
        /// list runs to the last ");" and is split on commas, and each column's name is its first
        /// space-separated word.
        /// </summary>
        public void set_table_structure(string create_table_command)
        {
            string[] separator = new List<string>() { "CREATE TABLE IF NOT EXISTS" }.ToArray();
            foreach (string table_command in new List<string>(create_table_command.Split(separator, StringSplitOptions.None)))
            {
                if (table_command.Trim().Length > 0)
                {
                    int open_index = table_command.IndexOf('(');
                    string table_name = table_command.Substring(0, open_index - 1).Trim();
                    // The catalogue rows are copied into a temporary table named table_info and
                    // read back as rows with a "name" field; a table that does not exist yet
                    // yields no rows, so every column in its definition is queued for adding.
                    List<Dictionary<string, string>> existing_columns = this.local_data.query("DROP TABLE IF EXISTS table_info; CREATE TEMPORARY TABLE table_info as SELECT * FROM pragma_table_info('" + table_name + "'); SELECT name FROM table_info;");
                    List<string> alterations = new List<string>();
                    string body = table_command.Substring(open_index + 1);
                    string column_list = body.Substring(0, body.LastIndexOf(");")).Trim();

                    foreach (string column in new List<string>(column_list.Split(',')))
                    {
                        string column_definition = column.Trim();
                        string column_name = new List<string>(column_definition.Split(' '))[0].Trim();
                        bool exists = false;
                        foreach (Dictionary<string, string> row in existing_columns)
                        {
                            if (row["name"] == column_name)
                            {
                                exists = true;
                            }
                        }
                        if (!exists)
                        {
                            alterations.Add("ALTER TABLE " + table_name + " ADD COLUMN " + column_definition + ";");
                        }
                    }

                    // Alterations run only after all columns of this table were compared, with one
                    // execute call per missing column.
                    foreach (string alteration in alterations)
                    {
                        this.local_data.execute(alteration, null);
                    }
                }
            }
        }
    }
}
