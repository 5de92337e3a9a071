/*
 * Brings a live SQL Server database into line with a schema snapshot file. The live database is
 * registered, the snapshot is loaded from disk and the two are compared. Table and stored
 * procedure differences are selected and counted in Global.UpdatesRequired, and every difference
 * is recorded with a colour in Global.SkylineDiff. When Global.ShowDifferences is set, a
 * Differences dialog is shown first and Global.DoUpgrade decides whether to go on. The selected
 * differences are then scripted and run against the live database, and the method returns their
 * count, or -1 on rejection or error.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using RedGate.SQLCompare.Engine;
using RedGate.Shared.SQL.ExecutionBlock;
using RedGate.Shared.SQL;
using RedGate.Shared.ComparisonInterfaces;
using System.Collections.Generic;
using System.Drawing;
using Skyline.Upgrade.Ui;


namespace Skyline.Upgrade.Classes
{
    class RedgateHelper
    {
        /// <summary>
        /// Use RedGate to update the database schema from a snapshot file
        /// </summary>
        /// <param name="snapshotPath"></param>
        /// <param name="databaseServer"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="logPath"></param>
        /// <param name="errNum"></param>
        /// <returns></returns>
        public static int UpdateDbFromSnapShot(string snapshotPath, string databaseServer, string database,
            string username, string password, string logPath, out int errNum)
        {
            // Reset at the start so the count and the return value describe only this run.
            Global.UpdatesRequired = 0;
            // errNum marks the step reached; on failure it is shown in the error box and the log,
            // and on success it ends at 0. An exception before step 1 reports -1.
            errNum = -1;

            try
            {
                using (var sourceDatabase = new Database())
                {
                    using (var targetDatabase = new Database())
                    {
                        //SQL properties
                        ConnectionProperties connectionProps = new ConnectionProperties();

                        //Windows authentication
                        connectionProps.IntegratedSecurity = true;
                        connectionProps.DatabaseName = database;
                        connectionProps.ServerName = databaseServer;

                        //SQL authentication
                        if (!string.IsNullOrEmpty(username) || !string.IsNullOrEmpty(password))
                        {
                            connectionProps.UserName = username;
                            connectionProps.Password = password;
                            // Either a user name or a password is enough to switch from Windows to
                            // SQL authentication; the same test picks the executor overload
                            // further down.
                            connectionProps.IntegratedSecurity = false;
                        }

                        errNum = 1;
                        // The same option set is used to register, compare and build the script,
                        // so users, owners and schema authorization are ignored throughout and
                        // object definitions compare case-sensitively.
                        sourceDatabase.Register(connectionProps, Options.Default.Plus(new Options[] { Options.IgnoreUsers, Options.IgnoreOwners, Options.IgnoreSchemaObjectAuthorization, Options.CaseSensitiveObjectDefinition }), null);
                        errNum = 2;
                        targetDatabase.LoadFromDisk(snapshotPath);
                        errNum = 3;
                        var differences = targetDatabase.CompareWith(sourceDatabase, Options.Default.Plus(new Options[] { Options.IgnoreUsers, Options.IgnoreOwners, Options.IgnoreSchemaObjectAuthorization, Options.CaseSensitiveObjectDefinition }));
                        errNum = 4;
                        // The logged count covers every object type, not just the ones that will
                        // be updated.
                        var count = differences.Count();
                        FileHelper.LogErrorMessage(DateTime.Now + " Schema differences: " + count, logPath);

                        // The list is created on first use and then cleared, so it holds only this
                        // run's differences.
                        if (Global.SkylineDiff == null) Global.SkylineDiff = new List<Global.SkylineDbDiff>();
                        Global.SkylineDiff.Clear();
                        foreach (var d in differences)
                        {
                            // Example: two tables that exist on one side only, one changed
                            // procedure and one changed view give UpdatesRequired 3 and four list
                            // entries in red, red, black and grey; the view is not selected.
                            if (d.DatabaseObjectType == ObjectType.Table || d.DatabaseObjectType == ObjectType.StoredProcedure)
                            {
                                d.Selected = true;
                                Global.UpdatesRequired++;
                                // Objects that exist on only one side are red; objects present on
                                // both sides but different are black. Both are counted.
                                if (d.Type != DifferenceType.Different)
                                {
                                    Global.SkylineDiff.Add(new Global.SkylineDbDiff
                                    {
                                        Colour = Color.Red,
                                        TableName = d.Name
                                    });
                                }
                                else
                                {
                                    Global.SkylineDiff.Add(new Global.SkylineDbDiff
                                    {
                                        Colour = Color.Black,
                                        TableName = d.Name
                                    });
                                }
                            }
                            else
                            {
                                // Other object types are deselected so the script leaves them
                                // alone, but they are still listed in grey.
                                d.Selected = false;
                                Global.SkylineDiff.Add(new Global.SkylineDbDiff
                                {
                                    Colour = Color.Gray,
                                    TableName = d.Name
                                });
                            }
                        }
                        // The script is built and run only when at least one table or procedure
                        // differs; otherwise 0 is returned and nothing is executed.
                        errNum = 5;
                        //Create script to update database
                        if (Global.UpdatesRequired > 0)
                        {
                            //If the updates are to be shown...
                            if (Global.ShowDifferences)
                            {
                                // The dialog is modal, so execution waits here; Global.DoUpgrade
                                // is not reset in this method, so the value read is whatever the
                                // dialog or an earlier run set.
                                Differences diff = new Differences();
                                diff.ShowDialog();
                                errNum = 6;
                                //Don't do the updates if they weren't approved
                                if (!Global.DoUpgrade)
                                {
                                    // Rejection returns -1, the same value as a failure.
                                    return -1;
                                }
                            }
                            errNum = 7;
                            Work work = new Work();
                            work.BuildFromDifferences(differences, Options.Default.Plus(new Options[] { Options.IgnoreUsers, Options.IgnoreOwners, Options.IgnoreSchemaObjectAuthorization, Options.CaseSensitiveObjectDefinition }), true);
                            errNum = 8;
                            //Execute script
                            using (var executionBlock = work.ExecutionBlock)
                            {
                                var executor = new BlockExecutor();
                                if (!string.IsNullOrEmpty(username) || !string.IsNullOrEmpty(password))
                                {
                                    executor.ExecuteBlock(executionBlock, databaseServer, database, false, username, password);
                                }
                                else
                                {
                                    executor.ExecuteBlock(executionBlock, databaseServer, database);
                                }
                            }
                        }
                        errNum = 0;
                        return Global.UpdatesRequired;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures show a message box titled with the step number and are logged to
                // FormMain.ErrorPath rather than logPath.
                RadMessageBox.Show(ex.Message, "Error " + errNum, MessageBoxButtons.OK, RadMessageIcon.Error);
                FileHelper.LogErrorMessage("Error " + errNum + ": " + ex.Message, FormMain.ErrorPath);
                return -1;
            }
        }
    }
}
