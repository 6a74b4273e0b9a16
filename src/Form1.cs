/*
 * Converts an SVG file picked by the user into an HTML page whose script redraws the shapes on a
 * canvas. The button handler opens a file dialog, and GetSvgStream cuts the text down to the outer
 * svg element. An XmlTextReader then walks the element nodes and hands each one to a Change
 * method, which appends script lines to _outputMiddle and problem messages to _svgVerify. Gradient
 * definitions are held in _tmpGradientVal until FixGradient flushes them at the next element that
 * is not a stop. OutputFile wraps the middle part between OutputTop and OutputBottom, writes a
 * time-stamped html file beside the executable, and writes a separate verify text file when
 * messages exist. The handler's finally block then resets every shared field for the next run.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CanvasChanger
{
    /// <summary>
    /// 変換用svgファイルから、html(Canvas向け)を出力するクラス
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// Attribute names that the Change methods match in their switch statements; they are const
        /// so they can serve as case labels.
        /// </summary>
        private class SvgAttribute
        {
            public const string WIDTH       = "width";
            public const string HEIGHT      = "height";
            public const string FILL        = "fill";
            public const string STROKE      = "stroke";
            public const string STROKE_WIDTH= "stroke-width";
            public const string STYLE       = "style";
        }

        /// <summary>
        /// Complete script lines, already indented by four spaces like IDT, and appended with
        /// AppendLine.
        /// </summary>
        private class CanvasMethod
        {
            public const string BEGIN_PATH  = "    ctx.beginPath();";
            public const string CLOSE_PATH  = "    ctx.closePath();";
            public const string STROKE      = "    ctx.stroke();";
        }

        /// <summary>
        /// Holds finished script fragments rather than raw attribute values. A null fragment
        /// appends nothing to a StringBuilder, and a null Stroke also means no stroke() call is
        /// emitted.
        /// </summary>
        private class CanvasStyle
        {
            public string Fill { get; set; }
            public string Stroke { get; set; }
            public string StrokeWidth { get; set; }
        }

        /// <summary>
        /// Records which gradient definition is open; with None, stop elements are skipped and
        /// FixGradient has nothing to flush.
        /// </summary>
        private enum Gradient
        {
            None,
            LinearGradient,
            RadialGradient
        }

        #region 定数
        /// <summary>
        /// Shared by the getElementById call in OutputTop and the canvas element in OutputBottom,
        /// so both must use this same value.
        /// </summary>
        private const string CANVAS_ID = "canvas1";
        /// <summary>
        /// Folder created next to the executable; every html and verify file is written there.
        /// </summary>
        private const string OUTPUT_FOLDER_NAME = "CanvasChangerOutput";
        /// <summary>
        /// One level of indent for generated script lines; the ellipse loop body uses it twice.
        /// </summary>
        private const string IDT = "    ";
        /// <summary>
        /// Used when an svg width is missing, not a number, or not positive; GetSvgSize then adds
        /// 100, so the canvas becomes 1000 wide.
        /// </summary>
        private const double CANVAS_DEFAULT_WIDTH = 900.0;
        private const double CANVAS_DEFAULT_HEIGHT = 900.0;
        #endregion

        #region プライベートフィールド
        /// <summary>
        /// The default size until an svg element sets it. If the file has no width, the canvas is
        /// written with the default width, 900 plus 100.
        /// </summary>
        private double _svgWidth = CANVAS_DEFAULT_WIDTH + 100.0;
        /// <summary>
        /// Follows the same default-plus-100 rule as _svgWidth.
        /// </summary>
        private double _svgHeight = CANVAS_DEFAULT_HEIGHT + 100.0;
        /// <summary>
        /// Rebuilt from scratch on every read of OutputTop, so the initial null is never used.
        /// </summary>
        private StringBuilder _outputTop = null;
        private StringBuilder _outputBottom = null;
        /// <summary>
        /// The body of the generated draw() function, in document order: shape paths plus gradient
        /// definitions flushed by FixGradient.
        /// </summary>
        private StringBuilder _outputMiddle = new StringBuilder();
        /// <summary>
        /// Collects one line per problem found while converting; OutputFile writes it to a file
        /// only when it is not empty.
        /// </summary>
        private StringBuilder _svgVerify = new StringBuilder();
        /// <summary>
        /// Set by ChangeLinearGradient or ChangeRadialGradient, cleared by FixGradient, and also
        /// cleared when the gradient has no id.
        /// </summary>
        private Gradient _gradient = Gradient.None;
        /// <summary>
        /// Script variable name of the open gradient. It is built with ToScriptIdentifier, as are
        /// fill values of the form url(#id), so a shape's fill matches the gradient's variable
        /// name.
        /// </summary>
        private string _tmpGradientId = string.Empty;
        /// <summary>
        /// Gradient script held back until FixGradient appends it to _outputMiddle, so the
        /// createGradient line and all its addColorStop lines stay together.
        /// </summary>
        private StringBuilder _tmpGradientVal = new StringBuilder();
        /// <summary>
        /// Numbers the xVal, yVal and i variables of each ellipse so that several ellipses in one
        /// draw() function get distinct names; the first ellipse uses 1.
        /// </summary>
        private int _ellipseCount = 0;
        #endregion

        #region プロパティ
        /// <summary>
        /// Each read returns a new builder containing the page start and an open draw() function.
        /// The function is closed by the first line of OutputBottom, so the _outputMiddle lines
        /// land inside it.
        /// </summary>
        private StringBuilder OutputTop
        {
            get
            {
                _outputTop = new StringBuilder();
                _outputTop.AppendLine("<html>");
                _outputTop.AppendLine("<title></title>");
                _outputTop.AppendLine("<head>");
                _outputTop.AppendLine("<script type=\"text/javascript\">");
                _outputTop.AppendLine("onload = function() {");
                _outputTop.AppendLine("    draw();");
                _outputTop.AppendLine("};");
                _outputTop.AppendLine("");
                _outputTop.AppendLine("function draw() {");
                _outputTop.AppendLine("    var canvas = document.getElementById(\"" + CANVAS_ID + "\");");
                // When the canvas element or its getContext is missing, draw() returns before any
                // shape script runs.
                _outputTop.AppendLine("    if (!canvas || !canvas.getContext) {");
                _outputTop.AppendLine("        return false;");
                _outputTop.AppendLine("    }");
                _outputTop.AppendLine("    var ctx = canvas.getContext(\"2d\");");
                return _outputTop;
            }
        }

        /// <summary>
        /// Read by OutputFile only after parsing, so the canvas width and height written here are
        /// the values GetSvgSize set, or the defaults plus 100 when no size was found.
        /// </summary>
        private StringBuilder OutputBottom
        {
            get
            {
                _outputBottom = new StringBuilder();
                _outputBottom.AppendLine("}");
                _outputBottom.AppendLine("</script>");
                _outputBottom.AppendLine("</head>");
                _outputBottom.AppendLine("<body>");
                _outputBottom.AppendLine("    <canvas id=\"" + CANVAS_ID + "\" width=\"" + this._svgWidth + "\" height=\"" + this._svgHeight + "\"></canvas>");
                _outputBottom.AppendLine("</body>");
                _outputBottom.AppendLine("</html>");
                return _outputBottom;
            }
        }
        #endregion

        public Form1()
        {
            InitializeComponent();
        }

        #region ■イベント
        /// <summary>
        /// Runs one whole conversion: pick a file, parse it into script, write the output, then
        /// reset state. Parse errors and write errors are reported in separate message boxes, and a
        /// parse error does not stop the file from being written.
        /// </summary>
        private void btnExec_Click(object sender, EventArgs e)
        {
            // Clears the output path and restores the label so a previous run's result is not
            // shown while this run is in progress.
            richTxtOutputPath.Text = string.Empty;
            lblExplain.Text = "変換されたhtmlファイルが以下のディレクトリに出力されます。";
            string svgFile = string.Empty;    //取込ファイル

            // 取込ファイルの選択ダイアログ設定
            this.openFileDialog.FileName = string.Empty;
            // The second filter entry lets any file be chosen; GetSvgStream still requires "<svg"
            // somewhere in the text.
            this.openFileDialog.Filter = "SVG (*.svg)|*.svg|すべてのファイル (*.*)|*.*";

            // 取込ファイルの選択ダイアログ表示
            DialogResult ret = this.openFileDialog.ShowDialog();
            // When the dialog is cancelled, the method returns before anything is parsed, written
            // or reset.
            if (ret == DialogResult.OK)
            {
                svgFile = openFileDialog.FileName;
            }
            else
            {
                return;
            }

            // Declared outside the try so the finally block can close the reader even when its
            // construction or a Read throws.
            XmlTextReader svgReader = null;
            try
            {
                // SVG変換
                svgReader = new XmlTextReader(GetSvgStream(svgFile));
                // A DOCTYPE reaching the reader makes Read throw, which lands in the catch below.
                // GetSvgStream has already removed everything before "<svg", so a DOCTYPE at the
                // top of the file never gets this far.
                svgReader.DtdProcessing = DtdProcessing.Prohibit;
                while (svgReader.Read())
                {
                    // Only start and empty elements are handled; end tags, text and comments are
                    // skipped, so a gradient stays open across its closing tag until the next
                    // element arrives.
                    if (svgReader.NodeType == XmlNodeType.Element)
                    {
                        // ■直前までのグラデーション
                        if (svgReader.LocalName != "stop") FixGradient();

                        // The match uses LocalName, so a namespace prefix does not matter.
                        // Elements such as g or defs fall to default, and their attributes,
                        // including fill or stroke, are not passed on to their children.
                        switch (svgReader.LocalName)
                        {
                            case "svg":
                                // Every svg element found, nested ones included, overwrites the
                                // canvas size, so the last one in the document wins.
                                GetSvgSize(svgReader);
                                break;
                            case "linearGradient":
                                ChangeLinearGradient(svgReader);
                                break;
                            case "radialGradient":
                                ChangeRadialGradient(svgReader);
                                break;
                            case "stop":
                                // The current mode is passed in so that a stop with no open
                                // gradient, or under a gradient without an id, is skipped.
                                ChangeGradientStop(svgReader, _gradient);
                                break;
                            case "rect":
                                ChangeRect(svgReader);
                                break;
                            case "circle":
                                ChangeCircle(svgReader);
                                break;
                            case "ellipse":
                                ChangeEllipse(svgReader);
                                break;
                            case "polygon":
                                ChangePolygonPolyline(svgReader, true);
                                break;
                            case "polyline":
                                ChangePolygonPolyline(svgReader, false);
                                break;
                            case "line":
                                ChangeLine(svgReader);
                                break;
                            case "path":
                                ChangePath(svgReader);
                                break;
                            default:
                                break;
                        }

                    }
                }
                // ■最後にもグラデーション確認しておく
                FixGradient();
            }
            catch (Exception ex)
            {
                // The message is shown and the method goes on to OutputFile, so whatever script
                // was collected before the error is still written.
                MessageBox.Show(ex.Message, "変換エラー");
            }
            finally
            {
                if (svgReader != null) svgReader.Close();
            }

            // SVG変換したhtmlファイル出力
            try
            {
                // Runs even after a parse error; see the catch above.
                OutputFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ファイル出力エラー");
            }
            finally
            {
                // The parse buffers are reset here, after output, whether or not writing failed.
                // The size and an open gradient are reset too, so nothing is left for the next run.
                _outputMiddle = new StringBuilder();
                _svgVerify = new StringBuilder();
                _ellipseCount = 0;
                _svgWidth = CANVAS_DEFAULT_WIDTH + 100.0;
                _svgHeight = CANVAS_DEFAULT_HEIGHT + 100.0;
                _gradient = Gradient.None;
                _tmpGradientId = string.Empty;
                _tmpGradientVal = new StringBuilder();
            }
        }

        /// <summary>
        /// Reads the width and height attributes. Example: width="300" gives 400; width="210mm"
        /// gives 210 × 2.8346 = 595.266, plus 100, which is 695.266. A value such as "100%" or
        /// "50px" does not parse and falls back to 900, giving 1000.
        /// </summary>
        private void GetSvgSize(XmlTextReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case SvgAttribute.WIDTH:
                        double width = CANVAS_DEFAULT_WIDTH;
                        if (!double.TryParse(reader.Value, out width))
                        {
                            // Only a trailing "mm" is converted; any other unit takes the default.
                            if (reader.Value.EndsWith("mm") && double.TryParse(reader.Value.Replace("mm", string.Empty), out width))
                            {
                                // 2.8346 はmmからポイントへの換算
                                width = width * 2.8346;
                            }
                            else
                            {
                                width = CANVAS_DEFAULT_WIDTH;
                            }
                        }
                        // Zero or negative sizes are replaced by the default before the margin is
                        // added.
                        _svgWidth = (width <= 0.0) ? CANVAS_DEFAULT_WIDTH : width;

                        // ↓canvasの枠線が設定できないため、canvasをちょっと大きめに設定。
                        _svgWidth = _svgWidth + 100.0;
                        break;
                    case SvgAttribute.HEIGHT:
                        double height = CANVAS_DEFAULT_HEIGHT;
                        if (!double.TryParse(reader.Value, out height))
                        {
                            if (reader.Value.EndsWith("mm") && double.TryParse(reader.Value.Replace("mm", string.Empty), out height))
                            {
                                // 2.8346 はmmからポイントへの換算
                                height = height * 2.8346;
                            }
                            else
                            {
                                height = CANVAS_DEFAULT_HEIGHT;
                            }
                        }
                        _svgHeight = (height <= 0.0) ? CANVAS_DEFAULT_HEIGHT : height;
                        // Same 100 margin as the width gets.
                        _svgHeight = _svgHeight + 100.0;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Opens a linear gradient and starts its script. Example: id="grad-1" x1="0" y1="0"
        /// x2="100" y2="0" buffers "    var grad_1 = ctx.createLinearGradient(0,0,100,0);". The id
        /// is empty on entry because the dispatcher's FixGradient call has just cleared it.
        /// </summary>
        private void ChangeLinearGradient(XmlTextReader reader)
        {
            this._gradient = Gradient.LinearGradient;

            string x1 = string.Empty;
            string y1 = string.Empty;
            string x2 = string.Empty;
            string y2 = string.Empty;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "id":
                        _tmpGradientId = ToScriptIdentifier(reader.Value);
                        break;
                    case "x1":
                        x1 = reader.Value;
                        break;
                    case "y1":
                        y1 = reader.Value;
                        break;
                    case "x2":
                        x2 = reader.Value;
                        break;
                    case "y2":
                        y2 = reader.Value;
                        break;
                    default:
                        break;
                }
            }

            double num;
            // Without an id, nothing of the gradient is written, and its stops are ignored.
            if (string.IsNullOrEmpty(_tmpGradientId)) { _svgVerify.AppendLine("linearGradient の id がありません。"); this._gradient = Gradient.None; return; }
            // A missing attribute is an empty string, which fails TryParse, so it is logged and
            // written as 0. A percentage such as "50%" is treated the same way.
            if (!double.TryParse(x1, out num)) { _svgVerify.AppendLine("linearGradient の x1 が数値ではありません。x1=" + x1); x1 = "0"; }
            if (!double.TryParse(y1, out num)) { _svgVerify.AppendLine("linearGradient の y1 が数値ではありません。y1=" + y1); y1 = "0"; }
            if (!double.TryParse(x2, out num)) { _svgVerify.AppendLine("linearGradient の x2 が数値ではありません。x2=" + x2); x2 = "0"; }
            if (!double.TryParse(y2, out num)) { _svgVerify.AppendLine("linearGradient の y2 が数値ではありません。y2=" + y2); y2 = "0"; }

            // Coordinates are written as their original text, not as reformatted numbers, since
            // each one has either passed TryParse or been replaced by "0".
            _tmpGradientVal.AppendFormat(@"{0}var {1} = ctx.createLinearGradient({2},{3},{4},{5});{6}", IDT, _tmpGradientId, x1, y1, x2, y2, Environment.NewLine);
        }

        /// <summary>
        /// Opens a radial gradient. The script's inner circle sits at the focal point with radius
        /// 0, and the outer circle is centered at cx, cy with radius r. Example: cx="50" cy="50"
        /// r="40" with no fx or fy gives createRadialGradient(50,50,0,50,50,40).
        /// </summary>
        private void ChangeRadialGradient(XmlTextReader reader)
        {
            this._gradient = Gradient.RadialGradient;

            string cx = string.Empty;
            string cy = string.Empty;
            string rad = string.Empty;
            string fx = string.Empty;
            string fy = string.Empty;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "id":
                        _tmpGradientId = ToScriptIdentifier(reader.Value);
                        break;
                    case "cx":
                        cx = reader.Value;
                        break;
                    case "cy":
                        cy = reader.Value;
                        break;
                    case "r":
                        rad = reader.Value;
                        break;
                    case "fx":
                        fx = reader.Value;
                        break;
                    case "fy":
                        fy = reader.Value;
                        break;
                    default:
                        break;
                }
            }

            double num;
            if (string.IsNullOrEmpty(_tmpGradientId)) { _svgVerify.AppendLine("RadialGradient の id がありません。"); this._gradient = Gradient.None; return; }
            if (!double.TryParse(cx, out num)) { _svgVerify.AppendLine("RadialGradient の cx が数値ではありません。cx=" + cx); cx = "0"; }
            if (!double.TryParse(cy, out num)) { _svgVerify.AppendLine("RadialGradient の cy が数値ではありません。cy=" + cy); cy = "0"; }
            if (!double.TryParse(rad, out num)) { _svgVerify.AppendLine("RadialGradient の r が数値ではありません。r=" + rad); rad = "0"; }
            // fx and fy are optional. An empty value stays empty and an invalid one is emptied,
            // and either way the format call below uses cx or cy in its place.
            if (!string.IsNullOrEmpty(fx) && !double.TryParse(fx, out num)) { _svgVerify.AppendLine("RadialGradient の fx が数値ではありません。fx=" + fx); fx = string.Empty; }
            if (!string.IsNullOrEmpty(fy) && !double.TryParse(fy, out num)) { _svgVerify.AppendLine("RadialGradient の fy が数値ではありません。fy=" + fy); fy = string.Empty; }

            // Format slots 4 and 5 come first in the call, so the focal point, not the center, is
            // the inner circle.
            _tmpGradientVal.AppendLine(string.Format(@"{0}var {1} = ctx.createRadialGradient({4},{5},0,{2},{3},{6});"
                , IDT, _tmpGradientId, cx, cy, (string.IsNullOrEmpty(fx) ? cx : fx), (string.IsNullOrEmpty(fy) ? cy : fy), rad));
        }

        /// <summary>
        /// Adds one color stop to the open gradient. Only the style attribute is read for the
        /// color, so a stop-color written as a plain attribute is reported as missing. Other style
        /// keys, such as stop-opacity, are collected but not used.
        /// </summary>
        private void ChangeGradientStop(XmlTextReader reader, Gradient grad)
        {
            if (grad == Gradient.None) return;
            
            string offset = string.Empty;

            // style属性はセミコロン区切りなので、取得したstring値をセミコロンで分割させる
            Dictionary<string, string> dicStyleVal = new Dictionary<string, string>();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "offset":
                        offset = reader.Value;
                        break;
                    case SvgAttribute.STYLE:
                        // Each key:value cell is split on ':' with empty parts removed, and only
                        // the first two parts are kept, so the value loses anything after a second
                        // colon.
                        foreach (string style in reader.Value.Split(';'))
                        {
                            string[] tmp = style.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            // A repeated key takes the later value, as in CSS. Keys are matched
                            // with the spaces around them trimmed.
                            if (tmp.Length >= 2) dicStyleVal[tmp[0].Trim()] = tmp[1];
                        }
                        break;
                    default:
                        break;
                }
            }

            double offsetVal;
            if (string.IsNullOrEmpty(offset))
            {
                _svgVerify.AppendLine(grad.ToString() + " の stop の offset がありません。");
                offset = "0";
            }
            else if (offset.EndsWith("%") && double.TryParse(offset.TrimEnd('%'), out offsetVal))
            {
                // Converts a percentage to the 0-to-1 range that addColorStop takes: "50%" becomes
                // 0.5. A plain number such as "0.3" is kept as written.
                offset = (offsetVal / 100).ToString();
            }
            else if (!double.TryParse(offset, out offsetVal))
            {
                _svgVerify.AppendLine(grad.ToString() + " の stop の offset が数値ではありません。offset=" + offset);
                offset = "0";
            }

            // Example: style="stop-color:#ff0000" with offset="50%" on gradient grad_1 gives "
            // grad_1.addColorStop(0.5,"#ff0000");".
            if (dicStyleVal.ContainsKey("stop-color"))
            {
                _tmpGradientVal.AppendLine(string.Format(@"{0}{1}.addColorStop({2},""{3}"");", IDT, _tmpGradientId, offset, EscapeScriptString(dicStyleVal["stop-color"])));
            }
            else
            {
                _svgVerify.AppendLine(grad.ToString() + " の stop の stop-color がありません。");
            }
        }

        /// <summary>
        /// Called before every element that is not a stop, and once after the read loop, so a
        /// gradient defined last in the file is still written.
        /// </summary>
        private void FixGradient()
        {
            // グラデーションが出力されるタイミングでグラデーション情報を初期化
            if (_gradient == Gradient.None)
            {
                return;
            }

            // ボディ部分にグラデーション情報を付加する
            _outputMiddle.Append(_tmpGradientVal.ToString());

            // Clearing the id here leaves the next gradient element to start with an empty id,
            // which its missing-id check relies on.
            this._tmpGradientId = string.Empty;
            this._tmpGradientVal = new StringBuilder();
            this._gradient = Gradient.None;
        }
        #endregion

        #region ■変換メソッド
        /// <summary>
        /// Draws a rect as an explicit path. Example: x=10 y=20 width=30 height=40 gives
        /// moveTo(10,20), lineTo(40,20), lineTo(40,60), lineTo(10,60) and lineTo(10,20). The rx and
        /// ry attributes are not read.
        /// </summary>
        private void ChangeRect(XmlTextReader reader)
        {
            string x = string.Empty;
            string y = string.Empty;
            string width = string.Empty;
            string height = string.Empty;

            CanvasStyle cs = new CanvasStyle();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "x":
                        x = reader.Value;
                        break;
                    case "y":
                        y = reader.Value;
                        break;
                    case SvgAttribute.WIDTH:
                        width = reader.Value;
                        break;
                    case SvgAttribute.HEIGHT:
                        height = reader.Value;
                        break;
                    case SvgAttribute.FILL:
                        cs.Fill = CreateFill(reader.Value);
                        break;
                    case SvgAttribute.STROKE:
                        cs.Stroke = CreateStroke(reader.Value);
                        break;
                    case SvgAttribute.STROKE_WIDTH:
                        cs.StrokeWidth = CreateStrokeWidth(reader.Value);
                        break;
                    case SvgAttribute.STYLE:
                        GetCanvasStyle(reader.Value, ref cs);
                        break;
                    default:
                        break;
                }
            }

            // 数値判定
            double testVal;
            // After these four checks every value has either parsed or become "0", so the
            // double.Parse calls below cannot throw. A missing x or y is logged even though the
            // result is 0.
            if (!double.TryParse(x, out testVal)) { _svgVerify.AppendLine("rect の x が数値ではありません。x=" + x); x = "0"; }
            if (!double.TryParse(y, out testVal)) { _svgVerify.AppendLine("rect の y が数値ではありません。y=" + y); y = "0"; }
            if (!double.TryParse(width, out testVal)) { _svgVerify.AppendLine("rect の width が数値ではありません。width=" + width); width = "0"; }
            if (!double.TryParse(height, out testVal)) { _svgVerify.AppendLine("rect の height が数値ではありません。height=" + height); height = "0"; }

            // rectメソッドではfill()で描画されてしまうため、下記のようなパスを作成する
            _outputMiddle.AppendLine(CanvasMethod.BEGIN_PATH);
            _outputMiddle.AppendLine("    ctx.moveTo(" + x + "," + y + ");");
            // Corner sums are computed in C# and written as numbers; x and y themselves are
            // written as their original text.
            _outputMiddle.AppendLine("    ctx.lineTo(" + (double.Parse(x) + double.Parse(width)) + "," + y + ");");
            _outputMiddle.AppendLine("    ctx.lineTo(" + (double.Parse(x) + double.Parse(width)) + "," + (double.Parse(y) + double.Parse(height)) + ");");
            _outputMiddle.AppendLine("    ctx.lineTo(" + x + "," + (double.Parse(y) + double.Parse(height)) + ");");
            _outputMiddle.AppendLine("    ctx.lineTo(" + x + "," + y + ");");

            // The fill fragment comes first, so the shape is filled before any stroke is drawn
            // over it. lineWidth is still set before the stroke() call at the end.
            _outputMiddle.Append(cs.Fill);
            _outputMiddle.Append(cs.Stroke);
            _outputMiddle.Append(cs.StrokeWidth);
            // ↓fill()で描画されてしまうのを修正
            _outputMiddle.AppendLine(CanvasMethod.CLOSE_PATH);
            // Only a stroke attribute or style other than "none" produces stroke(); stroke-width
            // alone draws no outline.
            if (cs.Stroke != null) _outputMiddle.AppendLine(CanvasMethod.STROKE);
        }

        /// <summary>
        /// Draws a circle as a full arc. Example: cx=50 cy=50 r=20 gives "
        /// ctx.arc(50,50,20,0,Math.PI*2,false);". Missing or non-numeric values are logged and
        /// become 0.
        /// </summary>
        private void ChangeCircle(XmlTextReader reader)
        {
            string cx = string.Empty;
            string cy = string.Empty;
            string r = string.Empty;

            CanvasStyle cs = new CanvasStyle();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "cx":
                        cx = reader.Value;
                        break;
                    case "cy":
                        cy = reader.Value;
                        break;
                    case "r":
                        r = reader.Value;
                        break;
                    case SvgAttribute.FILL:
                        cs.Fill = CreateFill(reader.Value);
                        break;
                    case SvgAttribute.STROKE:
                        cs.Stroke = CreateStroke(reader.Value);
                        break;
                    case SvgAttribute.STROKE_WIDTH:
                        cs.StrokeWidth = CreateStrokeWidth(reader.Value);
                        break;
                    case SvgAttribute.STYLE:
                        GetCanvasStyle(reader.Value, ref cs);
                        break;
                    default:
                        break;
                }
            }

            // 数値判定
            double testVal;
            if (!double.TryParse(cx, out testVal)) { _svgVerify.AppendLine("circle の cx が数値ではありません。cx=" + cx); cx = "0"; }
            if (!double.TryParse(cy, out testVal)) { _svgVerify.AppendLine("circle の cy が数値ではありません。cy=" + cy); cy = "0"; }
            if (!double.TryParse(r, out testVal)) { _svgVerify.AppendLine("circle の r が数値ではありません。r=" + r); r = "0"; }

            _outputMiddle.AppendLine(CanvasMethod.BEGIN_PATH);
            // The arc goes from angle 0 to 2π, so the whole circle is one subpath.
            _outputMiddle.AppendLine("    ctx.arc(" + cx + "," + cy + "," + r + ",0,Math.PI*2,false);");
            _outputMiddle.Append(cs.Fill);
            _outputMiddle.Append(cs.Stroke);
            _outputMiddle.Append(cs.StrokeWidth);
            // Stroke works as in ChangeRect; here no closePath is emitted.
            if (cs.Stroke != null) _outputMiddle.AppendLine(CanvasMethod.STROKE);
        }

        /// <summary>
        /// Approximates an ellipse in the generated script with straight segments at steps of 0.1
        /// radian. Example: a second ellipse with cx=100 cy=50 rx=40 ry=20 starts at (140,50), and
        /// the loop variable i2 runs 0, 0.1, … up to 6.2, which is 63 points. closePath then joins
        /// the last point back to the start.
        /// </summary>
        private void ChangeEllipse(XmlTextReader reader)
        {
            // Incremented before the names are built, so the first ellipse's variables end in 1.
            _ellipseCount++;
            string cx = string.Empty;
            string cy = string.Empty;
            string rx = string.Empty;
            string ry = string.Empty;

            CanvasStyle cs = new CanvasStyle();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "cx":
                        cx = reader.Value;
                        break;
                    case "cy":
                        cy = reader.Value;
                        break;
                    case "rx":
                        rx = reader.Value;
                        break;
                    case "ry":
                        ry = reader.Value;
                        break;
                    case SvgAttribute.FILL:
                        cs.Fill = CreateFill(reader.Value);
                        break;
                    case SvgAttribute.STROKE:
                        cs.Stroke = CreateStroke(reader.Value);
                        break;
                    case SvgAttribute.STROKE_WIDTH:
                        cs.StrokeWidth = CreateStrokeWidth(reader.Value);
                        break;
                    case SvgAttribute.STYLE:
                        GetCanvasStyle(reader.Value, ref cs);
                        break;
                    default:
                        break;
                }
            }
            
            // 数値判定
            double testVal;
            if (!double.TryParse(cx, out testVal)) { _svgVerify.AppendLine("ellipse の cx が数値ではありません。cx=" + cx); cx = "0"; }
            if (!double.TryParse(cy, out testVal)) { _svgVerify.AppendLine("ellipse の cy が数値ではありません。cy=" + cy); cy = "0"; }
            if (!double.TryParse(rx, out testVal)) { _svgVerify.AppendLine("ellipse の rx が数値ではありません。rx=" + rx); rx = "0"; }
            if (!double.TryParse(ry, out testVal)) { _svgVerify.AppendLine("ellipse の ry が数値ではありません。ry=" + ry); ry = "0"; }

            _outputMiddle.AppendLine(CanvasMethod.BEGIN_PATH);
            // cx, cy, rx and ry are pasted into the script as text; each has already passed
            // TryParse or been replaced by "0".
            _outputMiddle.AppendLine(string.Format(@"{0}var xVal{1} = " + cx + " + Math.cos(0) * " + rx + ";", IDT, _ellipseCount));
            _outputMiddle.AppendLine(string.Format(@"{0}var yVal{1} = " + cy + " + Math.sin(0) * " + ry + ";", IDT, _ellipseCount));
            _outputMiddle.AppendLine(string.Format(@"{0}ctx.moveTo(xVal{1},yVal{1});", IDT, _ellipseCount));
            // The doubled braces in the format string produce a single { here and a single } in
            // the closing line below.
            _outputMiddle.AppendLine(string.Format(@"{0}for (i{1} = 0; i{1} < Math.PI * 2; i{1} = i{1} + 0.1) {{", IDT, _ellipseCount));
            _outputMiddle.AppendLine(string.Format(@"{0}{0}xVal{1} = " + cx + " + Math.cos(i{1}) * " + rx + ";", IDT, _ellipseCount));
            _outputMiddle.AppendLine(string.Format(@"{0}{0}yVal{1} = " + cy + " + Math.sin(i{1}) * " + ry + ";", IDT, _ellipseCount));
            _outputMiddle.AppendLine(string.Format(@"{0}{0}ctx.lineTo(xVal{1},yVal{1});", IDT, _ellipseCount));
            _outputMiddle.AppendLine(string.Format(@"{0}}}", IDT));
            _outputMiddle.Append(cs.Fill);
            _outputMiddle.Append(cs.Stroke);
            _outputMiddle.Append(cs.StrokeWidth);
            // Closes the gap between the last loop point, at angle 6.2, and the starting point at
            // angle 0.
            _outputMiddle.AppendLine(CanvasMethod.CLOSE_PATH);
            if (cs.Stroke != null) _outputMiddle.AppendLine(CanvasMethod.STROKE);
        }

        /// <summary>
        /// Shared by polygon and polyline; the flag controls only the closePath and the wording of
        /// messages. Example: points="0,0 10,0 10,10" gives moveTo(0,0), lineTo(10,0) and
        /// lineTo(10,10).
        /// </summary>
        private void ChangePolygonPolyline(XmlTextReader reader, bool isPolygon)
        {
            StringBuilder builder = new StringBuilder();
            CanvasStyle cs = new CanvasStyle();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "points":
                        // Pairs must be written "x,y" with spaces between pairs. A list written
                        // only with spaces, such as "0 0 10 0", yields tokens with one part each,
                        // and these are skipped without a message.
                        foreach (string point in reader.Value.Split(' '))
                        {
                            // Drops empty tokens left by repeated spaces, and any token with no
                            // digit at all.
                            if (!Regex.IsMatch(point, @"\d")) continue;

                            string[] poArr = point.Split(',');
                            double poX;
                            double poY;
                            // A pair that does not parse is logged and left out; parts after the
                            // second one are ignored.
                            if (poArr.Length >= 2 && (!double.TryParse(poArr[0], out poX) || !double.TryParse(poArr[1], out poY)))
                            {
                                _svgVerify.AppendLine((isPolygon ? "polygon" : "polyline") + " の points が数値ではありません。points=" + point);
                            }
                            else if (poArr.Length >= 2)
                            {
                                // Whether the builder is still empty decides the first point, so
                                // the first pair that parses gets moveTo even if earlier tokens
                                // failed.
                                if (builder.Length <= 0)
                                {
                                    builder.AppendLine("    ctx.moveTo(" + poArr[0] + "," + poArr[1] + ");");
                                }
                                else
                                {
                                    builder.AppendLine("    ctx.lineTo(" + poArr[0] + "," + poArr[1] + ");");
                                }
                            }
                        }
                        break;
                    case SvgAttribute.FILL:
                        cs.Fill = CreateFill(reader.Value);
                        break;
                    case SvgAttribute.STROKE:
                        cs.Stroke = CreateStroke(reader.Value);
                        break;
                    case SvgAttribute.STROKE_WIDTH:
                        cs.StrokeWidth = CreateStrokeWidth(reader.Value);
                        break;
                    case SvgAttribute.STYLE:
                        GetCanvasStyle(reader.Value, ref cs);
                        break;
                    default:
                        break;
                }
            }

            // The path is assembled after all attributes have been read, so points, fill and
            // stroke may appear in any order on the element.
            _outputMiddle.AppendLine(CanvasMethod.BEGIN_PATH);
            _outputMiddle.Append(builder.ToString());
            _outputMiddle.Append(cs.Fill);
            _outputMiddle.Append(cs.Stroke);
            _outputMiddle.Append(cs.StrokeWidth);
            // ↓戻ってきてしまうため
            if (isPolygon) _outputMiddle.AppendLine(CanvasMethod.CLOSE_PATH);
            // ↓fill()で描画されてしまうのを修正
            if (cs.Stroke != null) _outputMiddle.AppendLine(CanvasMethod.STROKE);
        }

        /// <summary>
        /// Draws a straight line from (x1,y1) to (x2,y2). fill is not read here, so without a
        /// stroke in an attribute or style no visible output is produced.
        /// </summary>
        private void ChangeLine(XmlTextReader reader)
        {
            string x1 = string.Empty;
            string y1 = string.Empty;
            string x2 = string.Empty;
            string y2 = string.Empty;

            CanvasStyle cs = new CanvasStyle();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "x1":
                        x1 = reader.Value;
                        break;
                    case "y1":
                        y1 = reader.Value;
                        break;
                    case "x2":
                        x2 = reader.Value;
                        break;
                    case "y2":
                        y2 = reader.Value;
                        break;
                    case SvgAttribute.STROKE:
                        cs.Stroke = CreateStroke(reader.Value);
                        break;
                    case SvgAttribute.STROKE_WIDTH:
                        cs.StrokeWidth = CreateStrokeWidth(reader.Value);
                        break;
                    case SvgAttribute.STYLE:
                        GetCanvasStyle(reader.Value, ref cs);
                        break;
                    default:
                        break;
                }
            }

            // 数値判定
            double testVal;
            if (!double.TryParse(x1, out testVal)) { _svgVerify.AppendLine("line の x1 が数値ではありません。x1=" + x1); x1 = "0"; }
            if (!double.TryParse(y1, out testVal)) { _svgVerify.AppendLine("line の y1 が数値ではありません。y1=" + y1); y1 = "0"; }
            if (!double.TryParse(x2, out testVal)) { _svgVerify.AppendLine("line の x2 が数値ではありません。x2=" + x2); x2 = "0"; }
            if (!double.TryParse(y2, out testVal)) { _svgVerify.AppendLine("line の y2 が数値ではありません。y2=" + y2); y2 = "0"; }
            
            // ↓strokeだけでは描けない状態
            _outputMiddle.AppendLine(CanvasMethod.BEGIN_PATH);
            // Example: x1=0 y1=0 x2=50 y2=50 gives moveTo(0,0) followed by lineTo(50,50).
            _outputMiddle.AppendLine("    ctx.moveTo(" + x1 + "," + y1 + ");");
            _outputMiddle.AppendLine("    ctx.lineTo(" + x2 + "," + y2 + ");");

            _outputMiddle.Append(cs.Stroke);
            _outputMiddle.Append(cs.StrokeWidth);
            // ↓fill()で描画されてしまうのを修正
            if (cs.Stroke != null) _outputMiddle.AppendLine(CanvasMethod.STROKE);
        }

        /// <summary>
        /// Converts path data into canvas calls. The first pair after m or M becomes moveTo. l, h
        /// and v produce lineTo at once, and c and s collect three points before producing
        /// bezierCurveTo. z only marks the path for closePath. Example: "M10,20 L30,40 Z" gives
        /// moveTo(10,20), lineTo(30,40), then closePath.
        /// </summary>
        private void ChangePath(XmlTextReader reader)
        {
            StringBuilder builder = new StringBuilder();
            CanvasStyle cs = new CanvasStyle();
            bool isClosePath = false;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "d":
                        // The replacements put spaces around command letters, turn commas into
                        // spaces, and space out minus signs, so "M10,20L30-5" splits into M, 10,
                        // 20, L, 30, -5.
                        string d = reader.Value;
                        d = d.Replace("m", " m ").Replace("M", " M ");
                        d = d.Replace("c", " c ").Replace("C", " C ");
                        d = d.Replace("s", " s ").Replace("S", " S ");
                        d = d.Replace("l", " l ").Replace("L", " L ");
                        d = d.Replace("z", " z ").Replace("Z", " Z ");
                        d = d.Replace("h", " h ").Replace("H", " H ");
                        d = d.Replace("v", " v ").Replace("V", " V ");
                        d = d.Replace(",", " ");
                        d = d.Replace("-", " -");

                        // Without any m, the d case ends here; the builder stays empty and only
                        // beginPath and the style lines are written.
                        if (d.ToLower().IndexOf("m") < 0) { _svgVerify.AppendLine("path data にコマンド m または M がありません。"); break; }

                        bool isAbsolute = false;
                        // An uppercase M anywhere in the data makes the implicit command absolute;
                        // only lowercase m makes it relative.
                        if (d.IndexOf("M") >= 0) { isAbsolute = true; }

                        // moveTo
                        int idx = 0;
                        int endPos = 0;
                        foreach (string item in d.Split(' '))
                        {
                            // endPos is where this item ends in d, so the second number is found by
                            // its place and not by its text.
                            endPos += item.Length + 1;
                            double testVal;
                            if (double.TryParse(item, out testVal))
                            {
                                idx++;
                            }

                            if (idx >= 2)
                            {
                                idx = endPos - 1;
                                break;
                            }
                        }

                        // Takes the text between the first m and the end of the second number. In
                        // " M 10 20  L 30 40  Z " the loop above ends with idx 8, and Substring(2,
                        // 7) is " 10 20 ".
                        string mStr = d.Substring(d.ToLower().IndexOf("m") + 1, idx - 1);
                        string[] firstCoordinate = mStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        builder.AppendLine("    ctx.moveTo(" + firstCoordinate[0].Trim() + "," + firstCoordinate[1].Trim() + ");");

                        // Drops the move pair, so the remaining tokens start with whatever follows
                        // it.
                        d = d.Substring(idx, d.Length - idx);
                        string[] svgDatas = d.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        string nowCommand = string.Empty;

                        // 絶対値、相対値
                        if (isAbsolute) { nowCommand = "L"; } else { nowCommand = "l"; }

                        // The start of the first segment is the move point; relative offsets are
                        // added to preX and preY.
                        double preX = double.Parse(firstCoordinate[0]);
                        double preY = double.Parse(firstCoordinate[1]);
                        double nowX = 0.0;
                        double nowY = 0.0;
                        bool isXCoordinate = true;
                        // Collects the control and end points of the current c, C, s or S curve
                        // until there are three.
                        List<KeyValuePair<double, double>> lstQCoordinate = new List<KeyValuePair<double, double>>();
                        // Holds the previous segment's points: one point after a move or a line,
                        // and the three curve points after a curve. GetSFirstCoordinate and h, v
                        // read from it.
                        List<KeyValuePair<double, double>> lstPreCoordinate = new List<KeyValuePair<double, double>>();
                        lstPreCoordinate.Add(new KeyValuePair<double, double>(preX, preY));
                        foreach (string item in svgDatas)
                        {
                            double testVal;
                            if (!double.TryParse(item, out testVal))
                            {
                                // Any token that is not a number becomes the current command.
                                // Numbers after it reuse that command, so "L 1 2 3 4" draws two
                                // lines.
                                nowCommand = item.Trim();
                                if(nowCommand.ToLower() == "z") isClosePath = true;
                                continue;
                            }

                            switch (nowCommand)
                            {
                                case "c": case "l":
                                    // While isXCoordinate is true the number is an x, otherwise it
                                    // is a y. For c and l, both are offset from preX and preY, the
                                    // start of the current segment, which is not moved until the
                                    // segment is finished.
                                    if (isXCoordinate) nowX = preX + testVal; else nowY = preY + testVal;
                                    break;
                                case "C": case "L":
                                    if (isXCoordinate) nowX = testVal; else nowY = testVal;
                                    break;
                                case "s":
                                    // When an s curve starts, the reflected first control point
                                    // goes in first, so two written pairs complete the three
                                    // points.
                                    if (lstQCoordinate.Count <= 0)
                                    {
                                        double prevX = 0;
                                        double prevY = 0;
                                        GetSFirstCoordinate(lstPreCoordinate, out prevX, out prevY);
                                        lstQCoordinate.Add(new KeyValuePair<double, double>(prevX, prevY));
                                    }

                                    if (isXCoordinate) nowX = preX + testVal; else nowY = preY + testVal;
                                    break;
                                case "S":
                                    if (lstQCoordinate.Count <= 0)
                                    {
                                        double prevX = 0;
                                        double prevY = 0;
                                        GetSFirstCoordinate(lstPreCoordinate, out prevX, out prevY);
                                        lstQCoordinate.Add(new KeyValuePair<double, double>(prevX, prevY));
                                    }
                                    
                                    if (isXCoordinate) nowX = testVal; else nowY = testVal;
                                    break;
                                case "h":
                                    nowX = preX + testVal;
                                    nowY = lstPreCoordinate[lstPreCoordinate.Count - 1].Value;
                                    // H and V need only one number. Setting isXCoordinate to false
                                    // makes this number complete a point at once. The other coordinate
                                    // comes from the last point of the previous segment.
                                    isXCoordinate = false;
                                    break;
                                case "H":
                                    nowX = testVal;
                                    nowY = lstPreCoordinate[lstPreCoordinate.Count - 1].Value;
                                    isXCoordinate = false;
                                    break;
                                case "v":
                                    nowX = lstPreCoordinate[lstPreCoordinate.Count - 1].Key;
                                    nowY = preY + testVal;
                                    isXCoordinate = false;
                                    break;
                                case "V":
                                    nowX = lstPreCoordinate[lstPreCoordinate.Count - 1].Key;
                                    nowY = testVal;
                                    isXCoordinate = false;
                                    break;
                                default:
                                    _svgVerify.AppendLine("path data に \"c\" \"C\" \"s\" \"S\" \"l\" \"L\" \"h\" \"H\" \"v\" \"V\" 以外のコマンドがあります。");
                                    break;
                            }

                            // X座標を取得した段階では、Y座標を待つ
                            if (isXCoordinate)
                            {
                                isXCoordinate = false;
                                continue;
                            }

                            // Lines finish at once and become the start of the next segment, both
                            // for relative offsets and for the next h, v or s.
                            if (nowCommand.ToLower() == "l" || nowCommand.ToLower() == "h" || nowCommand.ToLower() == "v")
                            {
                                builder.AppendLine("    ctx.lineTo(" + nowX + "," + nowY + ");");

                                lstPreCoordinate.Clear();
                                lstPreCoordinate.Add(new KeyValuePair<double, double>(nowX, nowY));

                                preX = nowX;
                                preY = nowY;
                                isXCoordinate = true;
                                continue;
                            }

                            // c and s points stay relative to the segment start, because preX and
                            // preY are moved only after the third point. Example: from (10,20), "c
                            // 5 0 10 5 10 10" gives (15,20), (20,25) and (20,30).
                            lstQCoordinate.Add(new KeyValuePair<double, double>(nowX, nowY));

                            // 座標が3つ集まったら、ベジエ曲線を描画する
                            if (lstQCoordinate.Count >= 3)
                            {
                                // The three curve points replace the previous segment so that a
                                // following s can reflect its second control point.
                                lstPreCoordinate.Clear();

                                builder.Append("    ctx.bezierCurveTo(");
                                foreach (KeyValuePair<double, double> point in lstQCoordinate)
                                {
                                    lstPreCoordinate.Add(new KeyValuePair<double, double>(point.Key, point.Value));
                                    builder.Append(point.Key + "," + point.Value + ",");
                                }
                                // The Replace removes the comma left after the last number:
                                // "15,20,20,25,20,30,);" becomes "15,20,20,25,20,30);".
                                builder.Append(");" + Environment.NewLine).Replace(",)", ")");

                                lstQCoordinate.Clear();

                                preX = nowX;
                                preY = nowY;
                            }

                            isXCoordinate = true;
                        }
                        break;
                    case SvgAttribute.FILL:
                        cs.Fill = CreateFill(reader.Value);
                        break;
                    case SvgAttribute.STROKE:
                        cs.Stroke = CreateStroke(reader.Value);
                        break;
                    case SvgAttribute.STROKE_WIDTH:
                        cs.StrokeWidth = CreateStrokeWidth(reader.Value);
                        break;
                    case SvgAttribute.STYLE:
                        GetCanvasStyle(reader.Value, ref cs);
                        break;
                    default:
                        break;
                }
            }

            // Fill comes before stroke, and lineWidth is set before the final stroke() call.
            _outputMiddle.AppendLine(CanvasMethod.BEGIN_PATH);
            _outputMiddle.Append(builder.ToString());
            _outputMiddle.Append(cs.Fill);
            _outputMiddle.Append(cs.Stroke);
            _outputMiddle.Append(cs.StrokeWidth);
            // ↓closePath()を書かないと戻ってきてしまうため
            if (isClosePath) _outputMiddle.AppendLine(CanvasMethod.CLOSE_PATH);
            // ↓fill()で描画されてしまうのを修正
            if (cs.Stroke != null) _outputMiddle.AppendLine(CanvasMethod.STROKE);
        }
        #endregion

        #region ■共通メソッド
        /// <summary>
        /// SVGのs,Sコマンドは直前のコマンドからQ（制御点）を割り出す必要があるため、ここで行う
        /// </summary>
        /// <param name="lstPreCoordinate">直前のコマンドの終点</param>
        private void GetSFirstCoordinate(List<KeyValuePair<double, double>> lstPreCoordinate, out double x, out double y)
        {
            // Returns the point that begins an s curve: after a curve, the previous second control
            // point reflected through the end point; otherwise the current point.
            x = 0.0;
            y = 0.0;

            // After a segment that is not a curve, the first control point is the current point.
            KeyValuePair<double, double> last = lstPreCoordinate[lstPreCoordinate.Count - 1];
            if (lstPreCoordinate.Count < 3) { x = last.Key; y = last.Value; return; }

            // After a curve, index 1 is the second control point and index 2 is the end point.
            double pre2X = lstPreCoordinate[1].Key;
            double pre2Y = lstPreCoordinate[1].Value;
            double preX = lstPreCoordinate[2].Key;
            double preY = lstPreCoordinate[2].Value;
            
            // X
            if (pre2X < preX)
            {
                // Each pair of branches reduces to 2 × end − control. Example: control (20,25) and
                // end (20,30) give (20,35).
                x = preX + (preX - pre2X);
            }
            else
            {
                x = preX - (pre2X - preX);
            }

            // Y
            if (pre2Y < preY)
            {
                y = preY + (preY - pre2Y);
            }
            else
            {
                y = preY - (pre2Y - preY);
            }
        }

        /// <summary>
        /// Returns the fill script or, for "none", an empty string. Example: "url(#grad-1)" gives "
        /// ctx.fillStyle = grad_1;" followed by fill(), and "#f00" gives a quoted color followed by
        /// fill().
        /// </summary>
        private string CreateFill(string readerValue)
        {
            StringBuilder builder = new StringBuilder();

            if (readerValue.Trim() != "none")
            {
                string startsWith = "url(#";
                // The url form is recognised only when "url(#" is at position 0; the id goes
                // through ToScriptIdentifier so it matches the gradient variable name.
                if (readerValue.IndexOf(startsWith) == 0)
                {
                    builder.AppendLine("    ctx.fillStyle = " + ToScriptIdentifier(readerValue.Substring(startsWith.Length, readerValue.Length - startsWith.Length).TrimEnd(')')) + ";");
                }
                else
                {
                    builder.AppendLine("    ctx.fillStyle = \"" + EscapeScriptString(readerValue) + "\";");
                }
                builder.AppendLine("    ctx.fill();");
            }

            return builder.ToString();
        }

        /// <summary>
        /// "none" gives null, so the shape is not stroked. Any other value is a quoted color.
        /// </summary>
        private string CreateStroke(string readerValue)
        {
            if (readerValue.Trim() == "none") return null;
            return "    ctx.strokeStyle = \"" + EscapeScriptString(readerValue) + "\";" + Environment.NewLine;
        }

        /// <summary>
        /// The value is quoted: stroke-width="2" gives "    ctx.lineWidth = "2";".
        /// </summary>
        private string CreateStrokeWidth(string readerValue)
        {
            return "    ctx.lineWidth = \"" + EscapeScriptString(readerValue) + "\";" + Environment.NewLine;
        }

        private static string EscapeScriptString(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // Control characters below 0x20 and the two Unicode line and paragraph separators
                // are escaped as well, so the literal stays on one script line.
                if (c == '\\' || c == '"' || c == '\'' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns an id into a script variable name. Example: "grad-1" becomes "grad_1", and "1a"
        /// becomes "_1a". An empty id stays empty, which the gradient methods report as missing.
        /// </summary>
        private static string ToScriptIdentifier(string value)
        {
            // Every character outside letters, digits, underscore and $ becomes an underscore, so
            // two different ids can map to the same name.
            string name = Regex.Replace(value, @"[^A-Za-z0-9_$]", "_");
            if (name.Length > 0 && name[0] >= '0' && name[0] <= '9') name = "_" + name;
            return name;
        }

        /// <summary>
        /// Reads fill, stroke and stroke-width from a style value. These override any earlier
        /// attributes of the same name, and later attributes override them in turn. Keys are matched
        /// with the spaces around them trimmed.
        /// </summary>
        private void GetCanvasStyle(string readerValue, ref CanvasStyle cs)
        {
            foreach (string cell in readerValue.Split(';'))
            {
                // Only the key is trimmed; the value is passed on as written, and CreateFill and
                // CreateStroke trim it only for the "none" test. Example: "fill:#f00; stroke:none"
                // sets a fill for #f00 and a null stroke.
                string[] keyVal = cell.Split(':');

                switch (keyVal[0].Trim())
                {
                    case SvgAttribute.FILL:
                        cs.Fill = CreateFill(keyVal[1]);
                        break;
                    case SvgAttribute.STROKE:
                        cs.Stroke = CreateStroke(keyVal[1]);
                        break;
                    case SvgAttribute.STROKE_WIDTH:
                        cs.StrokeWidth = CreateStrokeWidth(keyVal[1]);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// htmlファイル出力
        /// </summary>
        private void OutputFile()
        {
            // The output folder is the executable's own directory plus OUTPUT_FOLDER_NAME; it is
            // created on first use.
            string executablePath = Application.ExecutablePath;
            string executableName = Path.GetFileName(executablePath);
            string outputDir = executablePath.Substring(0, executablePath.Length - executableName.Length) + OUTPUT_FOLDER_NAME;
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
            // The time stamp is given to the millisecond and is shared by the html file and the
            // verify file so the two can be matched.
            string exportFileNameTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string exportFileName = "canvas_" + exportFileNameTime + ".html";
            // The writer is opened in append mode, so an existing file with the same name would be
            // extended rather than replaced.
            StreamWriter canvasWriter = new StreamWriter(outputDir + "\\" + exportFileName, true, System.Text.Encoding.GetEncoding("utf-8"));
            canvasWriter.Write(this.OutputTop.ToString() + this._outputMiddle.ToString() + this.OutputBottom.ToString());
            canvasWriter.Close();
            lblExplain.Text = "変換されたhtmlファイルが以下のディレクトリに出力されました。";
            richTxtOutputPath.Text = outputDir + "\\" + exportFileName;

            // The verify file is written only when at least one problem was recorded.
            if (this._svgVerify.Length > 0)
            {
                string verifyFileName = "svg_verify_" + exportFileNameTime + ".txt";
                StreamWriter verifyWriter = new StreamWriter(outputDir + "\\" + verifyFileName, true, System.Text.Encoding.GetEncoding("utf-8"));
                verifyWriter.Write(_svgVerify.ToString());
                verifyWriter.Close();
            }
        }

        /// <summary>
        /// svgファイル取込
        /// </summary>
        /// <param name="fileName"></param>
        private Stream GetSvgStream(string fileName)
        {
            // Reads the whole file as UTF-8 and returns only the part from the first "<svg"
            // through the last "svg>", found without regard to case. Example: an XML declaration
            // and DOCTYPE before "<svg ...>...</svg>" are dropped.
            StreamReader modReader = new StreamReader(fileName, System.Text.Encoding.GetEncoding("utf-8"));
            string svgString = modReader.ReadToEnd();
            modReader.Close();

            // Both searches use lower-cased copies, and the same positions are then used on the
            // original text, which has the same length.
            int svgStart = svgString.ToLower().IndexOf("<svg");
            int svgEnd = svgString.ToLower().LastIndexOf("svg>");

            // A file with no "<svg" gives a start of -1, so Substring throws; the caller's catch
            // shows that message.
            string startEndValue = svgString.Substring(svgStart, (svgEnd - svgStart) + "svg>".Length);
            return new MemoryStream(Encoding.UTF8.GetBytes(startEndValue));
        }
    }
}
