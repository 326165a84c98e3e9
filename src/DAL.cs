using System;
using System.Collections;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace PaymentStatus
{
    /// <summary>
    /// Calls the log database's stored procedures, one connection per call.
    /// </summary>
    public class DAL
    {
        private MySqlCommand createCommand(MySqlConnection connection, string procedure, Hashtable sqlparams)
        {
            MySqlCommand cmd = new MySqlCommand(procedure, connection);
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (DictionaryEntry param in sqlparams)
            {
                cmd.Parameters.AddWithValue(param.Key.ToString(), param.Value);
            }
            return cmd;
        }

        private MySqlConnection openConnection()
        {
            MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["LogDb"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs the procedure and returns the first column of its first row (the new log row's id).
        /// </summary>
        public int execute_sprc_with_return(string procedure, Hashtable sqlparams)
        {
            using (MySqlConnection connection = openConnection())
            {
                return Convert.ToInt32(createCommand(connection, procedure, sqlparams).ExecuteScalar());
            }
        }

        public void execute_sprc(string procedure, Hashtable sqlparams)
        {
            using (MySqlConnection connection = openConnection())
            {
                createCommand(connection, procedure, sqlparams).ExecuteNonQuery();
            }
        }
    }
}
