/*
 * Pre-fills the user name from FormMain.SQLusername. On Login, which is also the accept button, it
 * writes both boxes back to the static FormMain fields before closing. Closing the window with its
 * close box writes nothing, so the earlier credentials stay in place.
 */
namespace Skyline.Upgrade.Ui
{
    using System;
    using System.Windows.Forms;
    using Telerik.WinControls.UI;

    /// <summary>
    /// Asks again for the SQL login when the schema update could not log in; the upgrade retries
    /// with FormMain.SQLusername and FormMain.SQLpassword.
    /// </summary>
    public class SqlLogin : RadForm
    {
        public SqlLogin()
        {
            InitializeComponent();
            // The password box is left empty; only the name is carried over.
            UxSqlUsername.Text = FormMain.SQLusername;
        }

        private void UxButtonOk_Click(object sender, EventArgs e)
        {
            FormMain.SQLusername = UxSqlUsername.Text;
            // The password is stored exactly as typed, even when empty; nothing here checks it.
            FormMain.SQLpassword = UxSqlPassword.Text;
            Close();
        }

        #region Windows Form Designer generated code

        private Telerik.WinControls.UI.RadLabel UxLabelMessage;
        private Telerik.WinControls.UI.RadLabel UxLabelSqlUsername;
        private Telerik.WinControls.UI.RadLabel UxLabelSqlPassword;
        private Telerik.WinControls.UI.RadTextBox UxSqlUsername;
        private Telerik.WinControls.UI.RadTextBox UxSqlPassword;
        private Telerik.WinControls.UI.RadButton UxButtonOk;

        private void InitializeComponent()
        {
            this.UxLabelMessage = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelSqlUsername = new Telerik.WinControls.UI.RadLabel();
            this.UxLabelSqlPassword = new Telerik.WinControls.UI.RadLabel();
            this.UxSqlUsername = new Telerik.WinControls.UI.RadTextBox();
            this.UxSqlPassword = new Telerik.WinControls.UI.RadTextBox();
            this.UxButtonOk = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // UxLabelMessage
            // 
            this.UxLabelMessage.Location = new System.Drawing.Point(12, 12);
            this.UxLabelMessage.Name = "UxLabelMessage";
            this.UxLabelMessage.Size = new System.Drawing.Size(296, 18);
            this.UxLabelMessage.TabIndex = 0;
            this.UxLabelMessage.Text = "Please enter the SQL Server login";
            // 
            // UxLabelSqlUsername
            // 
            this.UxLabelSqlUsername.Location = new System.Drawing.Point(12, 45);
            this.UxLabelSqlUsername.Name = "UxLabelSqlUsername";
            this.UxLabelSqlUsername.Size = new System.Drawing.Size(79, 18);
            this.UxLabelSqlUsername.TabIndex = 1;
            this.UxLabelSqlUsername.Text = "SQL Username";
            // 
            // UxLabelSqlPassword
            // 
            this.UxLabelSqlPassword.Location = new System.Drawing.Point(12, 78);
            this.UxLabelSqlPassword.Name = "UxLabelSqlPassword";
            this.UxLabelSqlPassword.Size = new System.Drawing.Size(76, 18);
            this.UxLabelSqlPassword.TabIndex = 2;
            this.UxLabelSqlPassword.Text = "SQL Password";
            // 
            // UxSqlUsername
            // 
            this.UxSqlUsername.Location = new System.Drawing.Point(108, 42);
            this.UxSqlUsername.Name = "UxSqlUsername";
            this.UxSqlUsername.Size = new System.Drawing.Size(200, 24);
            this.UxSqlUsername.TabIndex = 3;
            // 
            // UxSqlPassword
            // 
            this.UxSqlPassword.Location = new System.Drawing.Point(108, 75);
            this.UxSqlPassword.Name = "UxSqlPassword";
            this.UxSqlPassword.PasswordChar = '*';
            this.UxSqlPassword.Size = new System.Drawing.Size(200, 24);
            this.UxSqlPassword.TabIndex = 4;
            // 
            // UxButtonOk
            // 
            this.UxButtonOk.Location = new System.Drawing.Point(218, 112);
            this.UxButtonOk.Name = "UxButtonOk";
            this.UxButtonOk.Size = new System.Drawing.Size(90, 24);
            this.UxButtonOk.TabIndex = 5;
            this.UxButtonOk.Text = "Login";
            this.UxButtonOk.Click += new System.EventHandler(this.UxButtonOk_Click);
            // 
            // SqlLogin
            // 
            this.AcceptButton = this.UxButtonOk;
            this.ClientSize = new System.Drawing.Size(320, 148);
            this.Controls.Add(this.UxLabelMessage);
            this.Controls.Add(this.UxLabelSqlUsername);
            this.Controls.Add(this.UxLabelSqlPassword);
            this.Controls.Add(this.UxSqlUsername);
            this.Controls.Add(this.UxSqlPassword);
            this.Controls.Add(this.UxButtonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SqlLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SQL Server login";
            this.ThemeName = "Fluent";
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
