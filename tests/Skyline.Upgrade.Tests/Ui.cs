using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Skyline.Upgrade.Ui;
using Telerik.WinControls.UI;

[assembly: Xunit.CollectionBehavior(Xunit.CollectionBehavior.CollectionPerAssembly)]

namespace Skyline.Upgrade.Tests
{
    /// <summary>
    /// Drives FormMain as a user would, on a thread of its own: clicks its buttons, answers the
    /// folder browsers with the folders queued, and answers every other dialog (message boxes and
    /// the program's own dialogs) with the button Reply names, recording the text each showed.
    /// </summary>
    class Ui
    {
        public FormMain Form;
        public readonly List<string> Messages = new List<string>();
        public readonly Queue<string> Folders = new Queue<string>();
        public Func<Form, string> Reply = dialog => null;
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        private static readonly System.Collections.Concurrent.BlockingCollection<Action> Jobs = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>
        /// Every session runs on one long-lived UI thread, as the program's forms all do: Mono's
        /// WinForms synchronization context stays with the thread that first made it.
        /// </summary>
        static Ui()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var job in Jobs.GetConsumingEnumerable())
                    job();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action<Ui> body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Jobs.Add(() =>
            {
                var ui = new Ui();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => ui.AnswerDialogs();
                timer.Start();
                try
                {
                    ui.Form = new FormMain();
                    ui.Form.Show();
                    ui.Pump(() => false, 300);
                    body(ui);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    timer.Stop();
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        form.Dispose();
                    done.Set();
                }
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Find<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public RadWizard Wizard
        {
            get { return Find<RadWizard>("radWizard1"); }
        }

        public IEnumerable<string> Tasks
        {
            get { return Find<RadListControl>("lbOutput").Items.Select(i => i.Text).ToList(); }
        }

        /// <summary>The second page, where every try begins: the PIN page before it stays in force.</summary>
        public void BehindPin()
        {
            Wizard.SelectedPage = Wizard.Pages[1];
            Pump(() => false, 100);
        }

        public void Click(string button)
        {
            Find<Button>(button).PerformClick();
            Pump(() => false, 100);
        }

        public string Message(string contains)
        {
            lock (Messages)
                return Messages.LastOrDefault(m => m.Contains(contains));
        }

        public bool Pump(Func<bool> until, int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (until())
                    return true;
                Thread.Sleep(20);
            }
            return until();
        }

        private void AnswerDialogs()
        {
            foreach (var dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                if (dialog is FormMain || !dialog.Visible || !_answered.Add(dialog))
                    continue;
                dialog.BeginInvoke((Action)(() => Answer(dialog)));
            }
        }

        private void Answer(Form dialog)
        {
            try
            {
                AnswerDialog(dialog);
            }
            catch (Exception ex)
            {
                lock (Messages)
                    Messages.Add("Could not answer " + dialog.Text + ": " + ex);
            }
        }

        private void AnswerDialog(Form dialog)
        {
            var owner = dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
            if (owner != null && owner.GetValue(dialog) is FolderBrowserDialog browser)
            {
                browser.SelectedPath = Folders.Dequeue();
                dialog.DialogResult = DialogResult.OK;
                return;
            }
            var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            lock (Messages)
                Messages.Add(dialog.Text + "\n" + (text != null ? (string)text.GetValue(dialog) : string.Join("\n", All(dialog).Where(c => c is System.Windows.Forms.Label || c is RadLabel).Select(c => c.Text))));
            var reply = Reply(dialog);
            var buttons = All(dialog).OfType<Button>().ToList();
            (buttons.FirstOrDefault(b => b.Text.Replace("&", "") == reply) ?? buttons.First()).PerformClick();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in All(c))
                    yield return child;
            }
        }
    }

    /// <summary>Folders and files the tests work in, made afresh for each test.</summary>
    static class Disk
    {
        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "skyline-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A Skyline site folder: bin with the library at the given version and a web.config.</summary>
        public static string NewSite(string version, string skylineConnection, string membershipConnection)
        {
            var site = NewFolder();
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            if (version != null)
            {
                var name = new AssemblyName("Zalrivex.Skyline.Library") { Version = new Version(version) };
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.Combine(site, "bin"));
                assembly.DefineDynamicModule("Zalrivex.Skyline.Library.dll", "Zalrivex.Skyline.Library.dll");
                assembly.Save("Zalrivex.Skyline.Library.dll");
            }
            File.WriteAllText(Path.Combine(site, "web.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <connectionStrings>
    <add name=""Skyline"" connectionString=""" + skylineConnection + @""" providerName=""System.Data.SqlClient"" />
    <add name=""SkylineMembership"" connectionString=""" + membershipConnection + @""" providerName=""System.Data.SqlClient"" />
  </connectionStrings>
  <appSettings>
    <add key=""SiteName"" value=""Old site"" />
    <add key=""SmtpServer"" value=""mail.old.example"" />
  </appSettings>
  <system.web>
    <authentication mode=""Forms"" />
    <membership defaultProvider=""OldProvider"" />
  </system.web>
</configuration>");
            return site;
        }
    }
}
