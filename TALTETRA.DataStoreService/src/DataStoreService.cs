using System;
using System.Data.Common;
using MySqlConnector;

namespace TALTETRA.DataStoreService
{
    /// <summary>
    /// One open connection to the database the connection string names; closed by Dispose.
    /// </summary>
    public class DataStoreService : IDisposable
    {
        private readonly MySqlConnection _connection;

        private DataStoreService(string connectionString)
        {
            _connection = new MySqlConnection(connectionString);
            _connection.Open();
        }

        public static DataStoreService Create(string connectionString)
        {
            return new DataStoreService(connectionString);
        }

        /// <summary>
        /// The reader stays open on this connection until the caller disposes it or this service.
        /// </summary>
        public DbDataReader Select(string sql)
        {
            return new MySqlCommand(sql, _connection).ExecuteReader();
        }

        /// <summary>
        /// Returns the identity of the row added, or -1 when the statement fails.
        /// </summary>
        public int Insert(string sql)
        {
            try
            {
                using var command = new MySqlCommand(sql, _connection);
                command.ExecuteNonQuery();
                return (int)command.LastInsertedId;
            }
            catch (MySqlException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the number of rows changed.
        /// </summary>
        public int Update(string sql)
        {
            using var command = new MySqlCommand(sql, _connection);
            return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
