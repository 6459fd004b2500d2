/*
 * Thin data-access layer over Npgsql. Every public call opens a fresh connection, builds one
 * parameterised command and disposes both before returning, so separate calls never share a
 * connection or a transaction. Query maps result columns onto properties by reflection. Execute
 * returns the affected-row count, and Scalar returns the first value.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace SOLRANEX.DBHelper
{
    /// <summary>
    /// Opens a connection, runs one parameterised statement and maps the columns of each row to the
    /// properties of the same name. Parameters are the properties of <c>args</c>, named @Name; enums go as their numbers.
    /// </summary>
    public static class DataAccess
    {
        public static string ConnectionString
        {
            get
            {
                // The configured "PayLinkDB" connection string is used first, and the PAYLINK_DB
                // environment variable is the fallback. When neither is set, the result is null.
                return ConfigurationManager.ConnectionStrings["PayLinkDB"]?.ConnectionString
                    ?? Environment.GetEnvironmentVariable("PAYLINK_DB");
            }
        }

        public static List<T> Query<T>(string sql, object args = null) where T : new()
        {
            var result = new List<T>();
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                // Columns are matched to properties once per result set, ignoring case. A column
                // with no matching public property gets a null slot and is skipped for every row.
                var properties = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
                    .ToArray();
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < properties.Length; i++)
                    {
                        // A database NULL or a read-only property leaves that property at the
                        // value set by T's constructor.
                        if (properties[i] != null && properties[i].CanWrite && !reader.IsDBNull(i))
                        {
                            properties[i].SetValue(item, ConvertTo(reader.GetValue(i), properties[i].PropertyType));
                        }
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        public static T QueryFirst<T>(string sql, object args = null) where T : new()
        {
            // The whole result is read and only the first row is kept. With no rows, the result is
            // default(T), which is null for a class.
            return Query<T>(sql, args).FirstOrDefault();
        }

        public static int Execute(string sql, object args = null)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                // The affected-row count is what callers such as ShadowBalanceDBHelper.Reserve
                // compare against 1.
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, object args = null)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                // Gives the first column of the first row. Per ADO.NET, it is null when there are
                // no rows, which the "select 1" existence checks rely on.
                return command.ExecuteScalar();
            }
        }

        private static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object args)
        {
            var command = new NpgsqlCommand(sql, connection);
            if (args != null)
            {
                foreach (var property in args.GetType().GetProperties())
                {
                    var value = property.GetValue(args);
                    // Each public property of args becomes a parameter of the same name, matching
                    // @Name in the SQL. Enums go as Int32 and nulls as DBNull.Value.
                    command.Parameters.AddWithValue(property.Name, value is Enum ? Convert.ToInt32(value) : value ?? DBNull.Value);
                }
            }
            return command;
        }

        private static object ConvertTo(object value, Type type)
        {
            // Nullable targets such as int? convert to their underlying type.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            // An array column for a generic property is passed to that type's constructor, so an
            // int[] can fill a List<int>.
            if (value is Array && type.IsGenericType)
            {
                return Activator.CreateInstance(type, value);
            }
            // Values already of the right type pass through. Others go through Convert.ChangeType,
            // for example a bigint (long) column into an int property.
            return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
        }
    }
}
