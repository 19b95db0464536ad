/*
 * Turns the result of an MDX query against an Analysis Services cube into a Nevron web chart.
 * RenderFromCube opens an ADOMD connection and runs the query built by a QueryBuilder. It loads
 * the XML/A multidimensional dataset into an XmlDocument and hands it to CreateChart. CreateChart
 * applies the shared control look and dispatches on ChartType to one of the three Fill methods.
 * Each Fill method reads Axis0, Axis1 and Axis2 tuples with XPath, looks up each value by its
 * CellOrdinal in CellData, and adds data points, a header and a timestamp footer. Exceptions
 * inside each Fill method's try block are caught and discarded, and the control is returned as far
 * as it was built.
 */
using Nevron.Chart.WebForm;
using System;
using Nevron.GraphicsCore;
using Nevron.Chart;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using Evnono.Web;

using Microsoft.AnalysisServices.AdomdClient;

namespace App.CubeExplorer
{
    internal class ChartRenderer
    {
        BIViewer _viewerControl;
        /// <summary>
        /// Only keeps the viewer control it is given; no other setup happens, so the renderer is
        /// ready for use straight after construction.
        /// </summary>
        public ChartRenderer(BIViewer viewerControl)
        {
            _viewerControl = viewerControl;
        }
       
        /// <summary>
        /// This opens a connection per call and runs the query it is given. The whole XML/A result
        /// is loaded into memory before the chart is built. The connection and command are disposed
        /// even when loading or drawing throws.
        /// </summary>
        internal NChartControl RenderFromCube(QueryBuilder query, string connString, ChartType chartType, int width, int height, int rowProcessedInChart, ChartShowBy chartDataShow, string chartSubType, int threeDAngle, int threeDElevation)
        {
            NChartControl chart = null;

            using (AdomdConnection conn = new AdomdConnection(connString))
            {

                // The MDX text is built before the connection is opened, so a failure in
                // BuildQuery leaves the connection unopened.
                string mdx = query.BuildQuery();

                using (AdomdCommand adomdCommand = new AdomdCommand(mdx, conn))
                {
                    // Open must come before ExecuteXmlReader, because the command runs on the
                    // connection it was created with.
                    conn.Open();
                    // The raw XML/A response is kept as XML; the Fill methods query it by XPath in
                    // the mddataset namespace rather than through a CellSet.
                    System.Xml.XmlReader reader = adomdCommand.ExecuteXmlReader();
                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                    xDoc.Load(reader);
                    chart = CreateChart(xDoc, chartType, width, height, rowProcessedInChart, chartDataShow, chartSubType, threeDAngle, threeDElevation);
                }
            }

            // CreateChart always returns a new control, so chart is non-null whenever this line is
            // reached.
            return chart;
        }
        /// <summary>
        /// Builds a fresh control with the requested pixel size, the Agg render device, a gradient
        /// background and a hidden first legend, then lets one Fill method add the content. A
        /// chartType value outside the three cases (for example one cast from an integer) matches
        /// nothing, and the styled but empty control is returned.
        /// </summary>
        internal NChartControl CreateChart(System.Xml.XmlDocument xDoc, ChartType chartType, int width, int height, int rowProcessedInChart, ChartShowBy chartDataShow, string chartSubType, int threeDAngle, int threeDElevation)
        {

            NChartControl chartControl = new NChartControl();
            // Image files for the rendered chart are placed under this application-relative
            // virtual directory.
            chartControl.ServerSettings.TemporaryFileSettings.VirtualTempDirectory = "~//BIViewerTemp";
            chartControl.Width = width;
            chartControl.Height = height;
        
            // Each Fill method sets the Agg device again, so the value stays the same whichever
            // branch runs.
            chartControl.Settings.RenderDevice = RenderDevice.Agg;
            chartControl.BackgroundStyle.FillStyle = new NGradientFillStyle(GradientStyle.Horizontal, GradientVariant.Variant1, Color.LightSteelBlue, Color.White);
            // Legends[0] is hidden here; the pie and line Fill methods later set legend modes on
            // it but never make it visible again.
            NLegend legend = chartControl.Legends[0];
            legend.Visible= false;

            // Only pie and line read chartDataShow, only pie reads chartSubType, and only bar
            // reads the two 3D angles, so those arguments have no effect for the other types.
            switch (chartType)
            {
                case ChartType.Pie:
                    FillPieChart(xDoc, chartControl, width, height, rowProcessedInChart, chartDataShow, chartSubType);
                    break;

                case ChartType.Bar:
                    FillBarChart(xDoc, chartControl, width, height, rowProcessedInChart, threeDAngle, threeDElevation);
                    break;

                case ChartType.Line:
                    FillLineChart(xDoc, chartControl, width, height, rowProcessedInChart, chartDataShow);
                    break;


            }
           
            return chartControl;
        }
        /// <summary>
        /// Builds a single pie. Its slices are the tuples of one axis, and each slice's value comes
        /// from the first tuple of the other axis and the first Axis2 slice.
        /// </summary>
        internal NChartControl FillPieChart(System.Xml.XmlDocument xDoc, NChartControl chartControl, int width, int height, int rowProcessedInPie, ChartShowBy chartDataShow, string pieSubType)
        {

            // The cap of 15 matches the length of the GetPalette array, which the loop below
            // indexes by its counter; a request of 20 becomes 15, so index stays within 0 to 14.
            if (rowProcessedInPie >= 15)
            {
                rowProcessedInPie = 15;
            }

            chartControl.Settings.EnableJittering = true;
            chartControl.Settings.JitteringSteps = 3;

            chartControl.Settings.RenderDevice = RenderDevice.Agg;
            

            // This hatch fill replaces the gradient background that CreateChart set.
            chartControl.BackgroundStyle.FillStyle = new NHatchFillStyle(HatchStyle.DottedGrid, Color.White,Color.FromArgb(230,240,255));
         
            // Unlike bar and line, the pie empties the Charts collection first and then adds its
            // own NPieChart.
            chartControl.Charts.Clear();

            try
            {
                System.Xml.XmlNamespaceManager mgr = new System.Xml.XmlNamespaceManager(xDoc.NameTable);
                // Every XPath below uses the prefix x for the XML/A multidimensional dataset
                // namespace; without this mapping the queries match no nodes.
                mgr.AddNamespace("x", "urn:schemas-microsoft-com:xml-analysis:mddataset");

                System.Xml.XmlNodeList notationAxis0 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis0']/x:Tuples/x:Tuple", mgr);
                System.Xml.XmlNodeList notationAxis1 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis1']/x:Tuples/x:Tuple", mgr);
                System.Xml.XmlNodeList notationAxis2 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis2']/x:Tuples/x:Tuple", mgr);

                // These counts feed the cell-ordinal arithmetic, where countNotationAxis0 is the
                // step between one Axis1 tuple and the next.
                int countNotationAxis0 = notationAxis0 != null ? notationAxis0.Count : 0;
                int countNotationAxis1 = notationAxis1 != null ? notationAxis1.Count : 0;

                int countNotationAxis2 = notationAxis2 != null ? notationAxis2.Count : 0;

                Color[] colorList = GetPalette();
                
                System.Xml.XmlNodeList rowAndColumnToProcess = null;
                

                // Columns makes one slice per Axis1 tuple, reading down the first column; Rows
                // makes one slice per Axis0 tuple, reading across the first row.
                rowAndColumnToProcess = chartDataShow == ChartShowBy.Columns ? notationAxis1 : notationAxis0;
                
                NPieChart pieChart = new NPieChart();
                chartControl.Charts.Add(pieChart);

                // With BoundsMode None the explicit width and height set below are used instead of
                // automatic fitting.
                pieChart.BoundsMode = BoundsMode.None;
                pieChart.Width = 50;
                pieChart.Height = 50;

                NPieSeries pieSeries = (NPieSeries)pieChart.Series.Add(SeriesType.Pie);
                pieSeries.Legend.Mode = SeriesLegendMode.DataPoints;
                // Legend entries would show label and percentage, but Legends[0] was hidden in
                // CreateChart.
                pieSeries.Legend.Format = "<label> <percent>";

                // SmoothEdgePie is the default; a pieSubType that matches none of the three cases,
                // null included, leaves it in place.
                pieSeries.PieStyle = PieStyle.SmoothEdgePie;

                // Set pie specific properties
                switch (pieSubType)
                {
                    case "Pie":
                        pieSeries.PieStyle = PieStyle.Pie;
                        break;

                    case "SmoothEdgePie":
                        pieSeries.PieStyle = PieStyle.SmoothEdgePie;
                        break;

                    case "Torus":
                        pieSeries.PieStyle = PieStyle.Torus;
                        break;
                }
               
                pieSeries.BeginAngle = 0;
                pieSeries.TotalAngle = 360;

                pieSeries.LabelMode = PieLabelMode.Circular;
                pieSeries.DataLabelStyle.ArrowLength = 3;
                pieSeries.DataLabelStyle.ArrowPointerLength = 3;

                pieSeries.DataLabelStyle.Format = "<label>";
               
                string caption = null;

                // The header names the member held fixed: the first Axis0 tuple when slices come
                // from Axis1, otherwise the first Axis1 tuple. If that axis has no tuples the
                // indexer yields null, SelectSingleNode throws, and the catch returns the control
                // with an empty pie.
                if (chartDataShow == ChartShowBy.Columns)
                {

                    caption = notationAxis0[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;
                }
                else
                {
                    caption = notationAxis1[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;
                }
                // When a third axis exists, the caption of its first tuple is appended, giving for
                // example "Sales - Europe".
                if (notationAxis2.Count > 0)
                {
                    caption = caption + " - " + notationAxis2[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;
                }

                // The header is placed 2% of the parent's width and height in from the corner.
                NLabel header = chartControl.Labels.AddHeader(caption);
                header.TextStyle.BackplaneStyle.Visible = false;

                header.TextStyle.FontStyle.EmSize = new NLength(8);
                header.ContentAlignment = ContentAlignment.BottomRight;
                header.TextStyle.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Navy);
                header.TextStyle.ShadowStyle.Type = ShadowType.SinglePass;
                header.Location = new Nevron.GraphicsCore.NPointL(new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NRelativeUnit.ParentPercentage), new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NRelativeUnit.ParentPercentage));
                // The footer stamps the server's render time, formatted with the current thread
                // culture.
                NLabel footer = chartControl.Labels.AddFooter(DateTime.Now.ToString());
                footer.TextStyle.BackplaneStyle.Visible = false;

                footer.TextStyle.FontStyle.EmSize = new NLength(6);
                footer.TextStyle.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Navy);


                // When CellData holds no cells, a larger notice is added as a second header. The
                // loop below still runs and adds a zero-valued slice for each tuple.
                if (xDoc.SelectNodes("//x:CellData/x:Cell", mgr).Count==0)
                {
                    NLabel errorHeader = chartControl.Labels.AddHeader("No data found");
                    errorHeader.TextStyle.BackplaneStyle.Visible = false;
                    
                    errorHeader.TextStyle.FontStyle.EmSize = new NLength(15);
                    errorHeader.ContentAlignment = ContentAlignment.BottomRight;
                    errorHeader.TextStyle.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Navy);
                    errorHeader.TextStyle.ShadowStyle.Type = ShadowType.SinglePass;
                    errorHeader.Location = new Nevron.GraphicsCore.NPointL(50, 50);
                    
                }


