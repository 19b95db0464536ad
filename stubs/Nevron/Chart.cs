// Plain stand-in for the Nevron chart model: charts, axes, series, data points, labels and legends keep what the
// viewer sets on them, for NChartControl to render.
using System.Collections.Generic;
using System.Drawing;
using Nevron.GraphicsCore;

namespace Nevron.Chart
{
	/// <summary>
	/// Chart, axis, series and label classes that only keep the values set on them, for
	/// NChartControl to render as text. NChart.Axis creates an axis the first time it is asked for
	/// and returns that same object afterwards. NSeriesCollection.Add picks the series class from
	/// the SeriesType, with Line taking every type except Pie and Bar.
	/// </summary>
	public enum RenderDevice { GDI, Agg }
	public enum BoundsMode { None, Fit }
	public enum SeriesType { Bar, Line, Pie }
	public enum SeriesLegendMode { None, Series, DataPoints }
	public enum LegendMode { Automatic, SeriesLegends }
	public enum PieStyle { Pie, SmoothEdgePie, Torus }
	public enum PieLabelMode { Rim, Circular }
	public enum StandardAxis { PrimaryY, PrimaryX, SecondaryY, SecondaryX, PrimaryDimension, SecondaryDimension }
	public enum ProjectionType { Orthogonal, Projection3d }
	public enum MultiBarMode { Series, Clustered, Stacked }
	public enum BarShape { Bar, ThreeSideRounded }
	public enum LineSegmentShape { Line, Tape }
	public enum PointShape { Bar, Hexagon }

	public class NDataPoint
	{
		public NDataPoint(double value) { Value = value; }
		public NDataPoint(double value, string label, NFillStyle fillStyle) { Value = value; Label = label; FillStyle = fillStyle; }
		public double Value { get; private set; }
		public string Label { get; private set; }
		public NFillStyle FillStyle { get; private set; }
	}

	public class NTextStyle
	{
		public NBackplaneStyle BackplaneStyle { get; } = new NBackplaneStyle();
		public NFontStyle FontStyle { get; } = new NFontStyle();
		public NFillStyle FillStyle { get; set; }
		public NShadowStyle ShadowStyle { get; } = new NShadowStyle();
	}

	public class NBackplaneStyle { public bool Visible { get; set; } = true; }

	public class NFontStyle { public NLength EmSize { get; set; } }

	public class NLabel
	{
		internal NLabel(string text) { Text = text; }
		public string Text { get; set; }
		public NTextStyle TextStyle { get; } = new NTextStyle();
		public ContentAlignment ContentAlignment { get; set; }
		public NPointL Location { get; set; }
	}

	public class NLabelCollection
	{
		internal readonly List<NLabel> Headers = new List<NLabel>();
		internal readonly List<NLabel> Footers = new List<NLabel>();
		public NLabel AddHeader(string text) { var label = new NLabel(text); Headers.Add(label); return label; }
		public NLabel AddFooter(string text) { var label = new NLabel(text); Footers.Add(label); return label; }
	}

	public class NLegend
	{
		public bool Visible { get; set; } = true;
		public LegendMode Mode { get; set; }
	}

	public class NLegendCollection : List<NLegend> { }

	public class NSeriesLegend
	{
		public SeriesLegendMode Mode { get; set; }
		public string Format { get; set; }
		public NLegend DisplayOnLegend { get; set; }
	}

	public class NDataLabelStyle
	{
		public bool Visible { get; set; } = true;
		public float ArrowLength { get; set; }
		public float ArrowPointerLength { get; set; }
		public string Format { get; set; }
	}

	public class NMarkerStyle
	{
		public bool Visible { get; set; }
		public PointShape PointShape { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public NStrokeStyle BorderStyle { get; } = new NStrokeStyle();
	}

	public abstract class NSeries
	{
		internal readonly List<NDataPoint> DataPoints = new List<NDataPoint>();
		public string Name { get; set; }
		public NDataLabelStyle DataLabelStyle { get; } = new NDataLabelStyle();
		public NSeriesLegend Legend { get; } = new NSeriesLegend();
		public NStrokeStyle BorderStyle { get; } = new NStrokeStyle();
		public NFillStyle FillStyle { get; set; }
		public NShadowStyle ShadowStyle { get; } = new NShadowStyle();
		public void AddDataPoint(NDataPoint dataPoint) { DataPoints.Add(dataPoint); }
	}

	public class NPieSeries : NSeries
	{
		public PieStyle PieStyle { get; set; }
		public float BeginAngle { get; set; }
		public float TotalAngle { get; set; }
		public PieLabelMode LabelMode { get; set; }
	}

	public class NBarSeries : NSeries
	{
		public MultiBarMode MultiBarMode { get; set; }
		public float WidthPercent { get; set; }
		public float DepthPercent { get; set; }
		public BarShape BarShape { get; set; }
	}

	public class NLineSeries : NSeries
	{
		public bool InflateMargins { get; set; }
		public LineSegmentShape LineSegmentShape { get; set; }
		public NMarkerStyle MarkerStyle { get; } = new NMarkerStyle();
	}

	public class NSeriesCollection : List<NSeries>
	{
		public NSeries Add(SeriesType type)
		{
			NSeries series = type == SeriesType.Pie ? new NPieSeries() : type == SeriesType.Bar ? (NSeries)new NBarSeries() : new NLineSeries();
			Add(series);
			return series;
		}
	}

	public class NAxisLabels : List<string> { }

	public class NDimensionScale { public bool AutoLabels { get; set; } = true; }

	public class NNumericScale
	{
		public bool RoundToTickMin { get; set; }
		public bool RoundToTickMax { get; set; }
	}

	public class NAxis
	{
		public bool Visible { get; set; } = true;
		public NDimensionScale DimensionScale { get; } = new NDimensionScale();
		public NNumericScale NumericScale { get; } = new NNumericScale();
		public NAxisLabels Labels { get; } = new NAxisLabels();
		public int StaggerLevels { get; set; }
		public bool StaggerTexts { get; set; }
	}

	public class NProjection
	{
		public float Rotation { get; set; }
		public float Elevation { get; set; }
		public ProjectionType Type { get; set; }
	}

	public class NChart
	{
		private readonly Dictionary<StandardAxis, NAxis> _axes = new Dictionary<StandardAxis, NAxis>();
		public BoundsMode BoundsMode { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public float Depth { get; set; }
		public NProjection Projection { get; } = new NProjection();
		public NSeriesCollection Series { get; } = new NSeriesCollection();

		public NAxis Axis(StandardAxis axis)
		{
			NAxis result;
			if (!_axes.TryGetValue(axis, out result))
				_axes[axis] = result = new NAxis();
			return result;
		}
	}

	public class NPieChart : NChart { }

	public class NChartCollection : List<NChart> { }
}
