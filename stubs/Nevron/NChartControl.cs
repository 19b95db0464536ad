// Plain stand-in for Nevron's web chart control. It draws no picture: rendering writes an HTML fragment of the
// control's size holding the header and footer texts and, for each chart and series, its data points in order.
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nevron.GraphicsCore;

namespace Nevron.Chart.WebForm
{
	/// <summary>
	/// Renders a div of class NChart holding text tables rather than a chart picture; settings,
	/// background and legends are kept but never read.
	/// </summary>
	public class NChartControl : WebControl
	{
		public NChartControl()
		{
			Charts.Add(new NChart());
			Legends.Add(new NLegend());
		}

		public NServerSettings ServerSettings { get; } = new NServerSettings();
		public NSettings Settings { get; } = new NSettings();
		public NBackgroundStyle BackgroundStyle { get; } = new NBackgroundStyle();
		public NLegendCollection Legends { get; } = new NLegendCollection();
		public NChartCollection Charts { get; } = new NChartCollection();
		public NLabelCollection Labels { get; } = new NLabelCollection();

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "NChart");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (NLabel label in Labels.Headers)
				writer.Write("<div class=\"NChartHeader\">" + HttpUtility.HtmlEncode(label.Text) + "</div>");
			foreach (NChart chart in Charts)
			{
				// A point's own label comes first, then the label at its index on PrimaryX if
				// PrimaryX has any labels, else on PrimaryDimension.
				NAxis categories = chart.Axis(StandardAxis.PrimaryX).Labels.Count > 0 ? chart.Axis(StandardAxis.PrimaryX) : chart.Axis(StandardAxis.PrimaryDimension);
				NAxisLabels seriesNames = chart.Axis(StandardAxis.SecondaryDimension).Labels;
				for (int s = 0; s < chart.Series.Count; s++)
				{
					NSeries series = chart.Series[s];
					string name = s < seriesNames.Count ? seriesNames[s] : series.Name;
					writer.Write("<table class=\"NChartSeries\" title=\"" + HttpUtility.HtmlAttributeEncode(name ?? series.GetType().Name) + "\">");
					for (int p = 0; p < series.DataPoints.Count; p++)
					{
						NDataPoint point = series.DataPoints[p];
						string label = point.Label ?? (p < categories.Labels.Count ? categories.Labels[p] : string.Empty);
						writer.Write("<tr><td>" + HttpUtility.HtmlEncode(label.TrimEnd()) + "</td><td>" +
							point.Value.ToString(CultureInfo.InvariantCulture) + "</td></tr>");
					}
					writer.Write("</table>");
				}
			}
			foreach (NLabel label in Labels.Footers)
				writer.Write("<div class=\"NChartFooter\">" + HttpUtility.HtmlEncode(label.Text) + "</div>");
		}
	}

	public class NServerSettings
	{
		public NTemporaryFileSettings TemporaryFileSettings { get; } = new NTemporaryFileSettings();
	}

	public class NTemporaryFileSettings
	{
		public string VirtualTempDirectory { get; set; }
	}

	public class NSettings
	{
		public RenderDevice RenderDevice { get; set; }
		public bool EnableJittering { get; set; }
		public int JitteringSteps { get; set; }
	}

	public class NBackgroundStyle
	{
		public NFillStyle FillStyle { get; set; }
	}
}