                // The loop stops at the capped count. Skipped tuples still use up an index, so
                // they count toward the cap and leave their palette colour unused.
                for (int index = 0; index < rowAndColumnToProcess.Count; index++)
                {
                    if (index >= rowProcessedInPie)
                        break;

                    System.Xml.XmlNode singleNotation = rowAndColumnToProcess[index];

                    // Tuples whose first member has MEMBER_TYPE 2 are left out; a tuple without
                    // that element is kept.
                    System.Xml.XmlNode memberTypeNode = singleNotation.SelectSingleNode("x:Member[1]/x:MEMBER_TYPE", mgr);

                    if (memberTypeNode != null)
                    {
                        // A non-numeric MEMBER_TYPE makes Int32.Parse throw, which ends filling
                        // through the catch with the slices added so far.
                        int memberTypeValue = Int32.Parse(memberTypeNode.InnerText);
                        if (memberTypeValue == 2)
                        {

                            continue;

                        }
                    }

                    // Each member caption is cut to 15 characters and followed by a space. For
                    // example, "Accessories" and "CaliforniaNorthRegion" give "Accessories
                    // CaliforniaNorth " with the trailing space kept.
                    System.Xml.XmlNodeList captionNodeList = singleNotation.SelectNodes("x:Member/x:Caption", mgr);
                    string categoryName = string.Empty;
                    foreach (System.Xml.XmlNode captionNode in captionNodeList)
                    {
                        if (captionNode.InnerText.Length > 15)
                        {
                            categoryName += captionNode.InnerText.Substring(0, 15) + " ";
                        }
                        else
                        {
                            categoryName += captionNode.InnerText + " ";
                        }
                    }

                    // Both branches give (index, 0) for Rows and (0, index) for Columns, so every
                    // point lies in the first row or the first column of the grid.
                    int axis0Index = 0;
                    int axis1Index = 0;
                    if (countNotationAxis2 == 0)
                    {
                        axis0Index = chartDataShow == ChartShowBy.Rows ? index : 0;
                        axis1Index = chartDataShow == ChartShowBy.Rows ? 0 : index;
                    }
                    else
                    {
                        axis0Index = chartDataShow == ChartShowBy.Columns ? 0 : index;
                        axis1Index = chartDataShow == ChartShowBy.Rows ? 0 : index;
                    }

                    // Only the first Axis2 slice is ever read.
                    int axis2Index = 0;

                    // With 4 Axis0 tuples and Columns, index 2 gives 0 + 2 * 4 + 0 = 8, the first
                    // cell of the third row.
                    int cellOrdinal=axis0Index+axis1Index*(countNotationAxis0)+axis2Index*(countNotationAxis1*countNotationAxis0);

                    //Search correct value with Cell Ordinal
                    System.Xml.XmlNode valueNode = xDoc.SelectSingleNode("//x:CellData/x:Cell[@CellOrdinal='" + cellOrdinal + "']/x:Value", mgr);

                    // Create a data point
                    double dataPointValue = 0;
                    // A cell with no element in CellData, or no Value child, is plotted as 0.
                    if (valueNode != null)
                    {
                        // The server writes cell values with the invariant culture.
                        dataPointValue = Double.Parse(valueNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // Each slice takes the palette colour at its tuple index; the cap above keeps
                    // index below 15.
                    pieSeries.AddDataPoint(new NDataPoint(dataPointValue, categoryName,new Nevron.GraphicsCore.NColorFillStyle(colorList[index])));
                
                }

                
            }
           
            catch (Exception ex)
            {
            }

            return chartControl;

        }



