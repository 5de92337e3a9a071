/*
 * Lists every entry of Global.SkylineDiff by table name in that entry's colour, and reports the
 * decision through the static Global.DoUpgrade. The constructor resets that flag to false and only
 * Upgrade sets it to true, so closing the window any other way counts as a refusal.
 */
namespace Skyline.Upgrade.Ui
{
    using System;
    using System.Windows.Forms;
    using Telerik.WinControls.UI;
    using Skyline.Upgrade.Classes;

    /// <summary>
    /// Lists the schema differences of Global.SkylineDiff in their colours; Upgrade approves the
    /// update (Global.DoUpgrade), Cancel declines it.
    /// </summary>
    public class Differences : RadForm
    {
        public Differences()
        {
            InitializeComponent();
            Global.DoUpgrade = false;
            // Global.SkylineDiff is read only once, here, so it must be filled before the form is
            // created.
            foreach (var diff in Global.SkylineDiff)
            {
                UxListDifferences.Items.Add(new RadListDataItem(diff.TableName) { ForeColor = diff.Colour });
            }
        }

        private void UxButtonUpgrade_Click(object sender, EventArgs e)
        {
            Global.DoUpgrade = true;
            Close();
        }

        private void UxButtonCancel_Click(object sender, EventArgs e)
        {
            Global.DoUpgrade = false;
            Close();
        }

        #region Windows Form Designer generated code

        private Telerik.WinControls.UI.RadLabel UxLabelMessage;
        private Telerik.WinControls.UI.RadListControl UxListDifferences;
        private Telerik.WinControls.UI.RadButton UxButtonUpgrade;
        private Telerik.WinControls.UI.RadButton UxButtonCancel;

        private void InitializeComponent()
        {
            this.UxLabelMessage = new Telerik.WinControls.UI.RadLabel();
            this.UxListDifferences = new Telerik.WinControls.UI.RadListControl();
            this.UxButtonUpgrade = new Telerik.WinControls.UI.RadButton();
            this.UxButtonCancel = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // UxLabelMessage
            // 
            this.UxLabelMessage.AutoSize = false;
            this.UxLabelMessage.Location = new System.Drawing.Point(12, 12);
            this.UxLabelMessage.Name = "UxLabelMessage";
            this.UxLabelMessage.Size = new System.Drawing.Size(396, 36);
            this.UxLabelMessage.TabIndex = 0;
            this.UxLabelMessage.Text = "<html>Objects in <span style=\"color: red\">red</span> are added or removed, in black changed; objects in gray are left as they are.</html>";
            // 
            // UxListDifferences
            // 
            this.UxListDifferences.ItemHeight = 20;
            this.UxListDifferences.Location = new System.Drawing.Point(12, 54);
            this.UxListDifferences.Name = "UxListDifferences";
            this.UxListDifferences.Size = new System.Drawing.Size(396, 260);
            this.UxListDifferences.TabIndex = 1;
            // 
            // UxButtonUpgrade
            // 
            this.UxButtonUpgrade.Location = new System.Drawing.Point(222, 324);
            this.UxButtonUpgrade.Name = "UxButtonUpgrade";
            this.UxButtonUpgrade.Size = new System.Drawing.Size(90, 24);
            this.UxButtonUpgrade.TabIndex = 2;
            this.UxButtonUpgrade.Text = "Upgrade";
            this.UxButtonUpgrade.Click += new System.EventHandler(this.UxButtonUpgrade_Click);
            // 
            // UxButtonCancel
            // 
            this.UxButtonCancel.Location = new System.Drawing.Point(318, 324);
            this.UxButtonCancel.Name = "UxButtonCancel";
            this.UxButtonCancel.Size = new System.Drawing.Size(90, 24);
            this.UxButtonCancel.TabIndex = 3;
            this.UxButtonCancel.Text = "Cancel";
            this.UxButtonCancel.Click += new System.EventHandler(this.UxButtonCancel_Click);
            // 
            // Differences
            // 
            this.ClientSize = new System.Drawing.Size(420, 360);
            this.Controls.Add(this.UxLabelMessage);
            this.Controls.Add(this.UxListDifferences);
            this.Controls.Add(this.UxButtonUpgrade);
            this.Controls.Add(this.UxButtonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Differences";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Database differences";
            this.ThemeName = "Fluent";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
