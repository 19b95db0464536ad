/*
 * Turns cube queries into presentation output for the owning BIViewer control. Each path opens a
 * connection through the viewer's OlapHelper, builds MDX text from a QueryBuilder and runs it.
 * RenderTable fills a DataTable and renders an ASP.NET GridView into an HTML string. RenderQuery
 * reads the result as XML and hands it to TransformToHtml, which applies an embedded XSLT and
 * gives it an OlapXPathExtension for per-cell and timeout callbacks. RenderReport chains
 * RenderQuery into ApplyPdfTransform and loads the resulting XML into a Siberix report, and the
 * renderer keeps no state besides the viewer reference.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
using Microsoft.AnalysisServices.AdomdClient;
using Evnono.Web;

namespace App.CubeExplorer
{
    internal class BIViewerRenderer
    {
        /// <summary>
        /// The viewer supplies the connection helper, the UniqueID used in generated element ids,
        /// the render settings and the events raised while rendering.
        /// </summary>
        private BIViewer _viewerControl;

        public BIViewerRenderer(BIViewer viewerControl)
        {
            _viewerControl = viewerControl;
        }

        /// <summary>
        /// The GridView is never added to a page; it is only rendered into memory to get its
        /// markup. Exceptions propagate to the caller unchanged.
        /// </summary>
        internal string RenderTable( QueryBuilder commandTextBuilder )
        {
            string htmlResult = string.Empty;

            try
            {

                AdomdDataAdapter adapter = null;

                using (AdomdConnection conn = _viewerControl.OlapHelper.OpenConnection())
                {
                    string commandText = commandTextBuilder.BuildQuery();
                    
                    using (AdomdCommand command = new AdomdCommand(commandText, conn))
                    {

                        // The adapter runs the same command text on the open connection; Fill
                        // creates one DataColumn per returned column, whose Caption falls back to
                        // its ColumnName when no caption is set.
                        adapter = new AdomdDataAdapter(commandText, conn);
                        DataTable dataTable = new DataTable();
                        adapter.Fill(dataTable);

                        GridView gridview = new GridView();

                        //Set Gridview Properties
                        gridview.BackColor = System.Drawing.Color.White;
                        gridview.BorderColor = System.Drawing.ColorTranslator.FromHtml("#DEDFDE");
                        gridview.BorderStyle = BorderStyle.None;
                        gridview.BorderWidth = Unit.Pixel( 1 );
                        gridview.CellPadding = 4;
                        gridview.ForeColor = System.Drawing.Color.Black;
                        gridview.GridLines = GridLines.Vertical;

                        //Set Style Properties
                        gridview.FooterStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#CCCC99");
                        gridview.RowStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#F7F7DE");
                        gridview.RowStyle.Font.Size = FontUnit.Point(8);
                        gridview.SelectedRowStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#CE5D5A");
                        gridview.SelectedRowStyle.Font.Bold = true; 
                        gridview.SelectedRowStyle.ForeColor = System.Drawing.Color.White;
                        gridview.SelectedRowStyle.Font.Size = FontUnit.Point(8);
                        gridview.HeaderStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#6B696B");
                        gridview.HeaderStyle.Font.Bold = true;
                        gridview.HeaderStyle.ForeColor = System.Drawing.Color.White;
                        gridview.HeaderStyle.Font.Size = FontUnit.Point(8);
                        gridview.AlternatingRowStyle.BackColor = System.Drawing.Color.White;

                        // Columns are declared by hand so each header shows the column caption and
                        // binds by column name; AutoGenerateColumns is turned off below so the
                        // grid does not add a second copy of every column.
                        foreach (DataColumn dataColumn in dataTable.Columns)
                        {
                            BoundField column = new BoundField();

                            column.HeaderText = dataColumn.Caption;
                            column.DataField = dataColumn.ColumnName;
                            gridview.Columns.Add(column);
                        }

                        gridview.AutoGenerateColumns = false;
                        gridview.DataSource = dataTable;
                        gridview.DataBind();

                        // The StreamWriter must be flushed before ms.ToArray(), or buffered markup
                        // at the end would be missing; the bytes are then decoded with the same
                        // encoding the writer used to produce them.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (StreamWriter sw = new StreamWriter(ms))
                            {
                                using (HtmlTextWriter tw = new HtmlTextWriter(sw))
                                {
                                    gridview.RenderControl(tw);
                                    Encoding encoding = sw.Encoding;
                                    sw.Flush();
                                    htmlResult = encoding.GetString(ms.ToArray());
                                }
                            }
                        }

                    }

                    // Close(false) closes the connection without ending the server session.
                    conn.Close( false );

                }

            }
            catch (Exception)
            {
                throw;
            }

            return htmlResult;
        }

        /// <summary>
        /// Returns the HTML for the query result, followed by execution and render timing spans
        /// when the viewer's ShowQueryTimings is set and includeHeadTags is false. Any exception
        /// becomes the viewer's exception-detail markup instead of being thrown, so callers get a
        /// string either way.
        /// </summary>
        internal string RenderQuery( QueryBuilder commandTextBuilder, bool includeHeadTags, bool includeCellDetail )
        {

            StringBuilder result = new StringBuilder();

            try
            {

                // Ids are prefixed with the control's UniqueID so several viewers on one page get
                // distinct element ids; {0}, {1} and {2} take the TimeSpan's Minutes, Seconds and
                // Milliseconds components, so 75.25 seconds shows as 1 min, 15 sec, 250 ms.
                string queryTimer =
                    "<span class='TimingMsg' id='" + this._viewerControl.UniqueID + "_BIExecutionTime'>Execution Time: {0} min, {1} sec, {2} ms</span>";


                string renderTimer =
                    "<span> / </span><span class='TimingMsg' id='" + this._viewerControl.UniqueID + "_BIRenderTime'>Render Time: {0} min, {1} sec, {2} ms</span>";


                TimeSpan? queryTime;
                TimeSpan? renderTime;

                System.Xml.XmlReader reader = null;

                using (AdomdConnection conn = this._viewerControl.OlapHelper.OpenConnection())
                {
                    string commandText = commandTextBuilder.BuildQuery();

                    using (AdomdCommand command = new AdomdCommand(commandText, conn))
                    {

                        // Execution time covers only ExecuteXmlReader; render time covers reading
                        // the XML into a document and running the stylesheet.
                        DateTime dtstart = DateTime.Now;

                        reader = command.ExecuteXmlReader();

                        queryTime = DateTime.Now - dtstart;
    
                        DateTime dtrender = DateTime.Now;

                        // Disposing the reader straight after the transform releases it before the
                        // connection is closed below.
                        using (reader)
                            result.Append(TransformToHtml(reader, includeHeadTags, includeCellDetail));

                        renderTime = DateTime.Now - dtrender;

                        // includeHeadTags is the same flag the stylesheet receives as IsSubQuery,
                        // so timings follow only output where that flag is false.
                        if (this._viewerControl.ShowQueryTimings && !includeHeadTags)
                        {
                            result.Append(string.Format(queryTimer, queryTime.Value.Minutes, queryTime.Value.Seconds, queryTime.Value.Milliseconds));
                            result.Append(string.Format(renderTimer, renderTime.Value.Minutes, renderTime.Value.Seconds, renderTime.Value.Milliseconds));
                        }

                    }
                    conn.Close(false);
                    
                }
            }
            catch (Exception ex)
            {
                // Because errors come back as markup, RenderReport passes that markup on as if it
                // were query output.
                return this._viewerControl.BuildExceptionDetails( ex );
            }

            return result.ToString();
            
        }

        /// <summary>
        /// Loads the whole XML result into an XPathDocument and applies an XSLT embedded in this
        /// assembly, chosen by includeCellDetail. The stylesheet gets the control id, header
        /// widths, cell-detail setting and subquery flag as parameters, and calls into an
        /// OlapXPathExtension bound to the urn:xpathfunctions namespace. When HasRenderEndEvent is
        /// true, the viewer's RenderEnd event is raised with the finished HTML before it is
        /// returned.
        /// </summary>
        internal string TransformToHtml( XmlReader reader, bool includeHeadTags, bool includeCellDetail )
        {

            string fullResult = string.Empty;

            XPathDocument mydoc = new XPathDocument(reader);
            Assembly myassembly = Assembly.GetExecutingAssembly();


            // A resource name that does not match an embedded file makes GetManifestResourceStream
            // return null, and the XmlTextReader constructor below then throws.
            string reportType = !includeCellDetail ? @"Evnono.Web.Resources.Xsl.HtmlTable.xslt" : @"Evnono.Web.Resources.Xsl.HtmlTableFull.xslt";

            using (Stream mystream = myassembly.GetManifestResourceStream( reportType ))
            {
                System.Xml.XmlTextReader read = new System.Xml.XmlTextReader(mystream);
                // Positions the reader on the xsl:stylesheet element so Load starts at the
                // stylesheet root and skips anything before it in the resource.
                read.ReadToDescendant("xsl:stylesheet");

                // The first argument disables the document() function and the second enables
                // embedded script blocks; Load rejects a stylesheet that uses scripts when they
                // are disabled.
                XsltSettings settings = new XsltSettings(false, true);

                XslCompiledTransform myxslt = new XslCompiledTransform();
                // With a null resolver, xsl:import and xsl:include references cannot be resolved.
                myxslt.Load(read, settings, null);

                XsltArgumentList xslArg = new XsltArgumentList();

                // A new extension is made for each transform, so its timing and timeout state
                // belong to this call only.
                OlapXPathExtension ext = new OlapXPathExtension( _viewerControl );

                xslArg.AddExtensionObject("urn:xpathfunctions", ext);
                // Every parameter is passed as a string except IsSubQuery, which reaches the
                // stylesheet as a boolean.
                xslArg.AddParam("ControlUniqueId", "", this._viewerControl.UniqueID);
                xslArg.AddParam("ColumnHeaderWidth", "", this._viewerControl.ColumnHeaderWidth.ToString());
                xslArg.AddParam("RowHeaderWidth", "", this._viewerControl.RowHeaderWidth.ToString());
                // This value comes from the viewer's IncludeCellDetail property; the
                // includeCellDetail argument only chooses which stylesheet is loaded.
                xslArg.AddParam("IncludeCellDetail", "", this._viewerControl.IncludeCellDetail.ToString());
                xslArg.AddParam("IsSubQuery", "", includeHeadTags);

                StringWriter writer = new StringWriter();
                try
                {

                    // The monitor brackets only the Transform call: StartRenderMonitor sets an
                    // expiry RenderTimeoutSeconds from now, which the stylesheet can test through
                    // IsRenderingExpired while it writes rows; if Transform throws,
                    // EndRenderMonitor is skipped.
                    ext.StartRenderMonitor();

                    try
                    {
                        myxslt.Transform(mydoc, xslArg, writer);
                    }
                    catch
                    {
                        throw;
                    }

                    ext.EndRenderMonitor();

                    // The text is taken before Close; disposing the writer again in finally has no
                    // further effect.
                    fullResult = writer.GetStringBuilder().ToString();

                    writer.Close();
                }
                finally
                {
                    // ensure that writer is disposed of if something unexpected occurs
                    if (writer != null) writer.Dispose();
                }
                
                mystream.Close();

                // The event args only expose the HTML for reading, so handlers cannot change the
                // string returned below.
                if (this._viewerControl.HasRenderEndEvent)
                {
                    BIViewerRenderEndEventArgs args = new BIViewerRenderEndEventArgs( fullResult );
                    this._viewerControl.OnRenderEnd( args );
                }

                
                return fullResult;
            }
        }

        /// <summary>
        /// Gets HTML from RenderQuery without head tags, strips &amp;nbsp; entities, runs it
        /// through the PDF stylesheet and loads the resulting XML into a new report object.
        /// </summary>
        internal Siberix.Report.Report RenderReport( QueryBuilder commandTextBuilder, bool includeCellDetail, string connectionString )
        {
            Siberix.Report.Report rpt = new Siberix.Report.Report();
            try
            {
                string res = this.RenderQuery( commandTextBuilder, false, includeCellDetail );

                // &nbsp; is an HTML entity that XML does not predefine, so it must be removed
                // before ApplyPdfTransform parses this text as XML.
                res = res.Replace( "&nbsp;", string.Empty );

                string reportXml = ApplyPdfTransform(res);

                StringReader sreader = new StringReader(reportXml);
                rpt.Load(sreader);
            }
            catch (Exception)
            {
                throw;
            }
            return rpt;
        }

        /// <summary>
        /// The fragment is wrapped in a root element so it parses as one XML document even with
        /// several top-level elements, such as a table followed by timing spans. Apart from that
        /// wrapper the input must be well-formed XML that uses only the predefined XML entities.
        /// </summary>
        internal string ApplyPdfTransform(string data)
        {
            string fullResult = string.Empty;

            StringReader srdr = new StringReader("<root>" + data + "</root>");
            XPathDocument mydoc = new XPathDocument(srdr);
            Assembly myassembly = Assembly.GetExecutingAssembly();

            using (Stream mystream = myassembly.GetManifestResourceStream("Evnono.Web.Resources.Xsl.PDF.xslt"))
            {
                System.Xml.XmlTextReader read = new System.Xml.XmlTextReader(mystream);
                read.ReadToDescendant("xsl:stylesheet");

                XsltSettings settings = new XsltSettings(false, true);

                XslCompiledTransform myxslt = new XslCompiledTransform();
                myxslt.Load(read, settings, null);

                XsltArgumentList xslArg = new XsltArgumentList();

                // Fixed widths of 100 are used here, whereas the HTML path reads the viewer's
                // ColumnHeaderWidth and RowHeaderWidth.
                xslArg.AddParam("ColumnHeaderWidth", "", "100");
                xslArg.AddParam("RowHeaderWidth", "", "100");

                using (StringWriter writer = new StringWriter())
                {

                    try
                    {
                        myxslt.Transform(mydoc, xslArg, writer);
                    }
                    catch
                    {
                        throw;
                    }

                    fullResult = writer.GetStringBuilder().ToString();

                    writer.Close();


                }
                mystream.Close();

            }

            return fullResult;
        }

    }
}
