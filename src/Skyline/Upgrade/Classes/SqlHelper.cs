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
                    foreach (XmlNode nodeconnectiondtring in xmlConnectionString)
                    {
                        foreach (XmlNode childnodeconnectionstring in nodeconnectiondtring.ChildNodes)
                        {
                            string connectionstring = childnodeconnectionstring.OuterXml;
                            // The match depends on name being the first attribute and
                            // connectionString the second, written exactly this way.
                            if(connectionstring.StartsWith("<add name=\""+database+"\" connectionString"))
                            {
                                node = childnodeconnectionstring;
                                break;
                            }
                        }
                    }
                }
                // Assumes the second attribute is connectionString; if no node was found, the
                // exception is logged and the object is returned unchanged.
                string connectionString = node.Attributes[1].Value;
                sqlDatabase.ConnectionString = connectionString;
                var splitConnectionString = connectionString.Split(';');
                // Defaults to SQL authentication unless an Integrated Security entry is found.
                sqlDatabase.Authentication = "SQL";
                foreach (var s in splitConnectionString)
                {
                    // A value containing '=' is cut at its first '=', and an entry with no '='
                    // throws on attribute[1].
                    var attribute = s.Split('=');
                    // Prefix matching means "Data Source" sets the server and "Initial Catalog"
                    // sets the database name.
                    if (attribute[0].ToLower().StartsWith("data"))
                    {
                        sqlDatabase.Server = attribute[1];
                    }
                    if (attribute[0].ToLower().StartsWith("initial"))
                    {
                        sqlDatabase.DatabaseName = attribute[1];
                    }
                    if (attribute[0].ToLower().StartsWith("user"))
                    {
                        sqlDatabase.Username = attribute[1];
                    }
                    if (attribute[0].ToLower().StartsWith("password"))
                    {
                        sqlDatabase.Password = attribute[1];
                    }
                    if (attribute[0].ToLower().StartsWith("integrated security"))
                    {
                        sqlDatabase.Authentication = attribute[1];
                        // Any Integrated Security entry, whatever its value, marks the connection
                        // as Windows authentication.
                        sqlDatabase.Authentication = "Windows";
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
            // Treats ".", names starting with this machine's name, and names starting with "local"
            // (such as localhost or (local) without the parenthesis) as local; a null name throws.
            if (serverName.ToLower().StartsWith(".") || serverName.ToLower().StartsWith(Environment.MachineName.ToLower()) || serverName.ToLower().StartsWith("local"))
            {
                return true;
            }
            return false;
        }
    }
}
