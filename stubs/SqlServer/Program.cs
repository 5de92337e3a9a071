// Stand-in for SQL Server (not the real product): the program. Listens on 127.0.0.1, one thread per
// connection, SQL logins from the command line, one SQLite file per database in the data folder.
//   dotnet SqlServerStandIn.dll --port <n> --data <folder> --login <user>:<password> [--login ...]
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

sealed class Server
{
    public string Data;
    public readonly Dictionary<string, string> Logins = new(StringComparer.OrdinalIgnoreCase);
    public readonly object Lock = new object();
    public static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVERSTANDIN_TRACE") == "1";
    int spid = 50;
    public int NextSpid() => Interlocked.Increment(ref spid);

    /// <summary>The file of a database, names compared case-insensitively; null when there is none.</summary>
    public string FindDb(string name)
    {
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0) return null;
        return Directory.GetFiles(Data, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The databases with their ids: master 1, the others from 5 in name order.</summary>
    public List<(string name, int id)> Databases()
    {
        var names = Directory.GetFiles(Data, "*.db").Select(Path.GetFileNameWithoutExtension)
            .Where(n => !n.Equals("master", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
        var r = new List<(string, int)> { ("master", 1) }; int id = 5;
        foreach (var n in names) r.Add((n, id++));
        return r;
    }

    static int Main(string[] args)
    {
        var srv = new Server(); int port = 0;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string v = args[i + 1];
            switch (args[i])
            {
                case "--port": port = int.Parse(v); break;
                case "--data": srv.Data = Path.GetFullPath(v); break;
                case "--login":
                    int c = v.IndexOf(':');
                    if (c <= 0) return Usage();
                    srv.Logins[v.Substring(0, c)] = v.Substring(c + 1); break;
                default: return Usage();
            }
        }
        if (port <= 0 || srv.Data == null || srv.Logins.Count == 0 || args.Length % 2 != 0) return Usage();
        Directory.CreateDirectory(srv.Data);
        if (srv.FindDb("master") == null) File.WriteAllBytes(Path.Combine(srv.Data, "master.db"), new byte[0]);

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();
        for (;;)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(srv, client).Run()) { IsBackground = true }.Start();
        }
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: dotnet SqlServerStandIn.dll --port <n> --data <folder> --login <user>:<password> [--login <user>:<password> ...]");
        return 2;
    }
}
