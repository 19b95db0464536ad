/*
 * Turns BIViewer settings XML into MDX, runs it through ADOMD.NET and returns the results as a
 * DataTable, CSV text or an HTML table. LoadSettings must run first, filling the cube name, the
 * empty and drillthrough flags, both axes, the measures and the filters that BuildQuery reads. The
 * filter collection is shared: a filter on an axis hierarchy is placed on that axis and marked
 * applied, and only the rest reach the WHERE clause. ExecuteQuery, BuildCsv and ExecuteHtml all
 * flatten results through ConvertCellSet.
 */
#region Using Statements

using System;
using System.Data;
using System.Windows.Forms;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Resources;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms.Design;
using System.Xml;

using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;

#endregion

namespace App.CubeExplorer
{
    /// <summary>
    /// Builds and runs the MDX queries for the BIViewer.
    /// </summary>
    internal class QueryBuilder
    {
        #region Enumerations
        public enum QueryOutputType
        {
            CellSet,
            DataTable,
            Html,
            CommaDelimited,
            Chart
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// The control this builder serves. It raises the pre-query event and supplies the OLAP
        /// connection and the trial flag.
        /// </summary>
        private Evnono.Web.BIViewer _parent;
        private string _cubeName;
        private bool _showEmptyColumns;
        private bool _showEmptyRows;
        private bool _isDrillThrough;
        #endregion

        #region Objects
        /// <summary>
        /// Measure unique names in the order they were read from the settings. They become the
        /// measures set, each passed through QuoteName.
        /// </summary>
        private List<string> _measures = new List<string>();
        /// <summary>
        /// Created lazily by ColumnsAxis and RowsAxis. Each AxisCollection holds this builder as
        /// owner so its dimensions can consult Filters.
        /// </summary>
        private AxisCollection _columnsAxis;
        private AxisCollection _rowsAxis;
        /// <summary>
        /// Created lazily with this builder as owner. BuildQuery sets IsApplied on every filter it
        /// places on an axis.
        /// </summary>
        private Evnono.Web.MDXFilterCollection _mdxFilters;
        #endregion

        public QueryBuilder(Evnono.Web.BIViewer context)
        {
            _parent = context;
        }

        #region Properties

        public AxisCollection ColumnsAxis
        {
            get
            {
                if (_columnsAxis == null)
                {
                    _columnsAxis = new AxisCollection(this);
                }
                return _columnsAxis;
            }
        }

        public AxisCollection RowsAxis
        {
            get
            {
                if (_rowsAxis == null)
                {
                    _rowsAxis = new AxisCollection(this);
                }
                return _rowsAxis;
            }
        }

        public List<string> Measures
        {
            get { return _measures; }
        }

        public Evnono.Web.MDXFilterCollection Filters
        {
            get
            {
                if (_mdxFilters == null)
                {
                    _mdxFilters = new Evnono.Web.MDXFilterCollection(this);
                }
                return _mdxFilters;
            }
        }

        public string CubeName
        {
            get { return _cubeName; }
            set { _cubeName = value; }
        }

        public bool ShowEmptyColumns
        {
            get { return _showEmptyColumns; }
            set { _showEmptyColumns = value; }
        }

        public bool ShowEmptyRows
        {
            get { return _showEmptyRows; }
            set { _showEmptyRows = value; }
        }