        /// <summary>
        /// Plots one bar series per Axis1 tuple with one bar per Axis0 tuple, in 3D. Rows are
        /// labelled on the secondary dimension axis and columns on the primary one.
        /// </summary>
        internal NChartControl FillBarChart(System.Xml.XmlDocument xDoc, NChartControl chartControl, int width, int height, int rowProcessedInBar, int threeDAngle, int threeDElevation)
        {
            chartControl.Settings.EnableJittering = true;
            chartControl.Settings.JitteringSteps = 3;

            chartControl.Settings.RenderDevice = RenderDevice.Agg;
            chartControl.BackgroundStyle.FillStyle = new NHatchFillStyle(HatchStyle.DottedGrid, Color.White, Color.FromArgb(230, 240, 255));


            try
            {
                System.Xml.XmlNamespaceManager mgr = new System.Xml.XmlNamespaceManager(xDoc.NameTable);
                mgr.AddNamespace("x", "urn:schemas-microsoft-com:xml-analysis:mddataset");
                // Works on the first chart already in the control instead of adding one; unlike
                // the pie, the collection is not cleared first.
                NChart chart = chartControl.Charts[0];

                chart.BoundsMode = BoundsMode.Fit;

                // Turn off display of automatic labels on chart axis
                chart.Axis(StandardAxis.PrimaryDimension).DimensionScale.AutoLabels = false;
                // Labels are added by hand below, so with automatic labels off only those appear.
                chart.Axis(StandardAxis.PrimaryDimension).Labels.Clear();
                // The parameter named threeDElevation goes to Rotation and threeDAngle goes to
                // Elevation. Callers must pass their values in this order.
                chart.Projection.Rotation = threeDElevation;
                chart.Projection.Elevation = threeDAngle;
                chart.Projection.Type = ProjectionType.Projection3d;
                // Turn off display of automatic labels on chart dimension axis
                chart.Axis(StandardAxis.SecondaryDimension).DimensionScale.AutoLabels = false;
                chart.Axis(StandardAxis.SecondaryDimension).Labels.Clear();
                System.Xml.XmlNodeList notationAxis0 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis0']/x:Tuples/x:Tuple", mgr);
                System.Xml.XmlNodeList notationAxis1 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis1']/x:Tuples/x:Tuple", mgr);
                System.Xml.XmlNodeList notationAxis2 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis2']/x:Tuples/x:Tuple", mgr);

                int countNotationAxis0 = notationAxis0 != null ? notationAxis0.Count : 0;
                int countNotationAxis1 = notationAxis1 != null ? notationAxis1.Count : 0;

                // Depth grows with the row count: 3 Axis1 tuples give a depth of 30.
                chart.Depth = 10 * notationAxis1.Count;
                string caption = string.Empty;

                // The header uses the first Axis2 caption when a third axis exists, otherwise the
                // first Axis0 caption; ChartShowBy plays no part here. An empty Axis0 makes the
                // indexer return null and the lookup throw, leaving the chart unfilled.
                if (notationAxis2.Count > 0)
                {
                    caption = notationAxis2[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;

                    
                }
                else
                {
                    caption = notationAxis0[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;
                    
                }
                NLabel header = chartControl.Labels.AddHeader(caption);
                header.TextStyle.BackplaneStyle.Visible = false;

                header.TextStyle.FontStyle.EmSize = new NLength(8);
                header.ContentAlignment = ContentAlignment.BottomRight;
                header.TextStyle.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Navy);
                header.TextStyle.ShadowStyle.Type = ShadowType.SinglePass;
                header.Location = new Nevron.GraphicsCore.NPointL(new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NRelativeUnit.ParentPercentage), new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NRelativeUnit.ParentPercentage));
                NLabel footer = chartControl.Labels.AddFooter(DateTime.Now.ToString());
                footer.TextStyle.BackplaneStyle.Visible = false;

                footer.TextStyle.FontStyle.EmSize = new NLength(6);
                footer.TextStyle.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Navy);


