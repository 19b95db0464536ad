/*
 * Defines the argument objects for the viewer's events: render timeout, cell render, render end,
 * settings changed, selected cube changed and pre-query. Each constructor is internal and throws
 * ArgumentNullException when a required argument is null, so only this assembly creates them and
 * the checked values start out non-null. Some types carry settable members that handlers use to
 * answer back; the shown OlapXPathExtension reads the timeout message, the extra seconds and the
 * cell text after raising its events.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.ComponentModel.Design;

using System.Data.Sql;
using System.Data.SqlClient;
using Microsoft.AnalysisServices.AdomdClient;
using App.CubeExplorer;
using DayOfWeek = System.DayOfWeek;
using DateTimeFormatInfo = System.Globalization.DateTimeFormatInfo;

namespace Evnono.Web
{
    #region delegates

    #region delegates.render timeout event

    /// <summary>
    /// Raised once rendering passes its expiry time; a handler may replace the message shown and
    /// ask for more seconds.
    /// </summary>
    public class BIViewerRenderTimeoutEventArgs : EventArgs
    {
        private string _timeoutMessage;
        /// <summary>
        /// Null means no extension was asked for; otherwise the expiry moves by this many seconds,
        /// so an expiry 10 s after the start becomes 40 s after it with a value of 30.
        /// </summary>
        private int? _additionalRenderSeconds = null;

        internal BIViewerRenderTimeoutEventArgs( string timeoutMessage )
        {

            if( timeoutMessage == null )
            {
                throw new System.ArgumentNullException( "timeoutMessage" );
            }

            this._timeoutMessage = timeoutMessage;
        }

        /// <summary>
        /// Each call replaces any earlier request instead of adding to it, so two handlers calling
        /// with 10 and 20 give 20, not 30; a negative value moves the expiry earlier.
        /// </summary>
        public void AddAdditionalRenderSeconds( int additionalRenderSeconds )
        {
            this._additionalRenderSeconds = additionalRenderSeconds;
        }

        public string TimeoutMessage
        {
            get
            {
                return this._timeoutMessage;
            }
            set
            {
                this._timeoutMessage = value;
            }
        }

        /// <summary>
        /// Internal, so handlers can set it only through AddAdditionalRenderSeconds.
        /// </summary>
        internal int? AdditionalRenderSeconds
        {
            get
            {
                return this._additionalRenderSeconds;
            }
        }
    }

    #endregion

    #region delegates.cell render event

    /// <summary>
    /// Raised for each rendered cell; whatever CellText holds after the handlers have run is
    /// written to the output in place of the cell text.
    /// </summary>
    public class BIViewerCellRenderEventArgs : EventArgs
    {
        /// <summary>
        /// The ordinal, tuple lists and measure name are null when the event comes from the short
        /// RenderCell overload, which only has the value and the formatted value.
        /// </summary>
        private int? _cellOrdinal = null;
        private string _cellValue;
        private string _cellFormattedValue;
        private string _cellText;
        private List<string> _columnTupleUniqueNames;
        private List<string> _rowTupleUniqueNames;
        private string _measureTupleUniqueName;

        internal BIViewerCellRenderEventArgs( int? cellOrdinal, string cellValue, string cellFormattedValue, List<string> columnTupleUniqueNames, List<string> rowTupleUniqueNames, string measureTupleUniqueName )
        {

            if( cellValue == null )
            {
                throw new System.ArgumentNullException( "cellValue" );
            }

            if( cellFormattedValue == null )
            {
                throw new System.ArgumentNullException( "cellFormattedValue" );
            }

            this._cellOrdinal = cellOrdinal;
            this._cellValue = cellValue;
            this._cellFormattedValue = cellFormattedValue;
            // CellText starts as the formatted value, so a handler that leaves it alone leaves the
            // cell output unchanged.
            this._cellText = cellFormattedValue;
            this._columnTupleUniqueNames = columnTupleUniqueNames;
            this._rowTupleUniqueNames = rowTupleUniqueNames;
            this._measureTupleUniqueName = measureTupleUniqueName;
        }

        public int? CellOrdinal
        {
            get
            {
                return this._cellOrdinal;
            }
        }

        public string CellValue
        {
            get
            {
                return this._cellValue;
            }
        }

        public string CellFormattedValue
        {
            get
            {
                return this._cellFormattedValue;
            }
        }

        /// <summary>
        /// In the full RenderCell overload an empty CellText is written as &amp;nbsp;; the short
        /// overload returns the text exactly as the handler left it.
        /// </summary>
        public string CellText
        {
            get
            {
                return this._cellText;
            }
            set
            {
                this._cellText = value;
            }
        }

        /// <summary>
        /// Member unique names in the order the stylesheet's node set supplied them; handlers
        /// receive the list itself, not a copy.
        /// </summary>
        public List<string> ColumnTupleUniqueNames
        {
            get
            {
                return this._columnTupleUniqueNames;
            }
        }

        public List<string> RowTupleUniqueNames
        {
            get
            {
                return this._rowTupleUniqueNames;
            }
        }

        public string MeasureTupleUniqueName
        {
            get
            {
                return this._measureTupleUniqueName;
            }
        }
    }

    #endregion

    #region delegates.render end event

    /// <summary>
    /// Carries the complete HTML of a finished transform; handlers can read it but not replace it.
    /// </summary>
    public class BIViewerRenderEndEventArgs : EventArgs
    {
        private string _renderResult;

        internal BIViewerRenderEndEventArgs( string renderResult )
        {
            if( renderResult == null )
            {
                throw new System.ArgumentNullException( "renderResult" );
            }

            this._renderResult = renderResult;
        }

        public string RenderResult
        {
            get
            {
                return this._renderResult;
            }
        }
    }

    #endregion

    #region delegates.settings changed event

    /// <summary>
    /// Carries a settings XML string that handlers can only read.
    /// </summary>
    public class BIViewerSettingsChangedEventArgs : EventArgs
    {
        private string _settingsXml;

        internal BIViewerSettingsChangedEventArgs( string args )
        {
            if( args == null )
            {
                throw new System.ArgumentNullException( "args" );
            }

            this._settingsXml = args;
        }

        public string SettingsXml
        {
            get
            {
                return this._settingsXml;
            }
        }
    }

    #endregion

    #region delegates.selected cube changed event

    /// <summary>
    /// Starts with access allowed and an empty message; a handler can set AllowCubeAccess to false
    /// and supply a DisplayMessage.
    /// </summary>
    public class BIViewerSelectedCubeChangedEventArgs : EventArgs
    {
        private string _cubeName = string.Empty;
        private string _displayMessage = string.Empty;
        private bool _allowCubeAccess = true;


        internal BIViewerSelectedCubeChangedEventArgs( string cubeName )
        {

            if( cubeName == null )
            {
                throw new System.ArgumentNullException( "cubeName" );
            }

            this._cubeName = cubeName;
        }


        public string CubeName
        {
            get
            {
                return this._cubeName;
            }
        }

        public string DisplayMessage
        {
            get
            {
                return this._displayMessage;
            }
            set
            {
                this._displayMessage = value;
            }
        }

        public bool AllowCubeAccess
        {
            get
            {
                return this._allowCubeAccess;
            }
            set
            {
                this._allowCubeAccess = value;
            }
        }

    }

    #endregion

    #region delegates.pre query event

    /// <summary>
    /// Wraps the QueryBuilder before the query runs; CubeName and Filters are read from the builder
    /// each time they are accessed, and CancelQuery starts out false.
    /// </summary>
    public class BIViewerPreQueryEventArgs : EventArgs
    {
        private QueryBuilder _query;
        private bool _cancelQuery = false;

        internal BIViewerPreQueryEventArgs( QueryBuilder query )
        {
            if( query == null )
            {
                throw new System.ArgumentNullException( "query" );
            }

            this._query = query;
        }

        public string CubeName
        {
            get
            {
                return this._query.CubeName;
            }
        }

        public MDXFilterCollection Filters
        {
            get
            {
                return this._query.Filters;
            }
        }

        public bool CancelQuery
        {
            get
            {
                return this._cancelQuery;
            }
            set
            {
                this._cancelQuery = value;
            }
        }
    }

    #endregion

    #endregion

}
