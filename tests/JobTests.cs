/*
 * Whole-program jobs run through the real window: launching Main, converting a full SVG, logging a
 * value that is not a number, reporting a DOCTYPE error, and cancelling. Each conversion test
 * hands svg text to WindowDriver, which clicks the button and answers the file dialog. The tests
 * then check the written HTML, the verify log, the output path and the titles of any message boxes
 * that appeared.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CanvasChanger.Tests
{
    /// <summary>
    /// One test a job, each through the real window.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Main runs its own message loop and does not return until the form closes. A timer is
        /// started first so that it can find the form, record its title and its sorted control
        /// names, and then close it.
        /// </summary>
        [Fact]
        public void MainOpensTheWindow()
        {
            string title = null;
            string[] controls = null;
            WindowDriver.OnUiThread(() =>
            {
                Timer timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    Form1 form = Application.OpenForms.OfType<Form1>().FirstOrDefault();
                    // The first tick may come before Application.Run has opened the form, so the
                    // timer keeps running until the form appears.
                    if (form == null) return;
                    timer.Stop();
                    title = form.Text;
                    controls = form.Controls.Cast<Control>().Select(c => c.Name).OrderBy(n => n).ToArray();
                    form.Close();
                };
                timer.Start();
                // Program and Main are not public, so they are reached through reflection. Invoke
                // blocks here until the timer closes the form.
                typeof(Form1).Assembly.GetType("CanvasChanger.Program")
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            });
            Assert.Equal("CanvasChanger from SVG", title);
            Assert.Equal(new[] { "btnExec", "label1", "lblExplain", "richTxtOutputPath" }, controls);
        }

        [Fact]
        public void ConvertsEveryShapeAndAGradientFill()
        {
            // The expected canvas is each svg size plus 100. A width of 200 gives 300, and 100mm
            // counted at 72 per inch (100 / 25.4 * 72 = 283.46) gives 383.46. The gradient id g-1
            // is expected as the script variable g_1, and the rect at 10,20 with size 30x40 has
            // its far corner at 40,60.
            WindowDriver run = WindowDriver.Convert(
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"200\" height=\"100mm\">" +
                "<linearGradient id=\"g-1\" x1=\"0\" y1=\"0\" x2=\"100\" y2=\"0\">" +
                "<stop offset=\"0\" style=\"stop-color:#ff0000\"/><stop offset=\"1\" style=\"stop-color:#0000ff\"/></linearGradient>" +
                "<rect x=\"10\" y=\"20\" width=\"30\" height=\"40\" fill=\"url(#g-1)\" stroke=\"black\" stroke-width=\"2\"/>" +
                "<circle cx=\"50\" cy=\"60\" r=\"5\"/>" +
                "<ellipse cx=\"70\" cy=\"80\" rx=\"9\" ry=\"4\"/>" +
                "<polygon points=\"1,2 3,4 5,6\"/>" +
                "<polyline points=\"7,8 9,10\"/>" +
                "<line x1=\"11\" y1=\"12\" x2=\"13\" y2=\"14\"/>" +
                "<path d=\"M15,16 L17,18 Z\"/>" +
                "</svg>");

            Assert.Empty(run.MessageTitles);
            // The file name is canvas_ followed by 17 digits, inside the CanvasChangerOutput
            // folder.
            Assert.Matches(@"CanvasChangerOutput.canvas_\d{17}\.html$", run.OutputPath);
            // Null means no svg_verify_ text file was written, because ReadAndDelete returns null
            // for a missing file.
            Assert.Null(run.Log);
            foreach (string line in new[] {
                "var g_1 = ctx.createLinearGradient(0,0,100,0);",
                "g_1.addColorStop(0,\"#ff0000\");",
                "g_1.addColorStop(1,\"#0000ff\");",
                "ctx.moveTo(10,20);", "ctx.lineTo(40,60);", "ctx.fillStyle = g_1;", "ctx.strokeStyle = \"black\";", "ctx.lineWidth = \"2\";",
                "ctx.arc(50,60,5,0,Math.PI*2,false);",
                "var xVal1 = 70 + Math.cos(0) * 9;",
                "ctx.moveTo(1,2);", "ctx.lineTo(5,6);",
                "ctx.moveTo(7,8);", "ctx.lineTo(9,10);",
                "ctx.moveTo(11,12);", "ctx.lineTo(13,14);",
                "ctx.moveTo(15,16);", "ctx.lineTo(17,18);",
                "<canvas id=\"canvas1\" width=\"300\" height=\"383.46\"></canvas>" })
            {
                Assert.Contains(line, run.Html);
            }
        }

        [Fact]
        public void ValueThatIsNotANumberIsLoggedAndWrittenAsZero()
        {
            WindowDriver run = WindowDriver.Convert("<svg width=\"10\" height=\"10\"><circle cx=\"1\" cy=\"abc\" r=\"3\"/></svg>");

            // The cy value that is not a number is drawn as 0, and a line naming the element, the
            // attribute and the raw text is logged.
            Assert.Contains("ctx.arc(1,0,3,0,Math.PI*2,false);", run.Html);
            Assert.Equal("circle の cy が数値ではありません。cy=abc", run.Log.Trim());
        }

        [Fact]
        public void DoctypeShowsConversionErrorAndKeepsWhatWasRead()
        {
            // The DOCTYPE comes after the circle, so the expected error box appears only after the
            // circle has already been read and converted.
            WindowDriver run = WindowDriver.Convert("<svg width=\"10\" height=\"10\"><circle cx=\"1\" cy=\"2\" r=\"3\"/><!DOCTYPE svg></svg>");

            Assert.Equal(new[] { "変換エラー" }, run.MessageTitles);
            Assert.Contains("ctx.arc(1,2,3,0,Math.PI*2,false);", run.Html);
        }

        [Fact]
        public void CancelWritesNothing()
        {
            // Counting the files before and after shows that a cancelled run adds no file to the
            // output folder.
            string output = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "CanvasChangerOutput");
            int before = Directory.Exists(output) ? Directory.GetFiles(output).Length : 0;

            WindowDriver run = WindowDriver.Cancel("<svg/>");

            Assert.Equal(string.Empty, run.OutputPath);
            Assert.Equal(before, Directory.Exists(output) ? Directory.GetFiles(output).Length : 0);
        }
    }
}
