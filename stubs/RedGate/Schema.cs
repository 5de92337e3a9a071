// Stand-in for the Red Gate SQL Compare engine (not the real product): the schema model, the
// snapshot file reader and the live-schema reader.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace RedGate.SQLCompare.Engine
{
    internal sealed class ColumnDef
    {
        public string Name;
        public string Type;        // declared type text, e.g. nvarchar(50)
        public bool Nullable;
        public string Definition;  // the whole definition line, e.g. [Key] nvarchar(50) NOT NULL

        public bool SameAs(ColumnDef o)
        {
            return string.Equals(Name, o.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Schema.NormType(Type), Schema.NormType(o.Type), StringComparison.OrdinalIgnoreCase)
                && Nullable == o.Nullable;
        }
    }

    internal sealed class TableDef
    {
        public string Name;
        public readonly List<ColumnDef> Columns = new List<ColumnDef>();
        public string CreateText;

        public ColumnDef Find(string column)
        {
            return Columns.Find(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal sealed class ProcDef
    {
        public string Name;
        public string Text;        // the full CREATE PROCEDURE (or CREATE VIEW) text
    }

    internal static class Schema
    {
        const string Ident = @"(?:\[(?:[^\]]|\]\])+\]|[A-Za-z_@#][\w@#$]*)";
        static readonly string QName = @"(?:" + Ident + @"\s*\.\s*)?(" + Ident + ")";
        static readonly Regex CreateTable = new Regex(@"^CREATE\s+TABLE\s+" + QName + @"\s*\((.*)\)\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex CreateProc = new Regex(@"^CREATE\s+PROC(?:EDURE)?\s+" + QName,
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex CreateView = new Regex(@"^CREATE\s+VIEW\s+" + QName,
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex GoLine = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        static readonly Regex ColumnHead = new Regex(@"^(" + Ident + @")\s+(\[?[A-Za-z_]\w*\]?(?:\s*\([^)]*\))?)",
            RegexOptions.Singleline);
        static readonly Regex NotNull = new Regex(@"\bNOT\s+NULL\b|\bPRIMARY\s+KEY\b", RegexOptions.IgnoreCase);
        static readonly Regex TableConstraint = new Regex(@"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK|INDEX)\b",
            RegexOptions.IgnoreCase);

        public static string Unquote(string ident)
        {
            ident = ident.Trim();
            return ident.StartsWith("[") ? ident.Substring(1, ident.Length - 2).Replace("]]", "]") : ident;
        }

        public static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Every name gets the dbo schema here; SQL Compare keeps each object's own schema.
        /// </summary>
        public static string QualifiedName(string name)
        {
            return "[dbo]." + Quote(name);
        }

        public static string NormType(string type)
        {
            return Regex.Replace(type ?? "", @"[\s\[\]]", "");
        }

        /// <summary>Reads a snapshot file: CREATE TABLE / PROCEDURE / VIEW blocks separated by GO lines.</summary>
        public static void LoadSnapshot(string path, List<TableDef> tables, List<ProcDef> procs, List<ProcDef> views)
        {
            string text = File.ReadAllText(path);
            foreach (string raw in GoLine.Split(text))
            {
                string block = StripLeadingComments(raw);
                if (block.Length == 0) continue;
                Match m = CreateTable.Match(block);
                if (m.Success)
                {
                    var table = new TableDef { Name = Unquote(m.Groups[1].Value), CreateText = block };
                    foreach (string item in SplitTopLevel(Regex.Replace(m.Groups[2].Value, @"--[^\n]*", "")))
                    {
                        string def = Regex.Replace(item.Trim(), @"\s+", " ");
                        if (def.Length == 0 || TableConstraint.IsMatch(def)) continue;
                        Match c = ColumnHead.Match(def);
                        if (!c.Success)
                            throw new InvalidDataException("Snapshot " + path + ": cannot read the column definition '" + def + "' of table " + table.Name);
                        table.Columns.Add(new ColumnDef
                        {
                            Name = Unquote(c.Groups[1].Value),
                            Type = Regex.Replace(c.Groups[2].Value, @"[\s\[\]]", ""),
                            Nullable = !NotNull.IsMatch(def.Substring(c.Length)),
                            Definition = def
                        });
                    }
                    tables.Add(table);
                    continue;
                }
                m = CreateProc.Match(block);
                if (m.Success)
                {
                    procs.Add(new ProcDef { Name = Unquote(m.Groups[1].Value), Text = block });
                    continue;
                }
                m = CreateView.Match(block);
                if (m.Success)
                {
                    views.Add(new ProcDef { Name = Unquote(m.Groups[1].Value), Text = block });
                    continue;
                }
                string head = block.Length > 60 ? block.Substring(0, 60) + "..." : block;
                throw new InvalidDataException("Snapshot " + path + ": not a CREATE TABLE, PROCEDURE or VIEW block: " + head);
            }
        }

        static string StripLeadingComments(string block)
        {
            var lines = new List<string>(block.Replace("\r\n", "\n").Split('\n'));
            while (lines.Count > 0 && (lines[0].Trim().Length == 0 || lines[0].TrimStart().StartsWith("--")))
                lines.RemoveAt(0);
            return string.Join("\n", lines).Trim();
        }

        // Splits a column list at commas outside parentheses, brackets and string literals.
        static List<string> SplitTopLevel(string list)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            int depth = 0;
            char closing = '\0';
            foreach (char ch in list)
            {
                if (closing != '\0') { if (ch == closing) closing = '\0'; }
                else if (ch == '[') closing = ']';
                else if (ch == '\'') closing = '\'';
                else if (ch == '(') depth++;
                else if (ch == ')') depth--;
                else if (ch == ',' && depth == 0) { parts.Add(sb.ToString()); sb.Clear(); continue; }
                sb.Append(ch);
            }
            parts.Add(sb.ToString());
            return parts;
        }

        /// <summary>Reads the tables, stored procedures and views of a live database.</summary>
        public static void LoadLive(SqlConnection conn, List<TableDef> tables, List<ProcDef> procs, List<ProcDef> views)
        {
            var byName = new Dictionary<string, TableDef>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = new SqlCommand("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    string name = Convert.ToString(r[0]);
                    if (!byName.ContainsKey(name)) byName[name] = new TableDef { Name = name };
                }
            using (var cmd = new SqlCommand("SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS ORDER BY TABLE_NAME, ORDINAL_POSITION", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    TableDef table;
                    if (!byName.TryGetValue(Convert.ToString(r[0]), out table)) continue; // a view's columns
                    // Only the type name and nullability are read here; SQL Compare reads the full
                    // column definition, with length, defaults and identity.
                    var col = new ColumnDef
                    {
                        Name = Convert.ToString(r[1]),
                        Type = Convert.ToString(r[2]).Trim(),
                        Nullable = string.Equals(Convert.ToString(r[3]).Trim(), "YES", StringComparison.OrdinalIgnoreCase)
                    };
                    col.Definition = Quote(col.Name) + " " + col.Type + (col.Nullable ? " NULL" : " NOT NULL");
                    table.Columns.Add(col);
                }
            foreach (TableDef t in byName.Values)
            {
                t.CreateText = "CREATE TABLE " + QualifiedName(t.Name) + " (" + string.Join(", ", t.Columns.ConvertAll(c => c.Definition)) + ")";
                tables.Add(t);
            }
            using (var cmd = new SqlCommand("SELECT ROUTINE_NAME, ROUTINE_DEFINITION FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'PROCEDURE'", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    procs.Add(new ProcDef { Name = Convert.ToString(r[0]), Text = Convert.ToString(r[1]).Trim() });
            using (var cmd = new SqlCommand("SELECT TABLE_NAME, VIEW_DEFINITION FROM INFORMATION_SCHEMA.VIEWS", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    views.Add(new ProcDef { Name = Convert.ToString(r[0]), Text = Convert.ToString(r[1]).Trim() });
        }
    }
}
