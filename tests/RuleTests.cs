/*
 * Fixes the conversion rules for canvas size, path commands, style against attributes, gradient
 * stops and focus, gradients without an id, leftovers between runs, and nested svg. Most cases
 * wrap a snippet in an svg element and look for exact output lines. The checks depend on the
 * four-space indent and on the "\n" line endings that ReadAndDelete produces.
 */
using Xunit;

namespace CanvasChanger.Tests
{
    /// <summary>
    /// The rules the conversion rests on, each case converted through the real window.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The default 10x10 size keeps these cases away from the canvas size fallback.
        /// </summary>
        private static string Html(string svgBody, string svgSize = "width=\"10\" height=\"10\"")
        {
            return WindowDriver.Convert("<svg " + svgSize + ">" + svgBody + "</svg>").Html;
        }

        [Theory]
        [InlineData("50%")]
        [InlineData("0")]
        [InlineData("-3mm")]
        [InlineData("")]
        public void CanvasSizeFallsBackTo900(string size)
        {
            // The expected 1000 is the 900 fallback plus the 100 added to every size in the
            // full-job test.
            Assert.Contains("width=\"1000\" height=\"1000\"></canvas>", Html("", "width=\"" + size + "\" height=\"" + size + "\""));
        }

        /// <summary>
        /// The relative case traced: m10,20 then 5,5 gives 15,25; h10 gives 25,25; v-5 gives 25,20.
        /// c is added to 25,20. For s, the first control point is 28,24 reflected about 30,26,
        /// which is 32,28. For the absolute S, 3,4 reflected about 5,6 is 7,8. After an L, s has no
        /// earlier curve, so its first control point is the current point 30,40.
        /// </summary>
        [Theory]
        [InlineData("M10,20 L30,40 H50 V60 C1,2 3,4 5,6 S7,8 9,10",
            "ctx.moveTo(10,20);", "ctx.lineTo(30,40);", "ctx.lineTo(50,40);", "ctx.lineTo(50,60);",
            "ctx.bezierCurveTo(1,2,3,4,5,6);", "ctx.bezierCurveTo(7,8,7,8,9,10);")]
        [InlineData("m10,20 5,5 h10 v-5 c1,2 3,4 5,6 s7,8 9,10 z",
            "ctx.moveTo(10,20);", "ctx.lineTo(15,25);", "ctx.lineTo(25,25);", "ctx.lineTo(25,20);",
            "ctx.bezierCurveTo(26,22,28,24,30,26);", "ctx.bezierCurveTo(32,28,37,34,39,36);", "ctx.closePath();")]
        [InlineData("M10,10 L20,20", "ctx.moveTo(10,10);", "ctx.lineTo(20,20);")]
        [InlineData("M10,20 L30,40 s1,1 2,2", "ctx.moveTo(10,20);", "ctx.lineTo(30,40);", "ctx.bezierCurveTo(30,40,31,41,32,42);")]
        public void PathCommands(string d, params string[] expected)
        {
            // The closing "\n}" makes sure no command is written before or after the expected
            // ones.
            Assert.Contains("ctx.beginPath();\n    " + string.Join("\n    ", expected) + "\n}", Html("<path d=\"" + d + "\"/>"));
        }

        [Fact]
        public void PathWithoutMoveToIsLoggedAndLeftOut()
        {
            // The svg has an id but no size, and the path has no moveto.
            WindowDriver run = WindowDriver.Convert("<svg id=\"a\"><path d=\"L10,20 30,40\"/><circle cx=\"1\" cy=\"2\" r=\"3\"/></svg>");

            Assert.Empty(run.MessageTitles);
            Assert.Equal("path data にコマンド m または M がありません。", run.Log.Trim());
            // The rejected path leaves only its beginPath, which is followed directly by the
            // circle's.
            Assert.Contains("ctx.beginPath();\n    ctx.beginPath();\n    ctx.arc(1,2,3,", run.Html);
        }

