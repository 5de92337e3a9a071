using System;
using System.Data.SqlClient;
using Skyline.Upgrade.Ui;

namespace Skyline.Upgrade.Classes
{
    class DatabaseHelper
    {
        public enum DbOperation
        {
            LoginFailed,
            DatabaseNotExists,
            DatabaseExists
        }

        /// <summary>
        /// Opens the given connection and looks the database up on its server. A connection that
        /// cannot be opened is reported as a failed login, with the server's message in error.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databaseName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static DbOperation CheckDatabaseExists(SqlConnection connection, string databaseName, out string error)
        {
            error = string.Empty;
            using (connection)
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                    return DbOperation.LoginFailed;
                }
                try
                {
                    using (var command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", connection))
                    {
                        command.Parameters.AddWithValue("@name", databaseName);
                        return Convert.ToInt32(command.ExecuteScalar()) > 0 ? DbOperation.DatabaseExists : DbOperation.DatabaseNotExists;
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    FileHelper.LogErrorMessage(DateTime.Now + " " + ex.Message, FormMain.ErrorPath);
                    return DbOperation.DatabaseNotExists;
                }
            }
        }
    }
}
