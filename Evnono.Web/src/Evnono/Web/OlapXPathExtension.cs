using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Evnono.Web
{
    /// <summary>
    /// Extension object handed to the stylesheet. It tracks a render deadline and raises cell
    /// render events while the transform runs.
    /// </summary>
    internal class OlapXPathExtension
    {

        private bool _hasRenderTimeoutEventHook = false;
        private bool _hasRenderCellEventHook = false;

        private bool _isRendering = false;

        private bool _IsTrialVersion = true;
        private DateTime? _renderStartTime = null;
        private DateTime? _renderEndTime = null;
        private DateTime? _renderExpireTime = null;
        private string _renderTimeoutMessage = string.Empty;

        private BIViewer _viewerControl;

        public OlapXPathExtension(BIViewer viewerControl)
        {
            this._viewerControl = viewerControl;

            // These values are captured once, so changes to the viewer during the transform are
            // not seen.
            this._IsTrialVersion = viewerControl.IsTrialVersion;

            this._hasRenderCellEventHook = viewerControl.HasCellRenderEvent;
            this._hasRenderTimeoutEventHook = viewerControl.HasRenderTimeoutEvent;

            this._renderTimeoutMessage = viewerControl.RenderTimeoutMessage;
        }

        internal void StartRenderMonitor()
        {
            this._renderStartTime = DateTime.Now;
            this._renderExpireTime = DateTime.Now.AddSeconds( this._viewerControl.RenderTimeoutSeconds );

            this._isRendering = true;
        }

        internal void EndRenderMonitor()
        {
            this._renderEndTime = DateTime.Now;

            this._isRendering = false;
        }

        /// <summary>
        /// Called from the stylesheet with a row index. In the trial version, any index above 10
        /// counts as expired.
        /// </summary>
        public bool IsRenderingExpired( int rowIndex )
        {
            if (this._IsTrialVersion && rowIndex > 10)
            {
                return true;
            }

            // Before StartRenderMonitor the deadline is null, and the lifted comparison yields
            // false, meaning not expired.
            bool expired = this._renderExpireTime < DateTime.Now;

            // if we're past the expire time and there are receivers then give our user a chance to extend the timeout
            if( expired && this._hasRenderTimeoutEventHook )
            {

                // Built from the viewer's current message each time. Every check after the
                // deadline raises the event again until a handler extends the time.
                BIViewerRenderTimeoutEventArgs args = new BIViewerRenderTimeoutEventArgs( this._viewerControl.RenderTimeoutMessage );

                this._viewerControl.OnRenderTimeout( args );

                this._renderTimeoutMessage = args.TimeoutMessage;

                if( args.AdditionalRenderSeconds != null )
                {
                    // The extension is added to the old deadline. For example, a deadline of
                    // 10:00:00 plus 30 gives 10:00:30, even if it is already 10:00:20.
                    this._renderExpireTime = this._renderExpireTime.Value.AddSeconds( args.AdditionalRenderSeconds.Value );
                    expired = this._renderExpireTime < DateTime.Now;
                }

            }

            return expired;
        }

        public string GetRenderTimeoutMessage()
        {
            if( this._IsTrialVersion )
            {
                return "Trial version is limited to 10 rows.";
            }
            else
            {
                return this._renderTimeoutMessage;
            }
        }

        public string GetHierarchyCaption(string fullCaption)
        {
            // this function is used to get the caption attribute of the dimension members
            
            // have to strip out the trailing ].[MEMBER_CAPTION] and the ]. Start

            if( fullCaption.EndsWith( "].[MEMBER_CAPTION]" ) )
            {
                fullCaption = fullCaption.Substring( 0, fullCaption.Length - "].[MEMBER_CAPTION]".Length );
            }

            fullCaption = fullCaption.TrimEnd("]".ToCharArray());


            /*
             
             this retains only the part of the hierarchy following the last [ bracket character
             this may be the same as the full caption if there is no [ bracket character

            e.g.    input fullCaption = [Dim Measures].[Dim Measures].[3]
                    output retval = 3
             
             */

            string retval = fullCaption.Substring( fullCaption.LastIndexOf("[") + 1 );

            return retval;
        }

        public string GetDrillDownImage( string memberUniqueName, string dimensionUniqueName, string hierarchyUniqueName, string levelUniqueName )
        {

            // strip markup from levelUniqueName to get valid string for javascript and HTML attribute

            levelUniqueName = levelUniqueName.TrimEnd( "]".ToCharArray() );
            // For example, "[Product].[Category].[Category]" becomes "Category".
            levelUniqueName = levelUniqueName.Substring( levelUniqueName.LastIndexOf( "[" ) + 1 );

            string template = "<img src=\"{0}\" class=\"BIDD\" alt=\"Drill-down\" title=\"Drill-down\" onclick=\"{1}\" levelcaption=\"{2}\" />";

            string drillImg = this._viewerControl.GetImageUrl( "icon_drilldown.gif" );

            // Script escaping must come first and HTML encoding second, because the browser
            // decodes the attribute before it runs the script.
            string drillOnclick = "OLAPViewer.drillDown(this, '" + this.ScriptArgument( memberUniqueName ) + "','" + this.ScriptArgument( dimensionUniqueName ) + "','" + this.ScriptArgument( hierarchyUniqueName ) + "');";

            return string.Format( template, drillImg, drillOnclick, this._viewerControl.Page.Server.HtmlEncode( levelUniqueName ) );
        }

        /// <summary>
        /// A name for a single-quoted script string inside an HTML attribute: escaped for the script, then HTML
        /// encoded for the attribute.
        /// </summary>
        private string ScriptArgument( string name )
        {
            return this._viewerControl.Page.Server.HtmlEncode( App.CubeExplorer.CubeConnectionManager.ScriptString( name ) );
        }

        /// <summary>
        /// Without a handler, returns the formatted value unchanged. Unlike the full overload, an
        /// empty result is not replaced with &amp;nbsp;.
        /// </summary>
        public string RenderCell( string cellValue, string cellFormattedValue )
        {

            if( !this._hasRenderCellEventHook ) return cellFormattedValue;

            // this version renders cell (only CellValue and CellFormatted value available)
            BIViewerCellRenderEventArgs args = new BIViewerCellRenderEventArgs( null, cellValue, cellFormattedValue, null, null, null );

            this._viewerControl.OnCellRender( args );

            return args.CellText;


        }

        public string RenderCell( int cellOrdinal, string cellValue, string cellFormattedValue, XPathNodeIterator columnTuplesNodeset, XPathNodeIterator rowTuplesNodeset, string measureUName )
        {
            if( !this._hasRenderCellEventHook ) return cellFormattedValue;

            // this version renders cell (all MDX cell properties available as parameters)
            List<string> columnTupleUNames = new List<string>();
            List<string> rowTupleUNames = new List<string>();

            // Values are collected in iterator order. This consumes the iterators, so they cannot
            // be read again afterwards.
            while( columnTuplesNodeset.MoveNext() )
            {
                XPathNavigator nav = columnTuplesNodeset.Current;

                columnTupleUNames.Add( nav.Value );
            }

            while( rowTuplesNodeset.MoveNext() )
            {
                XPathNavigator nav = rowTuplesNodeset.Current;

                rowTupleUNames.Add( nav.Value );
            }

            BIViewerCellRenderEventArgs args = new BIViewerCellRenderEventArgs( cellOrdinal, cellValue, cellFormattedValue, columnTupleUNames, rowTupleUNames, measureUName );

            this._viewerControl.OnCellRender( args );

            // An empty text from the handler becomes &nbsp; so the cell still has content. A null
            // text stays null.
            if( args.CellText == string.Empty ) args.CellText = "&nbsp;";

            return args.CellText;
        }

        public bool HasRenderTimeoutEventHook
        {
            get
            {
                return this._hasRenderTimeoutEventHook;
            }
        }

        public bool HasRenderCellEventHook
        {
            get
            {
                return this._hasRenderCellEventHook;
            }
        }

    }
}
