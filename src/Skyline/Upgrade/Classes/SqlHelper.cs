using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Skyline.Upgrade.Ui;

namespace Skyline.Upgrade.Classes
{
    class SqlDatabase
    {
        public string Server;
        public string DatabaseName;
        public string Username;
        public string Password;
        public string ConnectionString;
        public string Authentication;
    }

    class SqlHelper
    {
        /// <summary>
        /// Get the SQL database login details from the website connection string
        /// </summary>
        /// <param name="database"></param>
        /// <param name="website"></param>
        /// <param name="sqlDatabase"></param>
        /// <returns></returns>
        public static SqlDatabase GetDatabaseLoginDetails(string database, WebSite website, SqlDatabase sqlDatabase)
        {
            try
            {
                XmlNode node;
                XmlDataDocument document = new XmlDataDocument();
                document.Load(website.Path + @"\web.config");
                // This XPath is relative to the document node, so it only matches when
                // connectionStrings is the root element; otherwise the scan below is used.
                node = document.SelectSingleNode("connectionStrings/add[@name='" + database + "']");
                if (node == null)
                {
                    XmlNodeList xmlConnectionString = document.GetElementsByTagName("connectionStrings");
                    foreach (XmlNode connectionStringsNode in xmlConnectionString)
                    {
                        foreach (XmlNode childNode in connectionStringsNode.ChildNodes)
                        {
                            // The entry is matched on its name attribute, wherever that stands.
                            if (childNode.Attributes?["name"]?.Value == database)
                            {
                                node = childNode;
                                break;
                            }
                        }
                    }
                }
                // If no node was found, the exception is logged and the object is returned unchanged.
                string connectionString = node.Attributes["connectionString"].Value;
                sqlDatabase.ConnectionString = connectionString;
                var splitConnectionString = connectionString.Split(';');
                // Defaults to SQL authentication unless an Integrated Security entry is found.
                sqlDatabase.Authentication = "SQL";
                foreach (var s in splitConnectionString)
                {
                    // The value is everything after the first '=', and an entry with no '='
                    // throws on attribute[1].
                    var attribute = s.Split(new[] { '=' }, 2);
                    var key = attribute[0].Trim().ToLower();
                    // Prefix matching means "Data Source" sets the server and "Initial Catalog"
                    // sets the database name; the keywords' aliases are matched whole.
                    if ((key.StartsWith("data") && key != "database") || key == "server" || key == "address" || key == "addr" || key == "network address")
                    {
                        sqlDatabase.Server = attribute[1];
                    }
                    if (key.StartsWith("initial") || key == "database")
                    {
                        sqlDatabase.DatabaseName = attribute[1];
                    }
                    if (key.StartsWith("user") || key == "uid")
                    {
                        sqlDatabase.Username = attribute[1];
                    }
                    if (key.StartsWith("password") || key == "pwd")
                    {
                        sqlDatabase.Password = attribute[1];
                    }
                    if (key.StartsWith("integrated security") || key == "trusted_connection")
                    {
                        // Only a true, yes or sspi value marks the connection as Windows
                        // authentication.
                        var value = attribute[1].Trim().ToLower();
                        sqlDatabase.Authentication = (value == "true" || value == "yes" || value == "sspi") ? "Windows" : "SQL";
                    }
                }
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(ex.Message, FormMain.ErrorPath);
            }
            return sqlDatabase;
        }

        /// <summary>
        /// Get the size of a SQL database
        /// </summary>
        /// <param name="sqlDatabase"></param>
        /// <returns></returns>
        public static string GetDatabaseSize(SqlDatabase sqlDatabase)
        {
            string databaseSize = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(sqlDatabase.ConnectionString))
                {
                    using (SqlCommand command = new SqlCommand("sp_spaceused", conn))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        conn.Open();
                        SqlDataReader rdr = command.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            // sp_spaceused with no arguments gives the database totals in its
                            // first result set; the last row read wins.
                            while (rdr.Read())
                            {
                                databaseSize = rdr["database_size"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(ex.Message, FormMain.ErrorPath);
            }
            // Returns an empty string if the query fails or returns no rows.
            return databaseSize;
        }

        /// <summary>
        /// Run an SQL command
        /// </summary>
        /// <param name="sqlDatabase"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool RunSqlCommand(SqlDatabase sqlDatabase, string sql)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(sqlDatabase.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand(sql, conn))
                    {
                        // The SQL text runs exactly as passed, with no parameters.
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                FileHelper.LogErrorMessage(ex.Message, FormMain.ErrorPath);
                return false;
            }
        }

        /// <summary>
        /// Check is the SQL is running locally
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public static bool IsSqlLocal(string serverName)
        {
            // Treats ".", "(local)", this machine's name, and names starting with "local" (such as
            // localhost) as local, before any instance name or port; a null name throws.
            var host = serverName.ToLower().Split('\\', ',')[0];
            if (host == "." || host == "(local)" || host == Environment.MachineName.ToLower() || host.StartsWith("local"))
            {
                return true;
            }
            return false;
        }
    }
}
