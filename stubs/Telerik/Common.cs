// Stand-in for Telerik UI for WinForms (not the real product): shared enums, theme names and the message box.
using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace Telerik.WinControls
{
    public enum ElementVisibility { Visible, Hidden, Collapsed }

    public enum RadMessageIcon { None, Info, Question, Exclamation, Error }

    /// <summary>Themes are names only: nothing is restyled.</summary>
    public static class ThemeResolutionService
    {
        public static string ApplicationThemeName { get; set; }
    }

    /// <summary>
    /// A modal RadForm holding a Label with the message and one real Button per answer ("OK", "Yes",
    /// "No", "Cancel", "Abort", "Retry", "Ignore"), each carrying its DialogResult. Called from a
    /// thread other than the one owning the open forms, it is shown on that UI thread (Invoke) and
    /// the caller waits for the answer.
    /// </summary>
    public static class RadMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            Form ui = RadForm.UiForm(null);
            if (ui != null && ui.InvokeRequired)
                return (DialogResult)ui.Invoke(new Func<DialogResult>(() => ShowHere(text, caption, buttons, icon)));
            return ShowHere(text, caption, buttons, icon);
        }

        static DialogResult ShowHere(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            string[] names;
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: names = new[] { "OK", "Cancel" }; results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.AbortRetryIgnore: names = new[] { "Abort", "Retry", "Ignore" }; results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                case MessageBoxButtons.YesNoCancel: names = new[] { "Yes", "No", "Cancel" }; results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.YesNo: names = new[] { "Yes", "No" }; results = new[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.RetryCancel: names = new[] { "Retry", "Cancel" }; results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                default: names = new[] { "OK" }; results = new[] { DialogResult.OK }; break;
            }
            using (var form = new RadForm())
            {
                form.Text = caption ?? "";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                Icon sys = icon == RadMessageIcon.Info ? SystemIcons.Information : icon == RadMessageIcon.Question ? SystemIcons.Question
                    : icon == RadMessageIcon.Exclamation ? SystemIcons.Exclamation : icon == RadMessageIcon.Error ? SystemIcons.Error : null;
                int left = 16;
                if (sys != null)
                {
                    form.Controls.Add(new PictureBox { Image = sys.ToBitmap(), Location = new Point(16, 16), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.CenterImage });
                    left = 60;
                }
                Size ts = TextRenderer.MeasureText(text ?? "", form.Font, new Size(420, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
                var label = new Label { Text = text ?? "", UseMnemonic = false, Location = new Point(left, 20), Size = new Size(ts.Width + 8, ts.Height + 4) };
                form.Controls.Add(label);
                int top = Math.Max(label.Bottom, 48) + 16;
                int width = Math.Max(left + label.Width + 16, names.Length * 86 + 24);
                int x = width - names.Length * 86 - 4;
                for (int i = 0; i < names.Length; i++)
                {
                    var b = new Button { Text = names[i], DialogResult = results[i], Location = new Point(x + i * 86, top), Size = new Size(78, 26) };
                    form.Controls.Add(b);
                    if (i == 0) form.AcceptButton = b;
                    if (results[i] == DialogResult.Cancel || names.Length == 1) form.CancelButton = b;
                }
                form.ClientSize = new Size(width, top + 40);
                return form.ShowDialog(); // on this thread: the UI one, see Show
            }
        }
    }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On, Indeterminate }
}

namespace Telerik.WinControls.Themes
{
    /// <summary>A theme name only.</summary>
    public class FluentTheme { }
}

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : EventArgs { }
}
