/*
 * Plays the user on Form1, running it on its own STA thread. For each svg text it writes a temp
 * file, starts a 200 ms timer and clicks the form's only button. While the click waits in the
 * modal file dialog, the timer's Answer types the file name and presses Open or Cancel. Any other
 * window is closed as a message box and its title is noted. After the thread ends, the files
 * behind each non-empty output path are read and deleted. Parallel tests are turned off because
 * runs share the output folder and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CanvasChanger.Tests
{
    /// <summary>
    /// Drives the real window as a user does: clicks its button, answers Mono's file dialog and
    /// closes any message box, noting its title.
    /// </summary>
    internal class WindowDriver
    {
        public string OutputPath = string.Empty;
        public string Html;
        public string Log;
        /// <summary>
        /// Titles of the windows that were not the file dialog, in the order they were closed.
        /// </summary>
        public readonly List<string> MessageTitles = new List<string>();

        /// <summary>
        /// Converts each svg text in turn through one Form1 window, and keeps the last run's output.
        /// </summary>
        public static WindowDriver Convert(params string[] svgs)
        {
            return Run(false, svgs);
        }

        /// <summary>
        /// Clicks the button and cancels the file dialog.
        /// </summary>
        public static WindowDriver Cancel(string svg)
        {
            return Run(true, new[] { svg });
        }

        private static WindowDriver Run(bool cancel, string[] svgs)
        {
            WindowDriver driver = new WindowDriver();
            List<string> outputs = new List<string>();
            OnUiThread(() =>
            {
                using (Form1 form = new Form1())
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    form.Show();
                    foreach (string svg in svgs)
                    {
                        string svgFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".svg");
                        File.WriteAllText(svgFile, svg);
                        // Each svg gets its own handler bound to its own file. The handler is
                        // removed after the click so the next run never answers with a stale path.
                        EventHandler answer = (s, e) => driver.Answer(form, svgFile, cancel);
                        timer.Tick += answer;
                        timer.Start();
                        // PerformClick returns only after the dialog and any message box close.
                        // The modal loop keeps delivering timer ticks in the meantime.
                        form.Controls.OfType<Button>().Single().PerformClick();
                        timer.Stop();
                        timer.Tick -= answer;
                        File.Delete(svgFile);
                        // The output box text is empty when the dialog was cancelled.
                        outputs.Add(form.Controls["richTxtOutputPath"].Text);
                    }
                }
            });
            // Later outputs overwrite Html and Log, so the last non-empty run is kept. Files from
            // earlier runs are still deleted.
            foreach (string output in outputs.Where(o => o.Length > 0))
            {
                driver.Html = ReadAndDelete(output);
                // The log shares the html's time stamp; only its prefix and extension differ.
                driver.Log = ReadAndDelete(output.Replace("canvas_", "svg_verify_").Replace(".html", ".txt"));
            }
            // This is the last run's text even when it is empty, which is what the cancel test
            // checks.
            driver.OutputPath = outputs.Last();
            return driver;
        }

        /// <summary>
        /// Runs body on its own STA thread, and fails if it does not end in time.
        /// </summary>
        public static void OnUiThread(Action body)
        {
            // An exception is caught on the UI thread and rethrown here, so the test fails on its
            // own thread.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try { body(); } catch (Exception ex) { error = ex; }
            });
            // A background thread cannot keep the process alive if the window hangs past the 60
            // second wait.
            thread.IsBackground = true;
            // Windows Forms dialogs require a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the window did not finish");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        private void Answer(Form main, string svgFile, bool cancel)
        {
            // The list is copied first because closing a form changes OpenForms during the loop.
            foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != main).ToList())
            {
                // An editable combo box marks the file dialog's name field. Windows without one
                // are treated as message boxes.
                ComboBox fileName = Descendants(open).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle != ComboBoxStyle.DropDownList);
                if (fileName != null)
                {
                    fileName.Text = svgFile;
                    Descendants(open).OfType<Button>().First(b => b.Text == (cancel ? "Cancel" : "Open")).PerformClick();
                }
                else
                {
                    MessageTitles.Add(open.Text);
                    open.Close();
                }
            }
        }

        /// <summary>
        /// Walks depth first, yielding each parent before its children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child)) yield return grandChild;
            }
        }

        private static string ReadAndDelete(string path)
        {
            if (!File.Exists(path)) return null;
            // Line endings are turned into "\n" so the assertions match on any platform.
            string text = File.ReadAllText(path).Replace("\r\n", "\n");
            File.Delete(path);
            return text;
        }
    }
}
