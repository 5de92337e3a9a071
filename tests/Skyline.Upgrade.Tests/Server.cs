using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Skyline.Upgrade.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer), started on a free local port with a data folder
    /// of its own and one SQL login.
    /// </summary>
    class Server : IDisposable
    {
        public const string User = "skyline";
        public const string Password = "Secret1";
        public readonly string Instance;
        public readonly string DataFolder = Disk.NewFolder();
        private readonly Process _process;

        public Server()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Instance = "127.0.0.1," + port;

            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Skyline.Upgrade.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            _process = Process.Start(new ProcessStartInfo("dotnet",
                "\"" + Path.Combine(root, "stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll") + "\" --port " + port +
                " --data \"" + DataFolder + "\" --login " + User + ":" + Password)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            while (!(_process.StandardOutput.ReadLine() ?? "listening (exited)").StartsWith("listening"))
            {
            }
        }

        public string ConnectionString(string database, string password = Password)
        {
            return "Data Source=" + Instance + ";Initial Catalog=" + database + ";User ID=" + User + ";Password=" + password;
        }

        /// <summary>Runs sql with its values bound as @p0, @p1, ...</summary>
        public void Execute(string database, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            using (var command = new SqlCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public object Scalar(string database, string sql)
        {
            using (var connection = new SqlConnection(ConnectionString(database)))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>Skyline with its Configuration table and LastUpgradeDate row, and SkylineMembership.</summary>
        public void CreateSkylineDatabases(bool membership = true)
        {
            Execute("master", "CREATE DATABASE [Skyline]");
            Execute("Skyline", "CREATE TABLE [dbo].[Configuration] ([ConfigurationId] uniqueidentifier NOT NULL PRIMARY KEY, [Key] nvarchar(50) NOT NULL, [Value] nvarchar(max) NULL, [PortalId] uniqueidentifier NULL, [DataType] nvarchar(50) NULL, [AvailableValues] nvarchar(max) NULL, [HostCanView] bit NOT NULL, [PortalCanView] bit NOT NULL)");
            Execute("Skyline", "INSERT INTO [dbo].[Configuration] ([ConfigurationId], [Key], [Value], [HostCanView], [PortalCanView]) VALUES (@p0, @p1, @p2, 1, 0)", Guid.NewGuid(), "LastUpgradeDate", "2020 January 01");
            if (membership)
                Execute("master", "CREATE DATABASE [SkylineMembership]");
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
        }
    }
}