        public bool IsDrillthrough
        {
            get { return _isDrillThrough; }
            set { _isDrillThrough = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the settings from the Client XML parameter string.
        /// </summary>
        /// <param name="settingsXml"></param>
        public void LoadSettings(string settingsXml)
        {
            #region Load and process the BIVControl settings
            // SAMPLE:
            // <BIViewerSettings>
            //   <Cube id="CubeName" />
            //   <Columns showEmpty="True|False">
            //       <Dimension id="MDXDimensionUniqueName" />
            //   </Columns>
            //   <Rows showEmpty="True|False">
            //       <Dimension id="MDXDimensionUniqueName" />
            //   </Rows>
            //   <Measures>
            //       <Measure id="MDXMeasureUniqueName" />
            //   </Measures>
            //   <Filters>
            //       <Filter>
            //           <Item id="MDXMemberUniqueName" />
            //       </Filter>
            //   </Filters>
            // </BIViewerSettings>

            XmlDocument xdSettingsXml = new XmlDocument();

            // A malformed document is rethrown as ApplicationException with the parser error as
            // the inner exception. The lookups below still throw their own exceptions.
            try
            {
                xdSettingsXml.LoadXml(settingsXml);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Could not load settings xml.", e);
            }

            XmlNodeList nlSelected = null;

            // The Cube id attribute is required: when it is missing, SelectSingleNode returns null
            // and .Value throws NullReferenceException.
            CubeName = xdSettingsXml.SelectSingleNode("BIViewerSettings/Cube/@id").Value;

            // showEmpty is optional, and the current flag stays as it is when the attribute is
            // absent. When it is present, bool.Parse accepts only True or False in any letter case
            // and throws FormatException for anything else.
            XmlNode xnShowEmpty = xdSettingsXml.SelectSingleNode("BIViewerSettings/Columns/@showEmpty");
            if (xnShowEmpty != null)
            {
                ShowEmptyColumns = bool.Parse(xnShowEmpty.Value);
            }

            xnShowEmpty = xdSettingsXml.SelectSingleNode("BIViewerSettings/Rows/@showEmpty");
            if (xnShowEmpty != null)
            {
                ShowEmptyRows = bool.Parse(xnShowEmpty.Value);
            }

            // The drillthrough option sits under an Options element that the sample above leaves
            // out. As with showEmpty, the flag is unchanged when the attribute is absent.
            XmlNode xnDrillThrough = xdSettingsXml.SelectSingleNode("BIViewerSettings/Options/@drillthrough");
            if (xnDrillThrough != null)
            {
                IsDrillthrough = bool.Parse(xnDrillThrough.Value);
            }

            #region Columns and Dimensions
            // Dimensions are appended, so calling LoadSettings twice on the same builder adds the
            // axes again instead of replacing them. Each AxisDimension reads its id and any child
            // Item members from its node.
            nlSelected = xdSettingsXml.SelectNodes("BIViewerSettings/Columns/Dimension");
            for (int x = 0; x < nlSelected.Count; x++)
            {
                ColumnsAxis.Add(new AxisDimension(this, nlSelected[x]));
            }
            #endregion

            #region Rows and Dimensions
            nlSelected = xdSettingsXml.SelectNodes("BIViewerSettings/Rows/Dimension");
            for (int x = 0; x < nlSelected.Count; x++)
            {
                RowsAxis.Add(new AxisDimension(this, nlSelected[x]));
            }
            #endregion

            #region Measures
            // Selects the id attributes directly, so a Measure element without an id is skipped.
            // Measures are appended to any already present.
            nlSelected = xdSettingsXml.SelectNodes("BIViewerSettings/Measures/Measure/@id");
            for (int x = 0; x < nlSelected.Count; x++)
            {
                Measures.Add(nlSelected[x].Value);
            }
            #endregion

            #region Filters
            // Filters that fail to load are left out of the collection. The flag LoadNodes returns
            // is not checked here.
            nlSelected = xdSettingsXml.SelectNodes("BIViewerSettings/Filters/Filter");
            Filters.LoadNodes(nlSelected);
            #endregion
            #endregion
        }

        /// <summary>
        /// Generates an MDX Query using the assigned instance properties.
        /// </summary>
        /// <returns></returns>
        public string BuildQuery()
        {
            // Handlers of the viewer's pre-query event receive this builder. They can set
            // CancelQuery, in which case BuildQuery returns an empty string.
            Evnono.Web.BIViewerPreQueryEventArgs preQueryArgs = new Evnono.Web.BIViewerPreQueryEventArgs(this);
            _parent.OnPreQuery(preQueryArgs);
            if (preQueryArgs.CancelQuery)
            {
                return String.Empty;
            }

            StringBuilder mdxQuery = new StringBuilder();
            String mdxAxisColumns = String.Empty;
            String mdxAxisRows = String.Empty;
            String mdxAxisMeasures = String.Empty;
            String mdxFilters = String.Empty;

            int numColumnDims = this.ColumnsAxis.Count;
            // With more than one dimension the axis becomes CROSSJOIN ( a, b, ... ). A single
            // dimension is written without the wrapper, and no dimensions leave the string empty.
            if (this.ColumnsAxis.Count > 1)
            {
                mdxAxisColumns += "CROSSJOIN ( ";
            }
            for (int i = 0; i < this.ColumnsAxis.Count; i++)
            {
                // Determine: Does this axis need the default members specified?
                String currentDim = this.ColumnsAxis[i].UniqueName;
                Evnono.Web.MDXFilterCollection hierMembers = this.Filters.FindByHierarchy(currentDim);
                // Three cases are checked in order: listed members with no filter, a filter on
                // this hierarchy, or neither. For [Time] with no filter and no members the result
                // is ADDCALCULATEDMEMBERS ( { [Time].CHILDREN } ).
                if (hierMembers.Count == 0 && this.ColumnsAxis[i].MDXMembers.Count > 0)
                {
                    // The axis needs the members specified
                    mdxAxisColumns += " ADDCALCULATEDMEMBERS ( { ";

                    MemberCollection mbrColl = this.ColumnsAxis[i].MDXMembers;
                    for (int c = 0; c < mbrColl.Count; c++)
                    {
                        // Member unique names are written as stored, without QuoteName, and
                        // separated by commas.
                        mdxAxisColumns += mbrColl[c].UniqueName;

                        if (c + 1 < mbrColl.Count)
                        {
                            mdxAxisColumns += ", ";
                        }
                    }

                    mdxAxisColumns += " } ) ";
                }
                else if (hierMembers.Count > 0)
                {
                    mdxAxisColumns += " ADDCALCULATEDMEMBERS ( { " +
                        hierMembers[0].ToString() +
                        " } ) ";
                    // Marking the filter applied keeps it out of the WHERE clause built later,
                    // because the hierarchy is already restricted on this axis. Only the first
                    // matching filter is used.
                    hierMembers[0].IsApplied = true;
                }
                else
                {
                    // QuoteName keeps an already bracketed name such as [Time] and brackets a bare
                    // one such as Time.
                    mdxAxisColumns += " ADDCALCULATEDMEMBERS ( { " + QuoteName(currentDim) + ".CHILDREN } ) ";
                }
                if (i + 1 < this.ColumnsAxis.Count)
                {
                    mdxAxisColumns += ", ";
                }
            }
            if (this.ColumnsAxis.Count > 1)
            {
                mdxAxisColumns += " ) ";
            }

            // Rows are built the same way as the columns above, with the same CROSSJOIN, member,
            // filter and CHILDREN cases.
            int numRowDims = this.RowsAxis.Count;
            if (this.RowsAxis.Count > 1)
            {
                mdxAxisRows += "CROSSJOIN ( ";
            }
            for (int i = 0; i < this.RowsAxis.Count; i++)
            {
                // Determine: Does this axis need the default members specified?
                String currentDim = this.RowsAxis[i].UniqueName;
                Evnono.Web.MDXFilterCollection hierMembers = this.Filters.FindByHierarchy(currentDim);
                if (hierMembers.Count == 0 && this.RowsAxis[i].MDXMembers.Count > 0)
                {
                    // The axis needs the members specified
                    mdxAxisRows += " ADDCALCULATEDMEMBERS ( { ";

                    MemberCollection mbrColl = this.RowsAxis[i].MDXMembers;
                    for (int c = 0; c < mbrColl.Count; c++)
                    {
                        mdxAxisRows += mbrColl[c].UniqueName;

                        if (c + 1 < mbrColl.Count)
                        {
                            mdxAxisRows += ", ";
                        }
                    }

                    mdxAxisRows += " } ) ";
                }
                else if (hierMembers.Count > 0)
                {
                    mdxAxisRows += " ADDCALCULATEDMEMBERS ( { " +
                        hierMembers[0].ToString() +
                        " } ) ";
                    // Same reason as for the columns: this filter is now consumed by the rows
                    // axis.
                    hierMembers[0].IsApplied = true;
                }
                else
                {
                    mdxAxisRows += " ADDCALCULATEDMEMBERS ( { " + QuoteName(currentDim) + ".CHILDREN } ) ";
                }
                if (i + 1 < this.RowsAxis.Count)
                {
                    mdxAxisRows += ", ";
                }
            }
            if (this.RowsAxis.Count > 1)
            {
                mdxAxisRows += " ) ";
            }

            // Measures become { [M1], [M2] }. With no measures this is the empty set { }.
            mdxAxisMeasures += " { ";
            for (int i = 0; i < this.Measures.Count; i++)
            {
                mdxAxisMeasures += QuoteName(this.Measures[i]);
                if (i + 1 < this.Measures.Count)
                {
                    mdxAxisMeasures += ", ";
                }
            }
            mdxAxisMeasures += " } ";

            // This step must come after both axis loops, because those loops mark filters applied.
            // The remaining filters are joined with AND inside parentheses, so two filters give
            // WHERE { ( f1 AND f2 ) } and none gives no WHERE clause.
            Evnono.Web.MDXFilterCollection unappliedFilterCollection = this.Filters.FindAllUnapplied();
            mdxFilters = unappliedFilterCollection.ToString();
            if (mdxFilters.Length > 0)
            {
                mdxFilters = " WHERE { " + mdxFilters + " } ";
            }

            // NON EMPTY is written unless the matching show flag is true. It is only used in the
            // query shapes that place dimensions on an axis.
            String emptyColumnStart = this.ShowEmptyColumns ? String.Empty : " NON EMPTY ";
            String emptyRowStart = this.ShowEmptyRows ? String.Empty : " NON EMPTY ";

            // DRILLTHROUGH is prepended to whichever SELECT shape follows.
            if (this.IsDrillthrough)
            {
                mdxQuery.Append("DRILLTHROUGH ");
            }

            // With no dimensions on either axis, the measures alone go on COLUMNS.
            if (numColumnDims == 0 && numRowDims == 0)
            {
                mdxQuery.Append("SELECT " +
                    mdxAxisMeasures +
                    " ON COLUMNS FROM " + QuoteName(this.CubeName) + mdxFilters);
            }
            else if (numColumnDims == 0 || numRowDims == 0)
            {
                // Exactly one axis has dimensions. It keeps its own axis and the measures, wrapped
                // in an extra pair of braces, take the other one. Rows-only settings therefore put
                // the measures on COLUMNS and the dimensions on ROWS.
                if (mdxAxisColumns.Length > 0)
                {
                    mdxQuery.Append("SELECT " +
                        emptyColumnStart + mdxAxisColumns + " DIMENSION PROPERTIES MEMBER_TYPE ON COLUMNS, " +
                        emptyRowStart + "{ " + mdxAxisMeasures +
                        " } DIMENSION PROPERTIES MEMBER_TYPE, DIMENSION_UNIQUE_NAME, HIERARCHY_UNIQUE_NAME, LEVEL_NUMBER, LEVEL_UNIQUE_NAME, CHILDREN_CARDINALITY ON ROWS FROM " +
                        QuoteName(this.CubeName) + mdxFilters);
                }
                else
                {
                    mdxQuery.Append("SELECT " +
                        emptyColumnStart + "{ " + mdxAxisMeasures +
                        " } DIMENSION PROPERTIES MEMBER_TYPE ON COLUMNS, " +
                        emptyRowStart + mdxAxisRows +
                        " DIMENSION PROPERTIES MEMBER_TYPE, DIMENSION_UNIQUE_NAME, HIERARCHY_UNIQUE_NAME, LEVEL_NUMBER, LEVEL_UNIQUE_NAME, CHILDREN_CARDINALITY ON ROWS FROM " +
                        QuoteName(this.CubeName) + mdxFilters);
                }
            }
            else
            {
                // Both axes hold dimensions, so the measures move to a third axis, PAGES.
                // ConvertCellSet spreads that axis across repeated column groups.
                mdxQuery.Append("SELECT " +
                    emptyColumnStart + mdxAxisColumns + " DIMENSION PROPERTIES MEMBER_TYPE ON COLUMNS, " +
                    emptyRowStart + mdxAxisRows +
                    " DIMENSION PROPERTIES MEMBER_TYPE, DIMENSION_UNIQUE_NAME, HIERARCHY_UNIQUE_NAME, LEVEL_NUMBER, LEVEL_UNIQUE_NAME, CHILDREN_CARDINALITY ON ROWS, " +
                    mdxAxisMeasures + " ON PAGES FROM " + QuoteName(this.CubeName) + mdxFilters);
            }
            return mdxQuery.ToString();
        }

        /// <summary>
        /// Quotes an identifier from the settings for the MDX text: a unique name made only of bracketed
        /// parts stays as it is, any other text becomes one bracketed part with its ']' doubled.
        /// </summary>
        internal static string QuoteName(string name)
        {
            // Matches one or more bracketed parts joined by dots, where each part may contain
            // doubled ]]. Names such as [Sales] and [Date].[Year] pass unchanged. Anything else is
            // wrapped whole, so Sales becomes [Sales] and a]b becomes [a]]b]. A null name makes
            // Regex.IsMatch throw ArgumentNullException.
            if (Regex.IsMatch(name, @"^\[(?:[^\]]|\]\])*\](?:\.\[(?:[^\]]|\]\])*\])*$"))
            {
                return name;
            }
            return "[" + name.Replace("]", "]]") + "]";
        }

        #region Query Methods

        /// <summary>
        /// Retrieves the datatable for the provided query.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public System.Data.DataTable ExecuteQuery(string query)
        {
            DataTable dt = new DataTable();
            dt.Locale = System.Globalization.CultureInfo.InvariantCulture;

            // The connection comes from the viewer's OlapHelper. Close(false) closes it without
            // ending the server session, and the using block disposes it even when the query
            // throws.
            using (AdomdConnection adomdConn = _parent.OlapHelper.OpenConnection())
            {
                AdomdCommand cmd = new AdomdCommand(query, adomdConn);
                CellSet cellSet = cmd.ExecuteCellSet();
                // Replaces the empty table created above. ConvertCellSet sets the invariant locale
                // on its own table.
                dt = ConvertCellSet(cellSet);

                adomdConn.Close(false);
            }
            return dt;
        }

        /// <summary>
        /// Retrieves a comma delimited string representation of the query results.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string BuildCsv(string query)
        {
            StringBuilder sb = new StringBuilder();
            // The table always has the caption column, so the header loop always writes at least
            // one field.
            DataTable dt = ExecuteQuery(query);
            if (dt != null)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    // ConvertCellSet HTML-encoded the captions, so they are decoded back for CSV;
                    // the first caption &nbsp; decodes to a non-breaking space. Inner quotes are
                    // doubled for CSV quoting.
                    sb.Append(",\"" + System.Web.HttpUtility.HtmlDecode(dc.Caption).Replace("\"", "\"\"") + "\"");
                }
                // Each header field was written with a leading comma. Removing the first character
                // leaves a,b,c followed by CRLF.
                sb.Remove(0, 1).Append("\r\n");

                foreach (DataRow dr in dt.Rows)
                {
                    object[] items = dr.ItemArray;
                    foreach (object value in items)
                    {
                        // Every value, the row caption included, is quoted with its inner quotes
                        // doubled and followed by a comma. The trailing comma is removed after the
                        // row.
                        sb.Append("\"" + value.ToString().Replace("\"", "\"\"") + "\",");
                    }
                    sb.Remove(sb.Length - 1, 1).Append("\r\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Retrieves a HTML representation of the query results.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string ExecuteHtml(string query)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dt = new DataTable();
            dt.Locale = System.Globalization.CultureInfo.InvariantCulture;

            // Runs the query the same way as ExecuteQuery instead of calling it.
            using (AdomdConnection adomdConn = _parent.OlapHelper.OpenConnection())
            {
                AdomdCommand cmd = new AdomdCommand(query, adomdConn);
                CellSet cellSet = cmd.ExecuteCellSet();
                dt = ConvertCellSet(cellSet);

                adomdConn.Close(false);
            }

            if (dt != null)
            {
                sb.Append("<table id=\"DataTable\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\" class=\"OVTable\">");

                // Display Column Captions (Headers)
                sb.Append("<thead><tr>");
                foreach (DataColumn dc in dt.Columns)
                {
                    // Captions are written without encoding here because ConvertCellSet already
                    // HTML-encoded them.
                    sb.Append("<th class=\"OVTableColHeadCell\">" + dc.Caption + "</th>");
                }
                sb.Append("</tr></thead>");

                int rowCnt = dt.Rows.Count;
                // When the viewer reports trial mode, output stops after 10 rows.
                if (rowCnt > 10 && _parent.IsTrialVersion)
                {
                    rowCnt = 10;
                }

                for (int i = 0; i < rowCnt; i++)
                {
                    sb.Append("<tr>");

                    // Display Row Captions (First Column)
                    object[] values = dt.Rows[i].ItemArray;
                    string cellClass = "OVTableRowHeadCell";
                    string valueString = String.Empty;
                    for (int x = 0; x < values.Length; x++)
                    {
                        // Cell values are encoded here, because only the captions were encoded
                        // during conversion.
                        valueString = System.Web.HttpUtility.HtmlEncode(values[x].ToString());
                        if (valueString.Length == 0)
                        {
                            // fix for mozilla
                            valueString = "&nbsp;";
                        }
                        // The first column holds the row caption and gets the row-header style.
                        // Every other cell gets the data style.
                        if (x == 0)
                        {
                            cellClass = "OVTableRowHeadCell";
                        }
                        else
                        {
                            cellClass = "OVTableCell";
                        }
                        sb.AppendFormat("<td class=\"{0}\">{1}</td>", cellClass, valueString);
                    }

                    sb.Append("</tr>");
                }
                sb.Append("</table>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts a CellSet into a datatable.
        /// </summary>
        /// <param name="cellSet"></param>
        /// <returns></returns>
        public DataTable ConvertCellSet(CellSet cellSet)
        {
            // Column 0 holds the row captions, followed by one column per column-axis position for
            // each page. For example, 3 column positions and 2 page positions give columns 1 to 6,
            // each headed page / column.
            DataTable dt = new DataTable();
            dt.Locale = System.Globalization.CultureInfo.InvariantCulture;

            // Figure out how many axes we are working with.
            int axesCount = cellSet.Axes.Count;
            int c = 0;
            // Holds one coordinate per axis. Cells are looked up by position ordinals in axis
            // order.
            int[] coords = new int[axesCount];
            DataColumn dc = null;
            DataRow dr;

            //This is done a few times for defining columns
            dc = new DataColumn("Column" + (c++).ToString(CultureInfo.InvariantCulture));
            dc.Caption = "&nbsp;";
            dt.Columns.Add(dc);

            // A third axis (the measures, when both other axes hold hierarchies) repeats the columns for each of its positions.
            int pageCount = axesCount > 2 ? cellSet.Axes[2].Positions.Count : 1;

            //Add the captions of the first axis to define the columns
            for (int p = 0; p < pageCount; p++)
            {
                for (int i = 0; i <= cellSet.Axes[0].Positions.Count - 1; i++)
                {
                    dc = new DataColumn("Column" + (c++).ToString(CultureInfo.InvariantCulture));
                    // Captions are HTML-encoded here. BuildCsv decodes them and ExecuteHtml writes
                    // them as they are.
                    dc.Caption = System.Web.HttpUtility.HtmlEncode((axesCount > 2 ? TupleCaption(cellSet.Axes[2].Positions[p]) + " / " : String.Empty) +
                        TupleCaption(cellSet.Axes[0].Positions[i]));
                    dt.Columns.Add(dc);
                }
            }

            //If there is only 1 axis, there are no rows.
            if (cellSet.Axes.Count == 1)
            {
                // A single axis yields one row whose caption cell is empty.
                dr = dt.NewRow();
                dr[0] = "";
                for (int i = 0; i <= cellSet.Axes[0].Positions.Count - 1; i++)
                {
                    coords[0] = cellSet.Axes[0].Positions[i].Ordinal;
                    Microsoft.AnalysisServices.AdomdClient.Cell cell = cellSet.Cells[coords];
                    dr[i + 1] = cell.FormattedValue;
                }
                dt.Rows.Add(dr);
            }
            else
            {
                // rowCnt is the last row index, not a count, which is why the loop below uses <=.
                int rowCnt = cellSet.Axes[1].Positions.Count - 1;
                if (rowCnt > 10 && _parent.IsTrialVersion)
                {
                    rowCnt = 10;
                }

                for (int j = 0; j <= rowCnt; j++)
                {
                    dr = dt.NewRow();
                    dr[0] = TupleCaption(cellSet.Axes[1].Positions[j]);
                    for (int p = 0; p < pageCount; p++)
                    {
                        for (int i = 0; i <= cellSet.Axes[0].Positions.Count - 1; i++)
                        {
                            coords[0] = cellSet.Axes[0].Positions[i].Ordinal;
                            coords[1] = cellSet.Axes[1].Positions[j].Ordinal;
                            if (axesCount > 2)
                            {
                                // The page coordinate is set only when a third axis exists; with
                                // two axes, coords has two entries.
                                coords[2] = cellSet.Axes[2].Positions[p].Ordinal;
                            }
                            Microsoft.AnalysisServices.AdomdClient.Cell cell = cellSet.Cells[coords];
                            // Page p, column i lands at p * N + i + 1, where N is the number of
                            // column positions. For N = 3, page 1 column 0 goes to column 4, which
                            // matches the header order built above.
                            dr[p * cellSet.Axes[0].Positions.Count + i + 1] = cell.FormattedValue;
                        }
                    }
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }

        /// <summary>
        /// The captions of a tuple's members, joined with " / ".
        /// </summary>
        private static string TupleCaption(Position position)
        {
            // Crossjoined tuples have several members: a tuple of 2004 and Q1 gives 2004 / Q1.
            string caption = String.Empty;
            foreach (Microsoft.AnalysisServices.AdomdClient.Member member in position.Members)
            {
                caption += (caption.Length > 0 ? " / " : String.Empty) + member.Caption;
            }
            return caption;
        }

        #endregion
        #endregion
    }
}
