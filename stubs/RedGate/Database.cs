// Stand-in for the Red Gate SQL Compare engine (not the real product): a database schema read from a
// live server or a snapshot file, the comparison options and the comparison itself.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using RedGate.Shared.ComparisonInterfaces;
using RedGate.Shared.SQL;

namespace RedGate.SQLCompare.Engine
{
    /// <summary>Where and how to reach a live database.</summary>
    public class ConnectionProperties
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IntegratedSecurity { get; set; }

        internal string ConnectionString
        {
            get { return Connection.Build(ServerName, DatabaseName, IntegratedSecurity, UserName, Password); }
        }
    }

    internal static class Connection
    {
        public static string Build(string server, string database, bool integrated, string user, string password)
        {
            var b = new SqlConnectionStringBuilder { DataSource = server ?? "", InitialCatalog = database ?? "" };
            if (integrated) b.IntegratedSecurity = true;
            else { b.UserID = user ?? ""; b.Password = password ?? ""; }
            return b.ConnectionString;
        }
    }

    /// <summary>A set of comparison options; combine with Plus.</summary>
    public sealed class Options
    {
        readonly int flags;
        Options(int flags) { this.flags = flags; }

        public static readonly Options IgnoreUsers = new Options(1);
        public static readonly Options IgnoreOwners = new Options(2);
        public static readonly Options IgnoreSchemaObjectAuthorization = new Options(4);
        public static readonly Options CaseSensitiveObjectDefinition = new Options(8);
        public static readonly Options Default = new Options(0);

        /// <summary>This set together with every option given.</summary>
        public Options Plus(params Options[] others)
        {
            int f = flags;
            if (others != null) foreach (Options o in others) if (o != null) f |= o.flags;
            return new Options(f);
        }

        /// <summary>Whether every option of <paramref name="option"/> is in this set.</summary>
        public bool Contains(Options option)
        {
            return option != null && (flags & option.flags) == option.flags;
        }
    }

    /// <summary>One object that is only in one database or defined differently in the two.</summary>
    public class Difference
    {
        /// <summary>The object's name as [dbo].[Name].</summary>
        public string Name { get; internal set; }
        public ObjectType DatabaseObjectType { get; internal set; }
        public DifferenceType Type { get; internal set; }
        /// <summary>Whether Work.BuildFromDifferences scripts this item.</summary>
        public bool Selected { get; set; }

        internal object ObjectIn1;   // TableDef or ProcDef of the first database, or null
        internal object ObjectIn2;   // of the second database, or null

        public override string ToString() { return Type + " " + DatabaseObjectType + " " + Name; }
    }

    /// <summary>A database schema (tables, stored procedures and views), from a live server or a snapshot file.</summary>
    public class Database : IDisposable
    {
        internal readonly List<TableDef> Tables = new List<TableDef>();
        internal readonly List<ProcDef> Procedures = new List<ProcDef>();
        internal readonly List<ProcDef> Views = new List<ProcDef>();

        /// <summary>Reads the schema of the live database; a failed login throws the server's SqlException.</summary>
        public void Register(ConnectionProperties connectionProperties, Options options, object statusCallback)
        {
            if (connectionProperties == null) throw new ArgumentNullException("connectionProperties");
            Clear();
            using (var conn = new SqlConnection(connectionProperties.ConnectionString))
            {
                conn.Open();
                Schema.LoadLive(conn, Tables, Procedures, Views);
            }
        }

        /// <summary>Reads a snapshot file (CREATE TABLE / CREATE PROCEDURE blocks separated by GO lines).</summary>
        public void LoadFromDisk(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            // Windows-style separators from the caller work on other systems too.
            if (!File.Exists(path) && Path.DirectorySeparatorChar != '\\' && File.Exists(path.Replace('\\', '/')))
                path = path.Replace('\\', '/');
            if (!File.Exists(path)) throw new FileNotFoundException("Snapshot file not found: " + path, path);
            Clear();
            Schema.LoadSnapshot(path, Tables, Procedures, Views);
        }

        /// <summary>
        /// Compares this database (1) with another (2): one item per object only in one of them or
        /// defined differently; equal objects are left out.
        /// </summary>
        public List<Difference> CompareWith(Database other, Options options)
        {
            if (other == null) throw new ArgumentNullException("other");
            bool caseSensitive = options != null && options.Contains(Options.CaseSensitiveObjectDefinition);
            var result = new List<Difference>();
            Pair(Tables, other.Tables, t => t.Name, ObjectType.Table, (a, b) => TablesEqual(a, b), result);
            Func<ProcDef, ProcDef, bool> sameText = (a, b) => string.Equals(NormText(a.Text), NormText(b.Text),
                caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            Pair(Procedures, other.Procedures, p => p.Name, ObjectType.StoredProcedure, sameText, result);
            Pair(Views, other.Views, v => v.Name, ObjectType.View, sameText, result);
            return result;
        }

        static void Pair<T>(List<T> list1, List<T> list2, Func<T, string> name, ObjectType kind,
            Func<T, T, bool> equal, List<Difference> result) where T : class
        {
            var in2 = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            foreach (T o in list2) in2[name(o)] = o;
            var names = new SortedDictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            foreach (T o in list1) names[name(o)] = o;
            foreach (T o in list2) if (!names.ContainsKey(name(o))) names[name(o)] = null;
            foreach (var entry in names)
            {
                T a = entry.Value, b;
                in2.TryGetValue(entry.Key, out b);
                DifferenceType type;
                if (a == null) type = DifferenceType.OnlyIn2;
                else if (b == null) type = DifferenceType.OnlyIn1;
                else if (equal(a, b)) continue;
                else type = DifferenceType.Different;
                result.Add(new Difference
                {
                    Name = Schema.QualifiedName(name(a ?? b)),
                    DatabaseObjectType = kind,
                    Type = type,
                    ObjectIn1 = a,
                    ObjectIn2 = b
                });
            }
        }

        static bool TablesEqual(TableDef a, TableDef b)
        {
            if (a.Columns.Count != b.Columns.Count) return false;
            // Column order is not compared: ALTER TABLE ADD can only append.
            foreach (ColumnDef c in a.Columns)
            {
                ColumnDef other = b.Find(c.Name);
                if (other == null || !c.SameAs(other)) return false;
            }
            return true;
        }

        static string NormText(string text)
        {
            return Regex.Replace((text ?? "").Trim(), @"\s+", " ");
        }

        void Clear()
        {
            Tables.Clear();
            Procedures.Clear();
            Views.Clear();
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
