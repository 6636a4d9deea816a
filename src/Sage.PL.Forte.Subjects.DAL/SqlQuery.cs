/*
 * Gives the module's repositories and services three ways to run SQL (read mapped rows, read one
 * value, execute a statement), each opening its own connection from
 * ConnectionStringSupplier.SAConnectionString and disposing it before returning. Parameters arrive
 * as a flat array of alternating names and values, which CreateCommand turns into SqlParameters
 * with null becoming DBNull. The Get extension reverses that on the way out, turning DBNull into
 * the type's default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Sage.PL.Common.SQL.DAL;

namespace Sage.PL.Forte.Subjects.DAL
{
    /// <summary>
    /// Runs the module's own parameterized SQL on the host's database; parameters are given as name, value pairs.
    /// </summary>
    internal static class SqlQuery
    {
        #region Operations

        /// <summary>
        /// Every row is copied into the list before the connection closes, so callers can enumerate
        /// the result afterwards.
        /// </summary>
        public static List<T> Read<T>(string sql, Func<IDataRecord, T> map, params object[] parameters)
        {
            var rows = new List<T>();
            using (var connection = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                connection.Open();
                using (var reader = CreateCommand(connection, sql, parameters).ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(map(reader));
                }
            }
            return rows;
        }

        public static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                connection.Open();
                var result = CreateCommand(connection, sql, parameters).ExecuteScalar();
                // A NULL column becomes null so callers can use as casts; no row at all also gives
                // null from ExecuteScalar.
                return result is DBNull ? null : result;
            }
        }

        public static int Execute(string sql, params object[] parameters)
        {
            using (var connection = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                connection.Open();
                return CreateCommand(connection, sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary> A column's value, or the type's default for a database NULL. </summary>
        public static T Get<T>(this IDataRecord record, string column)
        {
            var value = record[column];
            // The cast is a direct unbox, so T must match the column's CLR type: an int column
            // read as long throws InvalidCastException; for int? a NULL gives null, for int it
            // gives 0.
            return value is DBNull ? default(T) : (T)value;
        }

        private static SqlCommand CreateCommand(SqlConnection connection, string sql, object[] parameters)
        {
            var command = new SqlCommand(sql, connection);
            // Steps two at a time, so the array must have even length: {"@id", 5} becomes one
            // parameter @id = 5, and a C# null value is replaced by DBNull.Value so it is sent as
            // SQL NULL.
            for (var i = 0; i < parameters.Length; i += 2)
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            return command;
        }

        #endregion
    }
}