                // Every Axis1 tuple becomes a series; rows have no cap and no MEMBER_TYPE check.
                for (int index = 0; index < notationAxis1.Count; index++)
                {

                    System.Xml.XmlNode notationRow = notationAxis1[index];
                    NBarSeries barSeries = (NBarSeries)chart.Series.Add(Nevron.Chart.SeriesType.Bar);

                    barSeries.MultiBarMode = MultiBarMode.Series;

                    // The index is appended to the text "Bar1", so names run Bar10, Bar11 and so
                    // on, and index 12 gives Bar112.
                    barSeries.Name = "Bar1" + index.ToString();

                    

                    barSeries.DataLabelStyle.Visible = false;

                    barSeries.BorderStyle.Color = Color.FromArgb(255,230,230);


                    // All series share the same crimson fill at 20% transparency; rows differ only
                    // by their depth-axis labels.
                    barSeries.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Crimson);
                    barSeries.FillStyle.SetTransparencyPercent(20);


                    barSeries.WidthPercent =75;
                    barSeries.DepthPercent = 75;
                    barSeries.BarShape = BarShape.ThreeSideRounded;


                    // Row captions get the same 15-character cut as pie and line labels before
                    // being added as one depth-axis label.
                    System.Xml.XmlNodeList captionNodeList = notationRow.SelectNodes("x:Member/x:Caption", mgr);
                    string categoryName = string.Empty;
                    foreach (System.Xml.XmlNode captionNode in captionNodeList)
                    {
                        if (captionNode.InnerText.Length > 15)
                        {
                            categoryName += captionNode.InnerText.Substring(0, 15) + " ";
                        }
                        else
                        {
                            categoryName += captionNode.InnerText + " ";
                        }
                    }
                    // One label is added per series, in series order, so label n names series n.
                    chart.Axis(StandardAxis.SecondaryDimension).Labels.Add(categoryName.TrimEnd());

                    
                 

