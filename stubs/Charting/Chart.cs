// Stand-in for System.Web.UI.DataVisualization.Charting (System.Web.DataVisualization.dll, the ASP.NET
// Chart control), which Mono does not have. No image is drawn: Chart is a plain web control that renders
// each title's text, then per series a table with one row per point (X label, Y value, and the point's
// label with #PERCENT, #VALX, #VALY and #VAL replaced). Only the members src/ calls, plus what the markup
// parser needs: <asp:Chart><Titles><asp:Title/></Titles><Series><asp:Series/></Series>
// <ChartAreas><asp:ChartArea/></ChartAreas><Legends><asp:Legend/></Legends></asp:Chart>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace System.Web.UI.DataVisualization.Charting
{
    public enum TextStyle
    {
        Default,
        Shadow,
        Emboss,
        Embed,
        Frame
    }

    public enum SeriesChartType
    {
        Point, FastPoint, Bubble, Line, Spline, StepLine, FastLine, Bar, StackedBar, StackedBar100,
        Column, StackedColumn, StackedColumn100, Area, SplineArea, StackedArea, StackedArea100, Pie,
        Doughnut, Stock, Candlestick, Range, SplineRange, RangeBar, RangeColumn, Radar, Polar, ErrorBar,
        BoxPlot, Renko, ThreeLineBreak, Kagi, PointAndFigure, Funnel, Pyramid
    }

    public abstract class ChartNamedElement
    {
        public virtual string Name { get; set; }
    }

    // Indexable by position (Collection<T>) and by Name, as the real collections are.
    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        public T this[string name]
        {
            get
            {
                foreach (T item in this)
                    if (item.Name == name) return item;
                throw new ArgumentException("An element named '" + name + "' cannot be found in the " + typeof(T).Name + " collection.");
            }
        }

        public T FindByName(string name)
        {
            foreach (T item in this)
                if (item.Name == name) return item;
            return null;
        }
    }

    public class Title : ChartNamedElement
    {
        public string Text { get; set; }
        /// <summary>
        /// Only the title text is rendered in this stub, so TextStyle is stored but never read; the
        /// real control draws shadow, emboss, embed or frame effects from it.
        /// </summary>
        public TextStyle TextStyle { get; set; }
    }

    public class Legend : ChartNamedElement
    {
        private bool enabled = true;
        /// <summary>
        /// This stub renders no legend, so Enabled changes nothing; the real chart draws a legend
        /// unless it is disabled.
        /// </summary>
        public bool Enabled { get { return enabled; } set { enabled = value; } }
    }

    public class ChartArea3DStyle
    {
        /// <summary>
        /// Never read in this stub; the real control draws the chart area in 3D when this is true.
        /// </summary>
        public bool Enable3D { get; set; }
    }

    public class ChartArea : ChartNamedElement
    {
        private readonly ChartArea3DStyle area3DStyle = new ChartArea3DStyle();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ChartArea3DStyle Area3DStyle { get { return area3DStyle; } }
    }

    public class DataPoint
    {
        private double[] yValues = new double[] { 0 };

        public DataPoint() { }

        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            yValues = new double[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get { return yValues; } set { yValues = value ?? new double[] { 0 }; } }
        public string AxisLabel { get; set; }
        public string Label { get; set; }
        public Color Color { get; set; }

        // What #VALX shows: the axis label when the X values were strings, else the X value.
        internal string XText
        {
            get
            {
                return !string.IsNullOrEmpty(AxisLabel) ? AxisLabel : XValue.ToString(CultureInfo.CurrentCulture);
            }
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        // Binds X values (strings become axis labels, numbers X values) with Y values, point by point.
        public void DataBindXY(IEnumerable xValue, params IEnumerable[] yValues)
        {
            Clear();
            var xs = new List<object>();
            if (xValue != null) foreach (object x in xValue) xs.Add(x);
            var ys = new List<List<object>>();
            int count = xValue != null ? xs.Count : -1;
            foreach (IEnumerable y in yValues ?? new IEnumerable[0])
            {
                var list = new List<object>();
                if (y != null) foreach (object v in y) list.Add(v);
                ys.Add(list);
                if (count < 0 || list.Count < count) count = list.Count;
            }
            if (count < 0) count = 0;
            for (int i = 0; i < count; i++)
            {
                var p = new DataPoint();
                if (xValue != null)
                {
                    object x = xs[i];
                    if (x is string || x is DateTime || !(x is IConvertible))
                        p.AxisLabel = Convert.ToString(x, CultureInfo.CurrentCulture);
                    else
                        p.XValue = Convert.ToDouble(x, CultureInfo.InvariantCulture);
                }
                else
                {
                    p.XValue = i + 1;
                }
                var yv = new double[Math.Max(1, ys.Count)];
                for (int j = 0; j < ys.Count; j++)
                    yv[j] = ys[j][i] == null || ys[j][i] is DBNull ? 0 : Convert.ToDouble(ys[j][i], CultureInfo.InvariantCulture);
                p.YValues = yv;
                Add(p);
            }
        }
    }

    public class Series : ChartNamedElement
    {
        private readonly DataPointCollection points = new DataPointCollection();
        private readonly Dictionary<string, string> customProperties = new Dictionary<string, string>();

        public Series() { }
        public Series(string name) { Name = name; }

        public SeriesChartType ChartType { get; set; }
        /// <summary>
        /// Never read in this stub, where a point's value appears only as its Y cell or through its
        /// Label; the real chart writes each point's value on the plot when this is true.
        /// </summary>
        public bool IsValueShownAsLabel { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DataPointCollection Points { get { return points; } }

        // Custom properties such as series["PieLabelStyle"] = "Inside".
        public string this[string name]
        {
            // The rendering here never reads these properties, so settings such as PieLabelStyle
            // have no effect, unlike in the real chart.
            get { string v; return customProperties.TryGetValue(name, out v) ? v : null; }
            set { customProperties[name] = value; }
        }
    }

    public class SeriesCollection : ChartNamedElementCollection<Series> { }
    public class TitleCollection : ChartNamedElementCollection<Title> { }
    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea> { }
    public class LegendCollection : ChartNamedElementCollection<Legend> { }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public class Chart : WebControl
    {
        private static readonly Regex Keyword = new Regex(@"#(PERCENT|VALX|VALY|VAL)(\{([^}]*)\})?");

        private readonly TitleCollection titles = new TitleCollection();
        private readonly SeriesCollection series = new SeriesCollection();
        private readonly ChartAreaCollection chartAreas = new ChartAreaCollection();
        private readonly LegendCollection legends = new LegendCollection();

        public Chart() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TitleCollection Titles { get { return titles; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SeriesCollection Series { get { return series; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ChartAreaCollection ChartAreas { get { return chartAreas; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public LegendCollection Legends { get { return legends; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (Title title in titles)
            {
                if (string.IsNullOrEmpty(title.Text)) continue;
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(title.Text ?? "");
                writer.RenderEndTag();
            }
            foreach (Series s in series)
            {
                double total = 0;
                foreach (DataPoint p in s.Points) total += p.YValues[0];
                writer.AddAttribute("data-series", s.Name ?? "");
                writer.AddAttribute("data-charttype", s.ChartType.ToString());
                writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                foreach (DataPoint p in s.Points)
                {
                    if (!p.Color.IsEmpty)
                        writer.AddAttribute("data-color", p.Color.IsNamedColor ? p.Color.Name
                            : string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", p.Color.R, p.Color.G, p.Color.B));
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    Cell(writer, p.XText);
                    Cell(writer, p.YValues[0].ToString(CultureInfo.CurrentCulture));
                    if (!string.IsNullOrEmpty(p.Label))
                        Cell(writer, Expand(p.Label, p, total));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
        }

        private static void Cell(HtmlTextWriter writer, string text)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            string[] lines = text.Replace("\\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) writer.WriteBreak();
                writer.WriteEncodedText(lines[i]);
            }
            writer.RenderEndTag();
        }

        // #PERCENT is the point's share of the series total ("75.00%"), #VALX the X label,
        // #VALY and #VAL the Y value; an optional {format} follows the keyword.
        private static string Expand(string label, DataPoint p, double total)
        {
            return Keyword.Replace(label, m =>
            {
                string format = m.Groups[3].Success ? m.Groups[3].Value : null;
                switch (m.Groups[1].Value)
                {
                    case "PERCENT":
                        double share = total == 0 ? 0 : p.YValues[0] / total;
                        return format != null ? share.ToString(format, CultureInfo.CurrentCulture)
                            : (share * 100).ToString("0.00", CultureInfo.InvariantCulture) + "%";
                    case "VALX":
                        return format != null && string.IsNullOrEmpty(p.AxisLabel)
                            ? p.XValue.ToString(format, CultureInfo.CurrentCulture) : p.XText;
                    default:
                        return p.YValues[0].ToString(format ?? "G", CultureInfo.CurrentCulture);
                }
            });
        }
    }
}