        /// <summary>
        /// A style fill overrides the fill attribute, but the stroke-width attribute (5) wins over
        /// the style's 4. fill:none drops the fill lines. Stroke none drops stroke(), yet lineWidth
        /// is still written. Spaces after colons and semicolons are accepted.
        /// </summary>
        [Theory]
        [InlineData("fill=\"red\" style=\"fill:blue;stroke-width:4\" stroke-width=\"5\"",
            "ctx.fillStyle = \"blue\";", "ctx.fill();", "ctx.lineWidth = \"5\";")]
        [InlineData("style=\"fill:red; stroke:blue; stroke-width:2\"",
            "ctx.fillStyle = \"red\";", "ctx.fill();", "ctx.strokeStyle = \"blue\";", "ctx.lineWidth = \"2\";", "ctx.stroke();")]
        [InlineData("stroke=\"red\" style=\"fill:none;stroke:green\"", "ctx.strokeStyle = \"green\";", "ctx.stroke();")]
        [InlineData("stroke=\"red\" stroke-width=\"2\" style=\"fill: none; stroke: none\"", "ctx.lineWidth = \"2\";")]
        public void StyleAgainstAttributes(string attributes, params string[] expected)
        {
            Assert.Contains("Math.PI*2,false);\n    " + string.Join("\n    ", expected) + "\n}",
                Html("<circle cx=\"1\" cy=\"2\" r=\"3\" " + attributes + "/>"));
        }

        [Fact]
        public void GradientStops()
        {
            string html = Html("<linearGradient id=\"g\" x1=\"0\" y1=\"0\" x2=\"1\" y2=\"0\">" +
                "<stop offset=\"0\" style=\"stop-color:#f00;stop-color:#00f\"/><stop offset=\"1\" style=\"stop-opacity:1; stop-color:#0f0\"/></linearGradient>");

            // When stop-color repeats in one style, the last one wins. stop-opacity is skipped and
            // does not hide the color that follows it.
            Assert.Contains("g.addColorStop(0,\"#00f\");\n    g.addColorStop(1,\"#0f0\");", html);
        }

        [Fact]
        public void RadialGradientFocus()
        {
            WindowDriver run = WindowDriver.Convert("<svg id=\"a\"><radialGradient id=\"r\" cx=\"50\" cy=\"50\" r=\"40\" fx=\"30\" fy=\"40\"/>" +
                "<radialGradient id=\"s\" cx=\"5\" cy=\"6\" r=\"7\" fx=\"bad\"/></svg>");

            // The focus fx,fy becomes the inner circle's centre, with radius 0.
            Assert.Contains("var r = ctx.createRadialGradient(30,40,0,50,50,40);", run.Html);
            // If fx is not a number, the inner centre falls back to cx,cy, and only fx is logged.
            Assert.Contains("var s = ctx.createRadialGradient(5,6,0,5,6,7);", run.Html);
            Assert.Equal("RadialGradient の fx が数値ではありません。fx=bad", run.Log.Trim());
        }

        [Theory]
        [InlineData("linearGradient x1=\"0\" y1=\"0\" x2=\"1\" y2=\"0\"", "linearGradient の id がありません。")]
        [InlineData("radialGradient cx=\"0\" cy=\"0\" r=\"1\"", "RadialGradient の id がありません。")]
        public void GradientWithoutIdIsLoggedAndLeftOut(string gradient, string log)
        {
            // Split(' ')[0] takes the element name to build the closing tag.
            WindowDriver run = WindowDriver.Convert("<svg id=\"a\"><" + gradient + "><stop offset=\"0\" style=\"stop-color:#f00\"/></" + gradient.Split(' ')[0] + "></svg>");

            Assert.Equal(log, run.Log.Trim());
            Assert.DoesNotContain("Gradient(", run.Html);
            Assert.DoesNotContain("addColorStop", run.Html);
        }

        [Fact]
        public void RunLeavesNothingForTheNext()
        {
            // The first svg fails inside its gradient. The second, with no size, must then show
            // neither that gradient nor the first svg's 200x100 size.
            WindowDriver run = WindowDriver.Convert(
                "<svg width=\"200\" height=\"100\"><linearGradient id=\"g\" x1=\"0\" y1=\"0\" x2=\"1\" y2=\"0\"><!DOCTYPE x></linearGradient></svg>",
                "<svg id=\"a\"><rect x=\"1\" y=\"2\" width=\"3\" height=\"4\"/></svg>");

            Assert.Equal(new[] { "変換エラー" }, run.MessageTitles);
            Assert.DoesNotContain("createLinearGradient", run.Html);
            Assert.Contains("width=\"1000\" height=\"1000\"></canvas>", run.Html);
        }

        [Fact]
        public void SvgInsideSvg()
        {
            // An svg nested in another svg is accepted, and its shapes are drawn.
            WindowDriver run = WindowDriver.Convert("<svg><svg><circle cx=\"1\" cy=\"2\" r=\"3\"/></svg></svg>");

            Assert.Empty(run.MessageTitles);
            Assert.Contains("ctx.arc(1,2,3,", run.Html);
        }
    }
}
