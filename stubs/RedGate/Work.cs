// Stand-in for the Red Gate SQL Compare engine (not the real product): building the synchronisation
// script from the selected differences, and running it.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using RedGate.Shared.ComparisonInterfaces;
using RedGate.Shared.SQL;

namespace RedGate.SQLCompare.Engine
{
    /// <summary>Builds the script that makes the second database of a comparison match the first.</summary>
    public class Work
    {
        RedGate.Shared.SQL.ExecutionBlock.ExecutionBlock block = new RedGate.Shared.SQL.ExecutionBlock.ExecutionBlock(new string[0], true);

        /// <summary>The script built by BuildFromDifferences.</summary>
        public RedGate.Shared.SQL.ExecutionBlock.ExecutionBlock ExecutionBlock
        {
            get { return block; }
        }

        /// <summary>
        /// Scripts the selected items: drop procedures, drop tables, create tables, alter tables,
        /// create procedures.
        /// </summary>
        public void BuildFromDifferences(IEnumerable<Difference> differences, Options options, bool runInTransaction)
        {
            if (differences == null) throw new ArgumentNullException("differences");
            var dropProcs = new List<string>();
            var dropTables = new List<string>();
            var createTables = new List<string>();
            var alterTables = new List<string>();
            var createProcs = new List<string>();
            foreach (Difference d in differences)
            {
                if (!d.Selected) continue;
                if (d.DatabaseObjectType == ObjectType.Table)
                {
                    var t1 = d.ObjectIn1 as TableDef;
                    var t2 = d.ObjectIn2 as TableDef;
                    if (d.Type == DifferenceType.OnlyIn1) createTables.Add(t1.CreateText);
                    else if (d.Type == DifferenceType.OnlyIn2) dropTables.Add("DROP TABLE " + Schema.QualifiedName(t2.Name));
                    else
                    {
                        string table = Schema.QualifiedName(t2.Name);
                        foreach (ColumnDef c in t1.Columns)
                            if (t2.Find(c.Name) == null) alterTables.Add("ALTER TABLE " + table + " ADD " + c.Definition);
                        foreach (ColumnDef c in t2.Columns)
                            if (t1.Find(c.Name) == null) alterTables.Add("ALTER TABLE " + table + " DROP COLUMN " + Schema.Quote(c.Name));
                    }
                }
                else if (d.DatabaseObjectType == ObjectType.StoredProcedure)
                {
                    var p1 = d.ObjectIn1 as ProcDef;
                    var p2 = d.ObjectIn2 as ProcDef;
                    if (p2 != null) dropProcs.Add("DROP PROCEDURE " + Schema.QualifiedName(p2.Name));
                    if (p1 != null) createProcs.Add(p1.Text);
                }
            }
            var all = new List<string>();
            all.AddRange(dropProcs);
            all.AddRange(dropTables);
            all.AddRange(createTables);
            all.AddRange(alterTables);
            all.AddRange(createProcs);
            block = new RedGate.Shared.SQL.ExecutionBlock.ExecutionBlock(all, runInTransaction);
        }
    }
}

namespace RedGate.Shared.SQL.ExecutionBlock
{
    /// <summary>A script: statements each sent as its own batch.</summary>
    public sealed class ExecutionBlock : IDisposable
    {
        readonly List<string> statements;

        internal ExecutionBlock(IEnumerable<string> statements, bool runInTransaction)
        {
            this.statements = new List<string>(statements);
            RunInTransaction = runInTransaction;
        }

        public IList<string> Statements { get { return statements.AsReadOnly(); } }
        public bool RunInTransaction { get; private set; }

        /// <summary>The whole script, batches separated by GO lines.</summary>
        public override string ToString()
        {
            return string.Join(Environment.NewLine + "GO" + Environment.NewLine, statements);
        }

        public void Dispose()
        {
            statements.Clear();
        }
    }

    /// <summary>Runs an ExecutionBlock against a live database.</summary>
    public class BlockExecutor
    {
        /// <summary>Runs the block with Windows (integrated) authentication.</summary>
        public void ExecuteBlock(ExecutionBlock block, string server, string database)
        {
            ExecuteBlock(block, server, database, true, null, null);
        }

        /// <summary>
        /// Runs the block; a block built to run in a transaction runs in one: committed at the end,
        /// rolled back when a statement fails, the error rethrown.
        /// </summary>
        public void ExecuteBlock(ExecutionBlock block, string server, string database, bool integratedSecurity,
            string user, string password)
        {
            if (block == null) throw new ArgumentNullException("block");
            string cs = RedGate.SQLCompare.Engine.Connection.Build(server, database, integratedSecurity, user, password);
            using (var conn = new SqlConnection(cs))
            {
                conn.Open();
                SqlTransaction tx = block.RunInTransaction ? conn.BeginTransaction() : null;
                try
                {
                    foreach (string sql in block.Statements)
                        using (var cmd = new SqlCommand(sql, conn, tx))
                            cmd.ExecuteNonQuery();
                    if (tx != null) tx.Commit();
                }
                catch
                {
                    if (tx != null)
                    {
                        try { tx.Rollback(); } catch (Exception) { }
                    }
                    throw;
                }
                finally
                {
                    if (tx != null) tx.Dispose();
                }
            }
        }
    }
}
