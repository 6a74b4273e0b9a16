using Xunit;

namespace CanvasChanger.Tests
{
    /// <summary>
    /// The rules the conversion rests on, each case converted through the real window.
    /// </summary>
    public class RuleTests
    {
        private static string Lines(params string[] lines)
        {
            return string.Join("\n", lines);
        }

        private static string Html(string svgBody, string svgSize = "width=\"10\" height=\"10\"")
        {
            return WindowDriver.Convert("<svg " + svgSize + ">" + svgBody + "</svg>").Html.Replace("\r\n", "\n");
        }

        [Theory]
        [InlineData("50%")]
        [InlineData("0")]
        [InlineData("-3mm")]
        public void CanvasSizeFallsBackTo900(string size)
        {
            Assert.Contains("width=\"1000\" height=\"1000\"></canvas>", Html("", "width=\"" + size + "\" height=\"" + size + "\""));
        }

        [Theory]
        [InlineData("M10,20 L30,40 H50 V60 C1,2 3,4 5,6 S7,8 9,10",
            "ctx.moveTo(10,20);", "ctx.lineTo(30,40);", "ctx.lineTo(50,40);", "ctx.lineTo(50,60);",
            "ctx.bezierCurveTo(1,2,3,4,5,6);", "ctx.bezierCurveTo(7,8,7,8,9,10);", "ctx.stroke();")]
        [InlineData("m10,20 5,5 h10 v-5 c1,2 3,4 5,6 s7,8 9,10 z",
            "ctx.moveTo(10,20);", "ctx.lineTo(15,25);", "ctx.lineTo(25,25);", "ctx.lineTo(25,20);",
            "ctx.bezierCurveTo(26,22,28,24,30,26);", "ctx.bezierCurveTo(32,28,37,34,39,36);", "ctx.closePath();", "ctx.stroke();")]
        public void PathCommands(string d, params string[] expected)
        {
            Assert.Contains("ctx.beginPath();\n    " + string.Join("\n    ", expected) + "\n}", Html("<path d=\"" + d + "\"/>"));
        }

        [Theory]
        [InlineData("fill=\"red\" style=\"fill:blue;stroke-width:4\" stroke-width=\"5\"",
            "ctx.fillStyle = \"blue\";", "ctx.fill();", "ctx.lineWidth = \"5\";")]
        [InlineData("stroke=\"red\" style=\"fill:none;stroke:green\"", "ctx.strokeStyle = \"green\";")]
        public void StyleAgainstAttributes(string attributes, params string[] expected)
        {
            Assert.Contains("Math.PI*2,false);\n    " + string.Join("\n    ", expected) + "\n    ctx.stroke();",
                Html("<circle cx=\"1\" cy=\"2\" r=\"3\" " + attributes + "/>"));
        }
    }
}
