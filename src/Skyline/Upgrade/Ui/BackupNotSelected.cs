/*
 * Shows a fixed warning dialog whose three info labels start blank and are filled by the caller
 * through the setters once the form is constructed. The two buttons record the answer in static
 * fields, FormMain.Abort and Global.ShowDifferences, so the answer outlives the form. Closing the
 * window with its close box runs neither handler and leaves both fields as they were.
 */
namespace Skyline.Upgrade.Ui
{
    using System;
    using System.Windows.Forms;
    using Telerik.WinControls.UI;
    using Skyline.Upgrade.Classes;

    /// <summary>
    /// Asked before the upgrade starts: the databases it is about to change are named, with the
    /// reminder that this utility does not back them up. Abort sets FormMain.Abort; the check box
    /// decides whether the schema differences are shown before each database is updated.
    /// </summary>
    public class BackupNotSelected : RadForm
    {
        public BackupNotSelected()
        {
            InitializeComponent();
        }

        public void SetSQLserverName(string text)
        {
            UxLabelSqlServer.Text = text;
        }

        public void SetLabelSkyline(string text)
        {
            UxLabelSkyline.Text = text;
        }

        public void SetLabelSkylineMembership(string text)
        {
            UxLabelSkylineMembership.Text = text;
        }

        /// <summary>
        /// Continue must clear Abort explicitly, because the field is static and may still hold
        /// true from an earlier answer.
        /// </summary>
        private void UxButtonContinue_Click(object sender, EventArgs e)
        {
            FormMain.Abort = false;
            // ShowDifferences is written only here, so after Abort it keeps whatever value it held
            // before.
            Global.ShowDifferences = UxCheckBoxShowDifferences.Checked;
            Close();
        }

        private void UxButtonAbort_Click(object sender, EventArgs e)
        {
            FormMain.Abort = true;
            Close();
        }

        #region Windows Form Designer generated code

        private Telerik.WinControls.UI.RadLabel UxLabelWarning;
        private Telerik.WinControls.UI.RadLabel UxLabelSqlServer;
        private Telerik.WinControls.UI.RadLabel UxLabelSkyline;
        private Telerik.WinControls.UI.RadLabel UxLabelSkylineMembership;
        private Telerik.WinControls.UI.RadCheckBox UxCheckBoxShowDifferences;
        private Telerik.WinControls.UI.RadButton UxButtonContinue;
        private Telerik.WinControls.UI.RadButton UxButtonAbort;

        private void InitializeComponent()
        {
            this.UxLabelWarning = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelSqlServer = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelSkyline = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelSkylineMembership = new Telerik.WinControls.UI.RadLabel();
            this.UxCheckBoxShowDifferences = new Telerik.WinControls.UI.RadCheckBox();
            this.UxButtonContinue = new Telerik.WinControls.UI.RadButton();
            this.UxButtonAbort = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // UxLabelWarning
            // 
            this.UxLabelWarning.AutoSize = false;
            this.UxLabelWarning.Location = new System.Drawing.Point(12, 12);
            this.UxLabelWarning.Name = "UxLabelWarning";
            this.UxLabelWarning.Size = new System.Drawing.Size(436, 54);
            this.UxLabelWarning.TabIndex = 0;
            this.UxLabelWarning.Text = "<html><b>The Skyline databases are not backed up by this utility.</b><br>Please make sure both databases have been backed up before you continue.</html>";
            // 
            // UxLabelSqlServer
            // 
            this.UxLabelSqlServer.Location = new System.Drawing.Point(12, 72);
            this.UxLabelSqlServer.Name = "UxLabelSqlServer";
            this.UxLabelSqlServer.Size = new System.Drawing.Size(436, 18);
            this.UxLabelSqlServer.TabIndex = 1;
            // 
            // UxLabelSkyline
            // 
            this.UxLabelSkyline.Location = new System.Drawing.Point(12, 96);
            this.UxLabelSkyline.Name = "UxLabelSkyline";
            this.UxLabelSkyline.Size = new System.Drawing.Size(436, 18);
            this.UxLabelSkyline.TabIndex = 2;
            // 
            // UxLabelSkylineMembership
            // 
            this.UxLabelSkylineMembership.Location = new System.Drawing.Point(12, 120);
            this.UxLabelSkylineMembership.Name = "UxLabelSkylineMembership";
            this.UxLabelSkylineMembership.Size = new System.Drawing.Size(436, 18);
            this.UxLabelSkylineMembership.TabIndex = 3;
            // 
            // UxCheckBoxShowDifferences
            // 
            this.UxCheckBoxShowDifferences.Location = new System.Drawing.Point(12, 150);
            this.UxCheckBoxShowDifferences.Name = "UxCheckBoxShowDifferences";
            this.UxCheckBoxShowDifferences.Size = new System.Drawing.Size(300, 18);
            this.UxCheckBoxShowDifferences.TabIndex = 4;
            this.UxCheckBoxShowDifferences.Text = "Show the database differences before updating";
            // 
            // UxButtonContinue
            // 
            this.UxButtonContinue.Location = new System.Drawing.Point(262, 184);
            this.UxButtonContinue.Name = "UxButtonContinue";
            this.UxButtonContinue.Size = new System.Drawing.Size(90, 24);
            this.UxButtonContinue.TabIndex = 5;
            this.UxButtonContinue.Text = "Continue";
            this.UxButtonContinue.Click += new System.EventHandler(this.UxButtonContinue_Click);
            // 
            // UxButtonAbort
            // 
            this.UxButtonAbort.Location = new System.Drawing.Point(358, 184);
            this.UxButtonAbort.Name = "UxButtonAbort";
            this.UxButtonAbort.Size = new System.Drawing.Size(90, 24);
            this.UxButtonAbort.TabIndex = 6;
            this.UxButtonAbort.Text = "Abort";
            this.UxButtonAbort.Click += new System.EventHandler(this.UxButtonAbort_Click);
            // 
            // BackupNotSelected
            // 
            this.ClientSize = new System.Drawing.Size(460, 220);
            this.Controls.Add(this.UxLabelWarning);
            this.Controls.Add(this.UxLabelSqlServer);
            this.Controls.Add(this.UxLabelSkyline);
            this.Controls.Add(this.UxLabelSkylineMembership);
            this.Controls.Add(this.UxCheckBoxShowDifferences);
            this.Controls.Add(this.UxButtonContinue);
            this.Controls.Add(this.UxButtonAbort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupNotSelected";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Database backup";
            this.ThemeName = "Fluent";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
