/*
 * Every call opens its own connection from the LanleRia connection string and disposes it before
 * returning, so no connection or transaction is shared between calls. Command binds the argument
 * objects; Table reads rows, List maps them onto entities, and One, Page and the counting List
 * build on List. Scalar and Insert return a single value.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Xml.Serialization;

namespace LanleRia.DAL
{
    /// <summary>
    /// Runs SQL against the site's SQLite database. Every property of args becomes a parameter
    /// named @PropertyName; rows are mapped onto an entity's properties by column name.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Properties of all the args objects are added in turn; a null property becomes DBNull so
        /// it binds as SQL NULL, and a Guid is bound as its string, which List parses back.
        /// </summary>
        static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
        {
            var command = new SqliteCommand(sql, connection);
            foreach (object arg in args)
            {
                foreach (var property in arg.GetType().GetProperties())
                {
                    object value = property.GetValue(arg);
                    if (value is Guid) value = value.ToString();
                    command.Parameters.AddWithValue("@" + property.Name, value ?? DBNull.Value);
                }
            }
            return command;
        }

        static SqliteConnection Open()
        {
            // A missing "LanleRia" connection string entry throws a NullReferenceException here.
            var connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["LanleRia"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Runs a write: 1 when it changed a row, else 0.</summary>
        public static long Execute(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                // Any number of changed rows gives 1 (a DELETE that removes 3 rows still returns
                // 1), and 0 means nothing matched.
                return command.ExecuteNonQuery() > 0 ? 1 : 0;
            }
        }

        /// <summary>Runs an INSERT and returns the new row's id.</summary>
        public static long Insert(string sql, params object[] args)
        {
            // The SELECT must run in the INSERT's own command, because last_insert_rowid is per
            // connection and every call here opens a new connection.
            return Convert.ToInt64(Scalar(sql + "; SELECT last_insert_rowid();", args));
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                return command.ExecuteScalar();
            }
        }

        public static DataTable Table(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                // Load copies every row before the reader and connection are disposed, so the
                // table stays usable after return.
                table.Load(reader);
                return table;
            }
        }

        public static List<T> List<T>(string sql, params object[] args) where T : new()
        {
            var list = new List<T>();
            foreach (DataRow row in Table(sql, args).Rows)
            {
                var item = new T();
                foreach (DataColumn column in row.Table.Columns)
                {
                    // GetProperty matches the column name exactly, case included. A column with no
                    // matching property, or a NULL value, is skipped, leaving that property at its
                    // default.
                    var property = typeof(T).GetProperty(column.ColumnName);
                    object value = row[column];
                    if (property == null || value is DBNull) continue;
                    // Guid properties are parsed from text; everything else goes through
                    // Convert.ChangeType, so a SQLite integer 1 becomes true for a bool. A value
                    // that cannot convert throws.
                    property.SetValue(item, property.PropertyType == typeof(Guid) ? Guid.Parse(value.ToString()) : Convert.ChangeType(value, property.PropertyType));
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>All rows; count is their number.</summary>
        public static List<T> List<T>(string sql, ref int count, params object[] args) where T : new()
        {
            var list = List<T>(sql, args);
            // The count covers the whole result, since nothing is paged.
            count = list.Count;
            return list;
        }

        /// <summary>The first row, or an empty object; found is 1 when a row was there.</summary>
        public static T One<T>(string sql, out int found, params object[] args) where T : new()
        {
            var list = List<T>(sql, args);
            found = list.Count > 0 ? 1 : 0;
            // On a miss the caller gets new T() with default fields, so found, not null, is what
            // signals the miss.
            return found == 1 ? list[0] : new T();
        }

        /// <summary>One page of "SELECT * FROM ..."; total is the count before paging.</summary>
        public static List<T> Page<T>(string from, string orderBy, int pageNo, int items, ref int total, object args) where T : new()
        {
            // The count uses the same FROM and filter as the page query, so total matches the rows
            // being paged.
            total = Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + from, args));
            string order = orderBy != "" ? " ORDER BY " + orderBy : "";
            // Page 3 with 10 items gives Skip 20, which is rows 21 to 30; a pageNo of 0 or below
            // is treated as page 1. An empty orderBy leaves the order to SQLite.
            return List<T>("SELECT * FROM " + from + order + " LIMIT @Items OFFSET @Skip", args, new { Items = items, Skip = (Math.Max(pageNo, 1) - 1) * items });
        }

        /// <summary>Reads back a list written by Common.CreateXMLForObject.</summary>
        public static List<T> FromXml<T>(string xml)
        {
            // Null or empty XML yields an empty list, so callers can loop without checking first.
            if (string.IsNullOrEmpty(xml)) return new List<T>();
            return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(new StringReader(xml));
        }
    }
}