                    //Select column index and get label;
                    System.Xml.XmlNodeList columnNotationList = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis0']/x:Tuples/x:Tuple", mgr);

                    
                    
                    // The loop stops once i reaches rowProcessedInBar. No 15-item cap applies here,
                    // because bars use a single fill colour.
                    for (int i = 0; i < columnNotationList.Count; i++)
                    {
                        if (i >= rowProcessedInBar)
                        {
                            break;
                        }
                        System.Xml.XmlNode columnNotation = columnNotationList[i];
                        // Columns whose first member has MEMBER_TYPE 2 are skipped in every row,
                        // so their label and bars are dropped together and stay aligned. They
                        // still count toward rowProcessedInBar.
                        System.Xml.XmlNode memberTypeNode = columnNotation.SelectSingleNode("x:Member[1]/x:MEMBER_TYPE", mgr);
                        if (memberTypeNode != null)
                        {
                            int memberTypeValue = Int32.Parse(memberTypeNode.InnerText);
                            if (memberTypeValue == 2)
                            {
                                continue;

                            }
                        }
                        
                        // Column labels are added only while filling the first series, since every
                        // series shares the same columns. Unlike row labels, these captions are
                        // not cut to 15 characters.
                        if (index == 0)
                        {
                            System.Xml.XmlNodeList columnCaptionNodeList = columnNotation.SelectNodes("x:Member/x:Caption", mgr);
                            string categoryNameMemberCaption = string.Empty;
                            
                            foreach (System.Xml.XmlNode captionNode in columnCaptionNodeList)
                            {
                                categoryNameMemberCaption += captionNode.InnerText + " ";
                            }
                            chart.Axis(StandardAxis.PrimaryDimension).Labels.Add(categoryNameMemberCaption.TrimEnd());
                            

                        }

                        int axis0Index = i;
                        int axis1Index = index;
                        int axis2Index = 0;

                        // The ordinal is i + index * countNotationAxis0: with 5 columns, row 1 and
                        // column 3 give ordinal 8.
                        int cellOrdinal = axis0Index + axis1Index * (countNotationAxis0) + axis2Index * (countNotationAxis1 * countNotationAxis0);

                        System.Xml.XmlNode valueNode = xDoc.SelectSingleNode("//x:CellData/x:Cell[@CellOrdinal='" + cellOrdinal + "']/x:Value", mgr);

                        // Create a data point
                        double dataPointValue = 0;
                        if (valueNode != null)
                        {
                            dataPointValue = Double.Parse(valueNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        // Bars carry only a value; what they show comes from the axis labels added
                        // above.
                        barSeries.AddDataPoint(new NDataPoint(dataPointValue));
                    }


                }

            
            }
            catch (Exception ex)
            {
            }

