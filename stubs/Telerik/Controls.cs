// Stand-in for Telerik UI for WinForms (not the real product): form, label, button, text boxes and check box.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// A Form. ShowDialog called from a thread other than the one owning the application's open
    /// forms runs on that UI thread (Invoke), and Dispose is handed to it (BeginInvoke, since
    /// Application.Exit disposes forms while it holds the open-forms lock the UI thread needs):
    /// under Mono a second thread running a message loop can deadlock the UI thread.
    /// </summary>
    public class RadForm : Form, ISupportInitialize
    {
        public string ThemeName { get; set; }
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>The first visible open form with a handle, other than <paramref name="except"/>.</summary>
        internal static Form UiForm(Form except)
        {
            try
            {
                foreach (Form f in Application.OpenForms)
                    if (f != except && f.IsHandleCreated && !f.IsDisposed && f.Visible) return f;
            }
            catch (InvalidOperationException) { } // the collection changed meanwhile
            return null;
        }

        public new DialogResult ShowDialog()
        {
            Form ui = UiForm(this);
            if (ui != null && ui.InvokeRequired)
                return (DialogResult)ui.Invoke(new Func<DialogResult>(() => base.ShowDialog()));
            return base.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && IsHandleCreated && InvokeRequired)
            {
                try { BeginInvoke(new Action(() => base.Dispose(true))); return; }
                catch (InvalidOperationException) { } // includes ObjectDisposedException
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A label whose Text may be "&lt;html&gt;" markup: Text gives back what was set, the text painted
    /// is the markup without its tags (br and /p break lines, the common entities decoded), wrapped
    /// in the client area inside Padding. AutoSize (on by default) sizes it to the painted text.
    /// </summary>
    public class RadLabel : Control, ISupportInitialize
    {
        public RadLabel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            AutoSize = true;
        }

        public void BeginInit() { }
        public void EndInit() { }

        internal static string Plain(string s)
        {
            if (s == null) return "";
            if (!s.TrimStart().StartsWith("<html>", StringComparison.OrdinalIgnoreCase)) return s;
            s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"<br\s*/?>|</p\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]*>", "");
            s = s.Replace("&nbsp;", "\u00a0").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
            return Regex.Replace(s, " *\n *", "\n").Trim(' ', '\n');
        }

        const TextFormatFlags Flags = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;

        public override Size GetPreferredSize(Size proposed)
        {
            Size t = TextRenderer.MeasureText(Plain(Text), Font, new Size(int.MaxValue, int.MaxValue), Flags);
            return new Size(Math.Max(t.Width, 1) + Padding.Horizontal, Math.Max(t.Height, Font.Height) + Padding.Vertical);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (AutoSize) { Size p = GetPreferredSize(Size.Empty); width = p.Width; height = p.Height; }
            base.SetBoundsCore(x, y, width, height, specified);
        }

        void Fit()
        {
            if (AutoSize) Size = GetPreferredSize(Size.Empty);
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e) { Fit(); base.OnTextChanged(e); }
        protected override void OnFontChanged(EventArgs e) { Fit(); base.OnFontChanged(e); }
        protected override void OnPaddingChanged(EventArgs e) { Fit(); base.OnPaddingChanged(e); }
        protected override void OnAutoSizeChanged(EventArgs e) { Fit(); base.OnAutoSizeChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle r = new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            TextRenderer.DrawText(e.Graphics, Plain(Text), Font, r, ForeColor, Flags);
        }
    }

    public class RadButton : Button, ISupportInitialize
    {
        public string ThemeName { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadTextBox : TextBox, ISupportInitialize
    {
        /// <summary>Placeholder text (kept, not painted).</summary>
        public string NullText { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadTextBoxControl : TextBox, ISupportInitialize
    {
        public bool IsReadOnly { get { return ReadOnly; } set { ReadOnly = value; } }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadCheckBox : CheckBox, ISupportInitialize
    {
        public ToggleState ToggleState
        {
            get { return CheckState == CheckState.Checked ? ToggleState.On : CheckState == CheckState.Indeterminate ? ToggleState.Indeterminate : ToggleState.Off; }
            set { CheckState = value == ToggleState.On ? CheckState.Checked : value == ToggleState.Indeterminate ? CheckState.Indeterminate : CheckState.Unchecked; }
        }
        /// <summary>Kept but not applied: the box stays before its text, which a small check box would clip.</summary>
        public new TextImageRelation TextImageRelation { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