            return chartControl;

        }

        /// <summary>
        /// Plots one line across the tuples of the axis chosen by chartDataShow. Values come from
        /// the first row or the first column as in the pie, and the captions become X-axis labels.
        /// </summary>
        internal NChartControl FillLineChart(System.Xml.XmlDocument xDoc, NChartControl chartControl, int width, int height, int rowProcessedInLine, ChartShowBy chartDataShow)
        {

            // The cap of 15 applies here too, even though the line uses only colorList[0]; a
            // request of 40 still yields at most 15 points.
            if (rowProcessedInLine >= 15)
            {
                rowProcessedInLine = 15;
            }

            chartControl.Settings.EnableJittering = true;
            chartControl.Settings.JitteringSteps = 3;

            chartControl.Settings.RenderDevice = RenderDevice.Agg;

            // The legend mode is set on Legends[0], which stays hidden from CreateChart.
            chartControl.Legends[0].Mode = Nevron.Chart.LegendMode.SeriesLegends;
            chartControl.BackgroundStyle.FillStyle = new NHatchFillStyle(HatchStyle.DottedGrid, Color.White, Color.FromArgb(230, 240, 255));
            

            try
            {
            // Like the bar chart, the line works on the first chart already in the control.
            NChart chart = chartControl.Charts[0];

            chart.BoundsMode = BoundsMode.Fit;
            // The Y range is rounded out to whole ticks at both ends.
            chart.Axis(StandardAxis.PrimaryY).NumericScale.RoundToTickMin = true;
            chart.Axis(StandardAxis.PrimaryY).NumericScale.RoundToTickMax = true;
            chart.Axis(StandardAxis.SecondaryDimension).Visible =false;
            // Turn off display of automatic labels on chart axis
            chart.Axis(StandardAxis.PrimaryX).DimensionScale.AutoLabels = false;
            chart.Axis(StandardAxis.PrimaryX).Labels.Clear();
            // X labels alternate over two stagger levels.
            chart.Axis(StandardAxis.PrimaryX).StaggerLevels = 2;
            chart.Axis(StandardAxis.PrimaryX).StaggerTexts = true;
            System.Xml.XmlNamespaceManager mgr = new System.Xml.XmlNamespaceManager(xDoc.NameTable);
            mgr.AddNamespace("x", "urn:schemas-microsoft-com:xml-analysis:mddataset");

            System.Xml.XmlNodeList notationAxis0 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis0']/x:Tuples/x:Tuple", mgr);
            System.Xml.XmlNodeList notationAxis1 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis1']/x:Tuples/x:Tuple", mgr);
            System.Xml.XmlNodeList notationAxis2 = xDoc.SelectNodes("//x:Axes/x:Axis[@name='Axis2']/x:Tuples/x:Tuple", mgr);

            int countNotationAxis0 = notationAxis0 != null ? notationAxis0.Count : 0;
            int countNotationAxis1 = notationAxis1 != null ? notationAxis1.Count : 0;

            int countNotationAxis2 = notationAxis2 != null ? notationAxis2.Count : 0; 

            Color[] colorList = GetPalette();

            System.Xml.XmlNodeList rowAndColumnToProcess = null;


            // Same choice as the pie: Columns walks Axis1 down the first column, and Rows walks
            // Axis0 across the first row.
            rowAndColumnToProcess = chartDataShow == ChartShowBy.Columns ? notationAxis1 : notationAxis0;
            string caption = null;

            NLineSeries lineSeries = (NLineSeries)chart.Series.Add(SeriesType.Line);
            lineSeries.DataLabelStyle.Visible = false;
            // Data-point legend entries go to Legends[0], which is not visible.
            lineSeries.Legend.Mode = SeriesLegendMode.DataPoints;
            lineSeries.Legend.DisplayOnLegend = chartControl.Legends[0];
              lineSeries.BorderStyle.Width = new Nevron.GraphicsCore.NLength(1F, Nevron.GraphicsCore.NGraphicsUnit.Pixel);
              
            // The line's colour is the first palette entry.
            lineSeries.BorderStyle.Color =colorList[0];
            lineSeries.InflateMargins= true;
            lineSeries.LineSegmentShape = LineSegmentShape.Line;

            // Enable markers so that we can see individual points
            lineSeries.MarkerStyle.Visible = true;
            lineSeries.MarkerStyle.PointShape = PointShape.Hexagon;
            lineSeries.MarkerStyle.Height = 1;
            lineSeries.MarkerStyle.Width = 1;
            lineSeries.MarkerStyle.BorderStyle.Color = Color.ForestGreen;

            // Add a small shadow effect for the lines
            lineSeries.ShadowStyle.Type = ShadowType.SinglePass;
            lineSeries.ShadowStyle.Offset = new NPointL(new NLength(3, NGraphicsUnit.Pixel), new NLength(3, NGraphicsUnit.Pixel));
            lineSeries.ShadowStyle.FadeLength = new NLength(5, NGraphicsUnit.Pixel);
            // The shadow colour has an alpha of 55 out of 255, about 22% opacity.
            lineSeries.ShadowStyle.Color = Color.FromArgb(55, 0, 0, 0);
            

            // The header follows the pie rule: the fixed axis's first caption, plus the first
            // Axis2 caption if present. An empty fixed axis throws here, and the catch returns the
            // chart without points.
            if (chartDataShow == ChartShowBy.Columns)
            {
                caption = notationAxis0[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;
            }
            else
            {
                caption = notationAxis1[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;
            }
            if (notationAxis2.Count > 0)
            {
                caption = caption + " - " + notationAxis2[0].SelectSingleNode("x:Member[1]/x:Caption[1]", mgr).InnerText;
            }
            NLabel header = chartControl.Labels.AddHeader(caption);
            header.TextStyle.BackplaneStyle.Visible = false;
            
            header.TextStyle.FontStyle.EmSize = new NLength(8);
            header.ContentAlignment = ContentAlignment.BottomRight;
            header.TextStyle.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Navy);
            header.TextStyle.ShadowStyle.Type = ShadowType.SinglePass;
            header.Location = new Nevron.GraphicsCore.NPointL(new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NRelativeUnit.ParentPercentage), new Nevron.GraphicsCore.NLength(2, Nevron.GraphicsCore.NRelativeUnit.ParentPercentage));
            NLabel footer = chartControl.Labels.AddFooter(DateTime.Now.ToString());
            footer.TextStyle.BackplaneStyle.Visible = false;

            footer.TextStyle.FontStyle.EmSize = new NLength(6);
            footer.TextStyle.FillStyle = new Nevron.GraphicsCore.NColorFillStyle(Color.Navy);



                    // As in the pie, skipped tuples still use up an index and count toward the
                    // cap.
                    for (int index = 0; index < rowAndColumnToProcess.Count; index++)
                    {

                        if (index >= rowProcessedInLine)
                            break;

                        System.Xml.XmlNode singleNotation = rowAndColumnToProcess[index];

                        System.Xml.XmlNode memberTypeNode = singleNotation.SelectSingleNode("x:Member[1]/x:MEMBER_TYPE", mgr);

                        if (memberTypeNode != null)
                        {
                            int memberTypeValue = Int32.Parse(memberTypeNode.InnerText);
                            if (memberTypeValue == 2)
                            {

                                continue;

                            }
                        }

                        System.Xml.XmlNodeList captionNodeList = singleNotation.SelectNodes("x:Member/x:Caption", mgr);
                        string categoryName = string.Empty;
                        foreach (System.Xml.XmlNode captionNode in captionNodeList)
                        {
                            if (captionNode.InnerText.Length > 15)
                            {
                                categoryName += captionNode.InnerText.Substring(0, 15) + " ";
                            }
                            else
                            {
                                categoryName += captionNode.InnerText + " ";
                            }
                        }

                        // An X label is added only for tuples that are plotted, so labels stay in
                        // step with the data points.
                        chart.Axis(StandardAxis.PrimaryX).Labels.Add(categoryName.TrimEnd());


                        chart.Axis(StandardAxis.SecondaryDimension).Visible = false;
                        int axis0Index = 0;
                        int axis1Index = 0;
                        if (countNotationAxis2 == 0)
                        {
                            axis0Index = chartDataShow == ChartShowBy.Rows ? index : 0;
                            axis1Index = chartDataShow == ChartShowBy.Rows ? 0 : index;
                        }
                        else
                        {
                            axis0Index = chartDataShow == ChartShowBy.Columns ? 0 : index;
                            axis1Index = chartDataShow == ChartShowBy.Rows ? 0 : index;
                        }

                        int axis2Index = 0;

                        // With Rows, index 3 gives 3 + 0 * countNotationAxis0 = 3, the fourth cell
                        // of the first row.
                        int cellOrdinal = axis0Index + axis1Index * (countNotationAxis0) + axis2Index * (countNotationAxis1 * countNotationAxis0);

                        //Search correct value with Cell Ordinal
                        System.Xml.XmlNode valueNode = xDoc.SelectSingleNode("//x:CellData/x:Cell[@CellOrdinal='" + cellOrdinal + "']/x:Value", mgr);

                        // Create a data point
                        double dataPointValue = 0;
                        if (valueNode != null)
                        {
                            dataPointValue = Double.Parse(valueNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        }


                        // Points are appended in tuple order, and that order is their X position,
                        // matching the labels added above.
                        lineSeries.AddDataPoint(new NDataPoint(dataPointValue));

                    }
                }

            
            catch (Exception ex)
            {
            }

            return chartControl;
        }




        /// <summary>
        /// Each call builds a new array of 15 colours. That length is the bound the pie and line
        /// caps keep the loop index under.
        /// </summary>
        internal Color[] GetPalette()
        {
            Color[] colorList = new Color[15];

            colorList[0] = Color.Blue;
            colorList[1] = Color.Yellow;
            colorList[2] = Color.Red;
            colorList[3] = Color.Violet;
            colorList[4] = Color.Green;
            colorList[5] = Color.Orange;
            colorList[6] = Color.Indigo;
            colorList[7] = Color.Brown;
            colorList[8] = Color.Firebrick;
            colorList[9] = Color.Gold;
            colorList[10] = Color.Gray;
            colorList[11] = Color.Honeydew;
            colorList[12] = Color.LightBlue;
            colorList[13] = Color.LightSeaGreen;
            colorList[14] = Color.Thistle;

            return colorList;
        }
        /// <summary>
        /// Columns takes points from Axis1 tuples down the first column, and Rows takes them from
        /// Axis0 tuples across the first row. Only the pie and line charts read it.
        /// </summary>
        public enum ChartShowBy
        {
            Columns,
            Rows
        }
        /// <summary>
        /// Chooses which Fill method CreateChart calls.
        /// </summary>
        public enum ChartType
        {
            Pie,
            Bar,
            Line
        }
    }
}
