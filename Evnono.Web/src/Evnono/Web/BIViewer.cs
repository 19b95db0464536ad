using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using App.CubeExplorer;
using Evnono.SecureLicense;
using Evnono.Web.Design;
using Nevron.Chart.WebForm;

namespace Evnono.Web
{
	/// <summary>
	/// BIViewer is an OLAP control for the .NET platform. It provides
	/// cube querying and rendering inside a pivot table format. The control
	/// also supports drillthrough support and full export to PDF and Excel.
	/// </summary>
	[ToolboxData("<{0}:BIViewer runat=server></{0}:BIViewer>")]
	[Designer(typeof(BIViewerDesigner))]
	[DefaultProperty("ConnectionStringName")]
	[LicenseProvider(typeof(SecureLicenseProvider))]
	[ParseChildren(true)]
	public class BIViewer : WebControl, IPostBackDataHandler, IDisposable, ICallbackEventHandler 
	{
		#region Fields

		/// <summary>
		/// Released in Dispose(bool); IsTrialVersion reads it during rendering, so rendering after
		/// disposal would fail on a null license.
		/// </summary>
		private SecureLicense.SecureLicense _license;
		private bool _disposed = false;
		/// <summary>
		/// Set by LoadPostData only when the posted settings differ from view state, and read by
		/// RaisePostDataChangedEvent later in the same request.
		/// </summary>
		private bool _settingsChanged;
		/// <summary>
		/// This and the other plain fields below are not kept in view state, so values set from
		/// code on one request are gone on the next postback unless they are set again.
		/// </summary>
		private BIViewerMode _viewMode = BIViewerMode.Normal;
		private bool _autorunQueryOnLoad = false;
		private bool _autorunQueryOnPostback = false;
		private string _connectionStringName = string.Empty;
		private string _connectionString = string.Empty;
		private string _roleName = string.Empty;
		private int _commandTimeoutSeconds = 60;
		private int _renderTimeoutSeconds = 60;
		private string _renderTimeoutMessage = string.Empty;
		private NChartControl _ctlChart;
		/// <summary>
		/// Written by RaiseCallbackEvent and returned by GetCallbackResult; the export commands set
		/// it to null after writing the file straight to the response.
		/// </summary>
		private string _callbackResult;
		private string _logoImageUrl = string.Empty;
		private string _buttonChartUrl = string.Empty;
		private string _buttonKpiUrl = string.Empty;
		private string _buttonRefreshUrl = string.Empty;
		private string _buttonExportExcelUrl = string.Empty;
		private string _buttonExportPDFUrl = string.Empty;
		private string _buttonFilterUrl = string.Empty;
		private string _buttonChartDisabledUrl = string.Empty;
		private string _buttonKpiDisabledUrl = string.Empty;
		private string _buttonRefreshDisabledUrl = string.Empty;
		private string _buttonExportExcelDisabledUrl = string.Empty;
		private string _buttonExportPDFDisabledUrl = string.Empty;
		private string _buttonFilterDisabledUrl = string.Empty;
		private string _buttonKpiSelectedUrl = string.Empty;
		private ContainerStyle _ctlXAxisContainerStyle = null;
		private ContainerStyle _ctlYAxisContainerStyle = null;
		private ContainerStyle _ctlMeasureContainerStyle = null;
		private ContainerStyle _ctlDimensionContainerStyle = null;
		private ContainerStyle _ctlDataContainerStyle = null;
		private ContainerItemStyle _ctlContainerItemStyle = null;
		/// <summary>
		/// Created in the constructor and disposed through the explicit IDisposable.Dispose, which
		/// sets it to null.
		/// </summary>
		private CubeConnectionManager _cubeHelper;
		/// <summary>
		/// Client element IDs, recomputed from UniqueID at the start of every RenderContents call.
		/// </summary>
		private string _renderDivLogo;
		private string _renderImgLogo;
		private string _renderDivCubes;
		private string _renderSelectCubes;
		private string _renderDivCenter;
		private string _renderDivData;
		private string _renderDivKpi;
		private string _renderDivToolbar;
		private string _renderDivRefresh;
		private string _renderDivBreadcrumb;
		private string _renderDivButtons;
		private string _renderImgRefresh;
		private string _renderImgKpi;
		private string _renderImgFilter;
		private string _renderImgExportExcel;
		private string _renderImgExportPDF;
		private string _renderImgChart;
		private string _renderDivXAxisContainer;
		private string _renderDivYAxisContainer;
		private string _renderDivMeasureContainer;
		private string _renderDivDimensionContainer;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the name of the ConnectionString that is stored in web.config.
		/// </summary>
		/// <value>String that indicates the connection string name.</value>
		/// <remarks>
		/// This should reference a named connectionString that has an XMLA path pointed
		/// to a Microsoft Analysis Services 2005 host. A valid connectionString in your
		/// Web.config would look like:
		/// <code>
		/// <connectionStrings>
		///     <add name="MyConnection" connectionString="Provider=MSOLAP;Data Source=MyServer;
		///         Initial Catalog=Adventure Works DW Beta 2;" />
		/// </connectionStrings>
		/// </code>
		/// </remarks>
		[PersistenceMode(PersistenceMode.Attribute)]
		[Description("Name of a connectionString item stored in the web.config file.")]
		[Bindable(true)]
		[Browsable(true)]
		[Category("Data")]
		[Editor(
			typeof(Design.ConnectionStringListEditor),
			typeof(System.Drawing.Design.UITypeEditor))]
		public string ConnectionStringName
		{
			get {return _connectionStringName;}
			set {_connectionStringName = value;}
		}

		/// <summary>
		/// Gets or sets the name of a role to impersonate.
		/// </summary>
		/// <value>String that indicates the role name.</value>
		/// <remarks>
		/// If you have assigned roles in Analysis Services 2005, you can specify
		/// the name of the role to impersonate and hence only view cube data
		/// for users belonging to that role.
		/// </remarks>
		[PersistenceMode(PersistenceMode.Attribute)]
		[Description("Name of a role in Analysis Services 2005 to impersonate.")]
		[Bindable(true)]
		[Browsable(true)]
		[Category("Data")]
		public string RoleName
		{
			get {return _roleName;}
			set {_roleName = value;}
		}

		/// <summary>
		/// Gets or sets the RenderTimeout message.
		/// </summary>
		/// <value>String that indicates the render timeout message.</value>
        [Category("Behavior")]
		[Description("Message displayed to user when render timeout occurs.")]
		[DefaultValue("Timeout reached while rendering your query results.")]
		[Localizable(true)]
		[Bindable(true)]
		[Browsable(true)]
		public string RenderTimeoutMessage
		{
			get
			{
				// A missing entry means the property was never set, so the built-in message is
				// returned.
				object o = ViewState["RenderTimeoutMessage"];
				if(o == null)
					return "Timeout reached while rendering your query results.";
				else
					return (string)o;
			}
			set
			{
				ViewState["RenderTimeoutMessage"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the ADOMD.NET connection string.
		/// </summary>
		/// <value>A string of the ADOMD.NET connection used to connect to the
		/// Analysis Services 2005 host.</value>
		[DefaultValue("")]
		[Description("ADOMD.NET connection string.")]
		[Bindable(true)]
		[Browsable(false)]
		public string ConnectionString
		{
			// The value is computed once and cached in _connectionString. Later changes to
			// ConnectionStringName or RoleName have no effect until ConnectionString is set back
			// to an empty string.
			get
			{
				// Allow connection to be overridden by calling page
				if (_connectionString.Length == 0)
				{
					string cs = string.Empty;
					try
					{
						// The configuration collection's indexer returns null for an unknown name,
						// so a missing entry fails on .ConnectionString and is rethrown with the
						// name in the message.
						cs = System.Web.Configuration.WebConfigurationManager
							.ConnectionStrings[this.ConnectionStringName].ConnectionString;
					}
					catch(Exception e)
					{
						throw new System.ApplicationException(
							string.Format("A connection string named '{0}' was not found in the web.config.",
							ConnectionStringName), e);
					}
					// RoleName is appended with exactly one separator. For example, "Data
					// Source=X;" gives "Data Source=X;RoleName=R", and "Data Source=X" gives the
					// same result.
					if (this.RoleName != string.Empty)
					{
						if (cs.EndsWith(";"))
							cs += string.Format("RoleName={0}",RoleName);
						else
							cs += string.Format(";RoleName={0}",RoleName);
					}
					_connectionString = cs;
				}

				return _connectionString;
			}
			// Assigning a string skips the web.config lookup and the RoleName append entirely.
			set {_connectionString = value;}
		}

		/// <summary>
		/// Gets or sets the Generic layout view mode.
		/// </summary>
		/// <value>A BIViewerMode that indicates the mode for rendering.</value>
		/// <remarks>
		/// Normal mode (default) will render the data in a pivot table view.
		/// ReadOnly mode will remove all bars and buttons and only render
		/// a table containing the data.
		/// </remarks>
		[Category("Behavior")]
		[DefaultValue(BIViewerMode.Normal)]
		[Description("Gets or sets the view mode.")]
		[Bindable(true)]
		public BIViewerMode ViewMode
		{
			get {return _viewMode;}
			set {_viewMode = value;}
		}

		/// <summary>
		/// Gets or sets the CommandTimeout value.
		/// </summary>
		/// <value>The number of seconds to attempt running a command
		/// before raising a timeout error.</value>
		[Category("Data")]
		[PersistenceMode(PersistenceMode.Attribute)]
		[DefaultValue(60)]
		[Description("Number of seconds before terminating the attempt to run the queries.")]
		[Bindable(true)]
		public int CommandTimeoutSeconds
		{
			get {return _commandTimeoutSeconds;}
			set {_commandTimeoutSeconds = value;}
		}

		/// <summary>
		/// Gets or sets the RenderTimeout value.
		/// </summary>
		/// <value>The number of seconds to attempt rendering the resultset
		/// before raising a timeout event.</value>
		[Category("Data")]
		[PersistenceMode(PersistenceMode.Attribute)]
		[DefaultValue(60)]
		[Description("Number of seconds before terminating the attempt to render the query data.")]
		[Bindable(true)]
		public int RenderTimeoutSeconds
		{
			get {return _renderTimeoutSeconds;}
			set {_renderTimeoutSeconds = value;}
		}

		/// <summary>
		/// Gets or sets whether the control automatically runs
		/// a query when the page is loaded.
		/// </summary>
		/// <value>True will force a query on initial page load,
		/// False will wait until the user selects refresh.</value>
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Gets or sets a value indicating whether to autorun a query when the control loads.")]
		[Bindable(true)]
		public bool AutorunQueryOnLoad
		{
			get {return _autorunQueryOnLoad;}
			set {_autorunQueryOnLoad = value;}
		}

		/// <summary>
		/// Gets or sets whether the control automatically re-runs
		/// a query on all subsequent postbacks.
		/// </summary>
		/// <value>False will force a query to run on all subsequent page postbacks.</value>
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Gets or sets a value indicating whether to autorun a query when a postback occurs.")]
		[Bindable(true)]
		public bool AutorunQueryOnPostback
		{
			get {return _autorunQueryOnPostback;}
			set {_autorunQueryOnPostback = value;}
		}

		/// <summary>
		/// Gets or sets the ColumnHeader unit width.
		/// </summary>
		/// <value>An integer that represents the width of the
		/// column header cells in the pivot table.</value>
		/// <remarks>
		/// The Analysis Services 2005 host will set the columns
		/// to a fixed width so the table will render faster.
		/// Generally this value should be set to 150.
		/// </remarks>
		[Category("Appearance")]
		[DefaultValue("150px")]
		[Description("Maximum column header width.")]
		[Bindable(true)]
		public Unit ColumnHeaderWidth
		{
			get
			{
				// These view-state properties fall back to their defaults when unset; the defaults
				// match the DefaultValue attributes.
				object o = ViewState["ColumnHeaderWidth"];
				if(o == null)
					return Unit.Pixel(150);
				else
					return (Unit)o;
			}
			set
			{
				ViewState["ColumnHeaderWidth"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the RowHeader unit width.
		/// </summary>
		/// <value>An integer that represents the width of the
		/// row header cells in the pivot table.</value>
		/// <remarks>
		/// The Analysis Services 2005 host cannot explictly set
		/// the width of rows. The host will try to match
		/// best fit to the longest row you have. Generally
		/// this value should be set to 100.
		/// </remarks>
		[Category("Appearance")]
		[DefaultValue("100px")]
		[Description("Maximum row header width.")]
		[Bindable(true)]
		public Unit RowHeaderWidth
		{
			get
			{
				object o = ViewState["RowHeaderWidth"];
				if(o == null)
					return Unit.Pixel(100);
				else
					return (Unit)o;
			}
			set
			{
				ViewState["RowHeaderWidth"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the control should display
		/// query execution/render times below the view area.
		/// </summary>
		/// <value>True will show timings.</value>
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Whether to show query execution/render timings.")]
		[Bindable(true)]
		public bool ShowQueryTimings
		{
			get
			{
				object o = ViewState["ShowQueryTimings"];
				if (o == null)
					return false;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowQueryTimings"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the control allow rows and columns
		/// with empty (null) data cells to be rendered.
		/// </summary>
		/// <value>False will allow rows and columns with
		/// empty data cells to be rendered.</value>
		/// <remarks>
		/// This is the recommended default setting
		/// as it requires less resources to render
		/// the final result set. Data cells that
		/// are empty will be rendered as "-".
		/// Set this to false if you want to format
		/// the empty data cells in some other
		/// manner.
		/// </remarks>
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Whether to show columns with empty data cells.")]
		[Bindable(true)]
		public bool ShowEmptyColumns
		{
			get
			{
				object o = ViewState["ShowEmptyColumns"];
				if (o == null)
					return false;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowEmptyColumns"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the control allow rows and columns
		/// with <b>all</b> empty (null) data cells to be rendered.
		/// </summary>
		/// <value>False will allow rows and columns with
		/// all empty data cells to be rendered.</value>
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Whether to show rows with empty data cells.")]
		[Bindable(true)]
		public bool ShowEmptyRows
		{
			get
			{
				object o = ViewState["ShowEmptyRows"];
				if (o == null)
					return false;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowEmptyRows"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the control allow drillthrough
		/// on data cells.
		/// </summary>
		/// <value>True will enable drillthrough feature.</value>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Whether to allow drillthrough on data cells.")]
		[Bindable(true)]
		public bool EnableDrillthrough
		{
			get
			{
				object o = ViewState["EnableDrillthrough"];
				if (o == null)
					return true;
				else
					return (bool) o;
			}
			set
			{
				ViewState["EnableDrillthrough"] = value;
			}
		}

		/// <summary>
		/// Whether to populate extended cell details on the client.
		/// This may impact performance for large results sets.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Whether to populate additional cell details during the CellRender event.")]
		[Bindable(true)]
		internal bool IncludeCellDetail
		{
			// Internal, so only code in this assembly can turn it off; the view-state default is
			// true.
			get
			{
				object o = ViewState["IncludeCellDetail"];
				if (o == null)
					return true;
				else
					return (bool) o;
			}
			set
			{
				ViewState["IncludeCellDetail"] = value;
			}
		}

		/// <summary>
		/// The maximum number of members to display in a chart.
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(15)]
		[Description("The maximum number of members to display in a chart.")]
		[Bindable(true)]
		internal int MaxChartMembers
		{
			get
			{
				object o = ViewState["MaxChartMembers"];
				if (o == null)
					return 15;
				else
					return (int) o;
			}
			set
			{
				ViewState["MaxChartMembers"] = value;
			}
		}

		/// <summary>
		/// Boolean to indicate whether the RenderTimeout has
		/// been wired up to an event.
		/// </summary>
		internal bool HasRenderTimeoutEvent
		{
			get
			{
				// Each Has... property is true once at least one handler is attached to the
				// matching event key.
				BIViewerRenderTimeoutEventHandler
					renderTimeoutEventHandler =
					(BIViewerRenderTimeoutEventHandler)Events[EventRenderTimeout];
				if(renderTimeoutEventHandler == null)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Boolean to indicate whether the CellRender has
		/// begin wired up to an event.
		/// </summary>
		internal bool HasCellRenderEvent
		{
			get
			{
				BIViewerCellRenderEventHandler
					cellRenderHandler =
					(BIViewerCellRenderEventHandler)Events[EventCellRender];
				if(cellRenderHandler == null)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Boolean to indicate whether the RenderEnd has
		/// begin wired up to an event.
		/// </summary>
		internal bool HasRenderEndEvent
		{
			get
			{
				BIViewerRenderEndEventHandler
					renderEndEventHandler =
					(BIViewerRenderEndEventHandler)Events[EventRenderEnd];
				if(renderEndEventHandler == null)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Gets or sets whether to show the Kpi button
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Whether to render the Kpi button.")]
		[Bindable(true)]
		public bool ShowButtonKpi
		{
			get
			{
				object o = ViewState["ShowButtonKpi"];
				if (o == null)
					return true;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowButtonKpi"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show the Filter button
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Whether to render the filter button.")]
		[Bindable(true)]
		public bool ShowButtonFilter
		{
			get
			{
				object o = ViewState["ShowButtonFilter"];
				if (o == null)
					return true;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowButtonFilter"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show the Chart button
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Whether to render the chart button.")]
		[Bindable(true)]
		public bool ShowButtonChart
		{
			get
			{
				object o = ViewState["ShowButtonChart"];
				if (o == null)
					return true;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowButtonChart"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show the ExportExcel button
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Whether to render the export to excel button.")]
		[Bindable(true)]
		public bool ShowButtonExportExcel
		{
			get
			{
				object o = ViewState["ShowButtonExportExcel"];
				if (o == null)
					return true;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowButtonExportExcel"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show the ExportPDF button
		/// </summary>
		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Whether to render the export to PDF button.")]
		[Bindable(true)]
		public bool ShowButtonExportPDF
		{
			get
			{
				object o = ViewState["ShowButtonExportPDF"];
				if (o == null)
					return true;
				else
					return (bool) o;
			}
			set
			{
				ViewState["ShowButtonExportPDF"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the XmlSchemaString to override software
		/// generated query.
		/// </summary>
		/// <value>String indicating well-formed XML containing
		/// schema to retrieve from Analysis Services 2005 cube</value>
		/// <remarks>
		/// The schema should be XML that will wellformed and conforms
		/// to an XmlSchemaString. Xml.
		/// </remarks>
		[Category("Data")]
		[DefaultValue("")]
		[Description("Xml string for the current settings.")]
		[Bindable(true)]
		[Browsable(false)]
		public string SettingsXml
		{
			get
			{
				// This is the settings XML that round-trips through the "_SettingsXml" hidden
				// field registered in OnPreRender and read in LoadPostData.
				object o = ViewState["SettingsXml"];
				if(o == null)
					return string.Empty;
				else
					return (string)o;
			}
			set
			{
				ViewState["SettingsXml"] = value;
			}
		}

		/// <summary>
		/// Gets the MDX query generated for the query selections.
		/// </summary>
		[Category("Data")]
		[DefaultValue("")]
		[Description("MDX query generated by the control.")]
		[Bindable(true)]
		[Browsable(false)]
		public string MDXQuery
		{
			get
			{
				// A new QueryBuilder is built on every read, so each access reparses SettingsXml
				// and regenerates the MDX.
				QueryBuilder query = new QueryBuilder(this);
				query.LoadSettings(this.SettingsXml);
				return query.BuildQuery();
			}
		}

		/// <summary>
		/// Gets the cube helper object
		/// </summary>
		internal CubeConnectionManager OlapHelper
		{
			get { return _cubeHelper; }
		}

		/// <summary>
		/// Gets whether the control is in design mode.
		/// </summary>
		private bool IsDesignMode
		{
			get
			{
				// Any sited control counts as design mode, and that suppresses scripts, the cube
				// list and the trial banner.
				if (this.Site != null)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Determines whether this assemblies license is a trial version.
		/// </summary>
		internal bool IsTrialVersion
		{
			// Throws if read after Dispose has released the license.
			get { return _license.IsTrial; }
		}

		/// <summary>
		/// Gets or sets the LogoImageUrl for the upper left corner.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The logo to display in the upper-left corner.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string LogoImageUrl
		{
			get {return _logoImageUrl;}
			set {_logoImageUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonChartUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the chart button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonChartUrl
		{
			get {return _buttonChartUrl;}
			set {_buttonChartUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonChartDisabledUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the disabled chart button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonChartDisabledUrl
		{
			get {return _buttonChartDisabledUrl;}
			set {_buttonChartDisabledUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonKpiUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the kpi button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonKpiUrl
		{
			get {return _buttonKpiUrl;}
			set {_buttonKpiUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonKpiDisabledUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the disabled kpi button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonKpiDisabledUrl
		{
			get {return _buttonKpiDisabledUrl;}
			set {_buttonKpiDisabledUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonKpiSelectedUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the selected kpi button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonKpiSelectedUrl
		{
			get {return _buttonKpiSelectedUrl;}
			set {_buttonKpiSelectedUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonRefreshUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the refresh button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonRefreshUrl
		{
			get {return _buttonRefreshUrl;}
			set {_buttonRefreshUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonRefreshDisabledUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the disabled refresh button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonRefreshDisabledUrl
		{
			get {return _buttonRefreshDisabledUrl;}
			set {_buttonRefreshDisabledUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonExportExcelUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the export Excel button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonExportExcelUrl
		{
			get {return _buttonExportExcelUrl;}
			set {_buttonExportExcelUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonExportExcelDisabledUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the disabled export Excel button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonExportExcelDisabledUrl
		{
			get {return _buttonExportExcelDisabledUrl;}
			set {_buttonExportExcelDisabledUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonExportPDFUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the export PDF button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonExportPDFUrl
		{
			get {return _buttonExportPDFUrl;}
			set {_buttonExportPDFUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonExportPDFDisabledUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the disabled export PDF button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		public string ButtonExportPDFDisabledUrl
		{
			get {return _buttonExportPDFDisabledUrl;}
			set {_buttonExportPDFDisabledUrl = value;}
		}

		/// <summary>
		/// Gets or sets the ButtonFilterUrl.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue("")]
		[Description("The image to display for the filter button.")]
		[Bindable(true)]
		[Editor(
			 typeof(System.Web.UI.Design.ImageUrlEditor),
			 typeof(System.Drawing.Design.UITypeEditor))]
		[Browsable(false)]
		public string ButtonFilterUrl
		{
			get {return _buttonFilterUrl;}
			set {_buttonFilterUrl = value;}
		}

		/// <summary>
		/// Gets or sets the XAxisContainerStyle
		/// </summary>
		[Category("Style")]
		[Description("Style applied to the XAxis container.")]
		[Bindable(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		public ContainerStyle XAxisContainerStyle
		{
			get
			{
				// Styles are created lazily. When creation happens after view-state tracking has
				// started, tracking is switched on here so that later changes are saved.
				if(_ctlXAxisContainerStyle == null)
				{
					_ctlXAxisContainerStyle = new ContainerStyle(ContainerType.XAxis);
					if (IsTrackingViewState)
						((IStateManager) _ctlXAxisContainerStyle).TrackViewState();
				}

				return _ctlXAxisContainerStyle;
			}
		}

		/// <summary>
		/// Gets or sets the YAxisContainerStyle
		/// </summary>
		[Category("Style")]
		[Description("Style applied to the YAxis container.")]
		[Bindable(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		public ContainerStyle YAxisContainerStyle
		{
			get
			{
				if(_ctlYAxisContainerStyle == null)
				{
					_ctlYAxisContainerStyle = new ContainerStyle(ContainerType.YAxis);
					if (IsTrackingViewState)
						((IStateManager) _ctlYAxisContainerStyle).TrackViewState();
				}

				return _ctlYAxisContainerStyle;
			}
		}

		/// <summary>
		/// Gets or sets the MeasureContainerStyle
		/// </summary>
		[Category("Style")]
		[Description("Style applied to the measure container.")]
		[Bindable(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		public ContainerStyle MeasureContainerStyle
		{
			get
			{
				if(_ctlMeasureContainerStyle == null)
				{
					_ctlMeasureContainerStyle = new ContainerStyle(ContainerType.Measure);
					if (IsTrackingViewState)
						((IStateManager) _ctlMeasureContainerStyle).TrackViewState();
				}

				return _ctlMeasureContainerStyle;
			}
		}

		/// <summary>
		/// Gets or sets the DimensionContainerStyle
		/// </summary>
		[Category("Style")]
		[Description("Style applied to the dimension container.")]
		[Bindable(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		public ContainerStyle DimensionContainerStyle
		{
			get
			{
				if(_ctlDimensionContainerStyle == null)
				{
					_ctlDimensionContainerStyle = new ContainerStyle(ContainerType.Dimension);
					if (IsTrackingViewState)
						((IStateManager) _ctlDimensionContainerStyle).TrackViewState();
				}

				return _ctlDimensionContainerStyle;
			}
		}

		/// <summary>
		/// Gets or sets the DataContainerStyle
		/// </summary>
		[Category("Style")]
		[Description("Style applied to the data container.")]
		[Bindable(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		public ContainerStyle DataContainerStyle
		{
			get
			{
				if(_ctlDataContainerStyle == null)
				{
					_ctlDataContainerStyle = new ContainerStyle(ContainerType.Data);
					// The data container starts with padding cleared, so no padding is rendered
					// unless it is set explicitly.
					_ctlDataContainerStyle.Padding = Unit.Empty;
					if (IsTrackingViewState)
						((IStateManager) _ctlDataContainerStyle).TrackViewState();
				}

				return _ctlDataContainerStyle;
			}
		}

		/// <summary>
		/// Gets or sets the ContainerItemStyle
		/// </summary>
		[Category("Style")]
		[Description("The visual style of the control container items.")]
		[Bindable(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		public ContainerItemStyle ContainerItemStyle
		{
			get
			{
				if(_ctlContainerItemStyle == null)
				{
					_ctlContainerItemStyle = new ContainerItemStyle();
					if (IsTrackingViewState)
						((IStateManager) _ctlContainerItemStyle).TrackViewState();
				}
				return _ctlContainerItemStyle;
			}
		}

		#region ASP.NET Unused Properties

		/// <summary>Gets or sets access key that allows you to quickly navigate to the Web server control.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string AccessKey
		{
			get { return base.AccessKey; }
			set { base.AccessKey = value; }
		}

		/// <summary>Gets or sets the tab position of the Web server control.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override short TabIndex
		{
			get { return base.TabIndex; }
			set { base.TabIndex = value; }
		}

		/// <summary>Gets the font properties associated with the Web server control.
		/// </summary>
		[Browsable( false ), EditorBrowsable(EditorBrowsableState.Never)]
		public override FontInfo Font
		{
			get { return base.Font; }
		}

		/// <summary>Gets or sets a value that indicates whether a server control is rendered as UI on the page.
		/// </summary>
		[Browsable( false ), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Enabled
		{
			get { return base.Enabled; }
			set { base.Enabled = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether view state is maintained across page
		/// requests.
		/// </summary>
		[Browsable( false ), EditorBrowsable(EditorBrowsableState.Never)]
		public override bool EnableViewState
		{
			get { return base.EnableViewState; }
			set { base.EnableViewState = value; }
		}

		/// <summary>
		/// Gets or sets the tool tip displayed whent the mouse at client-side pointer hovers over the contorl.
		/// </summary>
		[Browsable( false ), EditorBrowsable(EditorBrowsableState.Never)]
		public override string ToolTip
		{
			get { return base.ToolTip; }
			set { base.ToolTip = value; }
		}

		/// <summary>Gets or sets the color of the foreground of the control.
		/// </summary>
		[Browsable( false ), EditorBrowsable(EditorBrowsableState.Never)]
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}

		#endregion ASP.NET Unused Properties

		#endregion Properties

		#region Constructor & Destructor

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public BIViewer() : base()
		{
			// Load the license file
			_license = (SecureLicense.SecureLicense) LicenseManager.Validate(
				typeof(BIViewer),this);

			// Create the cube connection manager
			_cubeHelper = new CubeConnectionManager(this);

			// Set the default width and height
			if (this.Width == Unit.Empty)
				this.Width = Unit.Percentage(100);
			if (this.Height == Unit.Empty)
				this.Height = Unit.Pixel(500);
		}

		/// <summary>
		/// This member overrides <see cref="Control.Dispose"/>.
		/// </summary>
		public sealed override void Dispose() 
		{
			// Dispose(true) disposes the license and then reaches the explicit
			// IDisposable.Dispose, which disposes the cube helper.
			Dispose(true);
			GC.SuppressFinalize(this);
			base.Dispose();
		}


		/// <summary>
		/// This member overrides <see cref="Control.Dispose"/>.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing) 
		{
			// _disposed is set even when disposing is false, so a later Dispose(true) skips
			// releasing the license and cube helper.
			if  (!this._disposed) 
			{
				if (disposing)
				{
					if (this._license != null)
					{
						this._license.Dispose();
						this._license = null;
					}
					((IDisposable)this).Dispose();
				}
			}
			this._disposed = true;         
		}

		#endregion Constructor & Destructor

		#region Private members

		/// <summary>
		/// Gets the URL for a client script
		/// </summary>
		/// <param name="scriptName">Name of a client script</param>
		/// <returns>The URL for the specific script resource</returns>
		private string GetScriptWebResourceUrl(string scriptName)
		{
			// The name must match an embedded resource that is exposed as a web resource, or the
			// generated URL will not resolve.
			return this.Page.ClientScript.GetWebResourceUrl(
				this.GetType(),"Evnono.Web.Resources.Scripts." + scriptName);
		}

		/// <summary>
		/// Gets the URL for an image.
		/// </summary>
		/// <param name="imageName">Name of an image</param>
		/// <returns>The URL for the specific image resource</returns>
		internal string GetImageUrl(string imageName)
		{
			return this.Page.ClientScript.GetWebResourceUrl(
				this.GetType(),"Evnono.Web.Resources.Images." + imageName);
		}

		#endregion

		#region Event Overrides

		/// <summary>
		/// Overrides OnInit method.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			// Register the chart license
			Nevron.Utility.NLicense nLicense = new Nevron.Utility.NLicense("NEVRON-LICENSE-KEY-PLACEHOLDER");
			// This sets the chart library's process-wide license and locks it on every page init,
			// before any chart control renders.
			Nevron.Utility.NLicenseManager.Instance.SetLicense(nLicense);
			Nevron.Utility.NLicenseManager.Instance.LockLicense = true;

			// LoadPostData reads a field named UniqueID + "_SettingsXml" rather than UniqueID.
			// Without this registration ASP.NET would never call LoadPostData for this control.
			Page.RegisterRequiresPostBack(this);
		}

		/// <summary>
		/// Gets the HTML tag key used for rendering
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get {return HtmlTextWriterTag.Div;}
		}

		/// <summary>
		/// Overrides the OnPreRender method.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// In design mode no hidden field or scripts are registered; the stylesheet below is
			// still added.
			if (this.Page != null && !IsDesignMode)
			{
				// Register our hidden field containing settings xml
				string settingsXml = this.Page.Server.UrlEncode(
					this.SettingsXml).Replace("+","%20");
				// The field name must match the key read in LoadPostData.
				this.Page.ClientScript.RegisterHiddenField(
					this.UniqueID + "_SettingsXml",settingsXml);

				// Register our start script always
				string startupScript = string.Empty;
				string onLoadScript = "<script language=\"javascript\">" +
					"OLAPViewer.init('{0}', '{1}', '{2}', {3}, {4}, {5}, {6});</script>";
				// On a postback AutorunQueryOnPostback decides whether the query runs; on the
				// first load AutorunQueryOnLoad does.
				bool autorun = this.Page.IsPostBack ? this.AutorunQueryOnPostback :
					this.AutorunQueryOnLoad;
				// Invariant culture and lower-cased booleans keep the arguments valid script
				// literals, for example 'true' instead of 'True'. Units render as text such as
				// "150px".
				startupScript = string.Format(CultureInfo.InvariantCulture,onLoadScript,
					this.UniqueID,
					this.ColumnHeaderWidth.ToString(),
					this.RowHeaderWidth.ToString(),
					this.ShowEmptyColumns.ToString().ToLower(),
					this.ShowEmptyRows.ToString().ToLower(),
					this.EnableDrillthrough.ToString().ToLower(),
					autorun.ToString().ToLower());
				// RegisterStartupScript ignores a second registration with the same type and key,
				// so on a page with several viewers only the first instance's init call is
				// emitted.
				if(!this.Page.ClientScript.IsClientScriptBlockRegistered("OLAPLoad"))
					this.Page.ClientScript.RegisterStartupScript(this.GetType(),
						"OLAPLoad",startupScript);

				// Register our script inclusions
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.OLAPViewer.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.IJL.Core.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.IJL.UI.Window.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.IJL.UI.DebugWindow.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.IJL.UI.Table.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.OLAPContainer.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.OLAPItem.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.OLAPRefreshWindow.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.OLAPOptionsWindow.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.OLAPChartWindow.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.BIBreadcrumb.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.BIDrillthroughWindow.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.BIFilterWindow.js");
				this.Page.ClientScript.RegisterClientScriptResource(
					this.GetType(),"Evnono.Web.Resources.Scripts.BIFilterOptionsWindow.js");
			}

			// Register our css inclusions
			if (this.Page != null)
			{
				// Register the css always
				string cssInclude = "<link rel='stylesheet' type='text/css' href='{0}' />";
				string css = this.Page.ClientScript.GetWebResourceUrl(
					this.GetType(),"Evnono.Web.Resources.Scripts.OLAPViewer.css");
				// A new link literal is added to the head on every PreRender call.
				LiteralControl cssLiteral = new LiteralControl(string.Format(cssInclude,css));
				try
				{
					// Page.Header is null when the head tag lacks runat=server. The resulting
					// failure is replaced by an exception that explains this requirement.
					this.Page.Header.Controls.Add(cssLiteral);
				}
				catch
				{
					throw new System.ApplicationException(
						"BIViewer requires a 'runat=server' in the page head tag.");
				}
			}

			// The base call runs last, after the registrations above.
			base.OnPreRender (e);
		}

		/// <summary>
		/// Overrides the OnLoad method and loads the 
		/// client callback event and javascript.
		/// The callback is used to run a mdx query.
		/// </summary>
		/// <param name="e">The current instance of the event.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			System.Web.UI.ClientScriptManager script = this.Page.ClientScript;
			// The returned string is not used; calling this is what causes the page to include the
			// client callback script that the viewer's scripts rely on.
			script.GetCallbackEventReference(
				this,"","","");
		}

		/// <summary>
		/// Create any runtime child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			// This chart instance is replaced whenever a "Chart" callback renders a new one.
			if (ShowButtonChart)
				_ctlChart = new NChartControl();
		}

		/// <summary>
		/// This member overrides <see cref="M:System.Web.UI.Control.Render"/>.
		/// </summary>
		/// <param name="writer"></param>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			// The element IDs below are the names the client scripts look up. For example, a
			// UniqueID of "ctl00$V1" gives "ctl00$V1_DataDiv".
			base.RenderContents(writer);

			// Get our ID's for rendering
			_renderDivLogo = this.UniqueID + "_LogoDiv";
			_renderImgLogo = this.UniqueID + "_Logo";
			_renderDivCubes = this.UniqueID + "_CubesDiv";
			_renderSelectCubes = this.UniqueID + "_CubesList";
			_renderDivCenter = this.UniqueID + "_CenterDiv";
			_renderDivData = this.UniqueID + "_DataDiv";
			_renderDivKpi = this.UniqueID + "_KPIDiv";
			_renderDivToolbar = this.UniqueID + "_ToolbarDiv";
			_renderDivRefresh = this.UniqueID + "_RefreshDiv";
			_renderDivBreadcrumb = this.UniqueID + "_BreadcrumbDiv";
			_renderDivButtons = this.UniqueID + "_ButtonsDiv";
			_renderImgRefresh = this.UniqueID + "_BIButtonRefresh";
			_renderImgKpi = this.UniqueID + "_BIButtonKpi";
			_renderImgFilter = this.UniqueID + "_BIButtonFilter";
			_renderImgExportExcel = this.UniqueID + "_BIButtonExportExcel";
			_renderImgExportPDF = this.UniqueID + "_BIButtonExportPDF";
			_renderImgChart = this.UniqueID + "_BIButtonChart";
			_renderDivXAxisContainer = this.UniqueID + "_Container_XAxis";
			_renderDivYAxisContainer = this.UniqueID + "_Container_YAxis";
			_renderDivMeasureContainer = this.UniqueID + "_Container_Measure";
			_renderDivDimensionContainer = this.UniqueID + "_Container_Dimension";

			// Get the selected cube
			string selectedCubeID = string.Empty;
			if (this.SettingsXml.Length > 0)
			{
				// A cube id stored as "[Sales]" is trimmed to "Sales" so it can be compared with
				// the keys of the cube list. If the node is missing or has no value, the id is
				// left empty.
				XmlDocument xdSettings = _cubeHelper.ParseSettingsXml(this.SettingsXml);
				try
				{
					selectedCubeID = xdSettings.SelectSingleNode(
						"BIViewerSettings/Cube/@id").Value;
					// TrimStart and TrimEnd remove every leading '[' and trailing ']', not just
					// one of each.
					selectedCubeID = selectedCubeID.TrimStart("[".ToCharArray()).TrimEnd(
						"]".ToCharArray());
				}
				catch{}
			}

			// Render our item templates
			writer.AddStyleAttribute(
				HtmlTextWriterStyle.Visibility,"hidden");
			// The item template span is never shown itself; its ID and style give client code a
			// prototype for container items.
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display,"none");
			writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex,"99");
			writer.AddAttribute(HtmlTextWriterAttribute.Id,
				this.UniqueID + "_ItemTemplate");
			this.ContainerItemStyle.AddAttributesToRender(writer);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();

			// Render a context menu
			writer.AddAttribute(HtmlTextWriterAttribute.Id,
				this.UniqueID + "_DataContextMenu");
			// HtmlTextWriter applies added attributes and styles to the next RenderBeginTag only,
			// so each group below belongs to the tag that immediately follows it.
			writer.AddAttribute("onmouseout","OLAPViewer_SwitchMenu();");
			writer.AddAttribute("onmouseover","OLAPViewer_SwitchMenu();");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Position,
				"absolute");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display,
				"none");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width,
				"100px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor,
				"White");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor,
				"Gray");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle,
				"outset");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth,
				"2px");
			writer.AddAttribute("onclick", "OLAPViewer_ClickMenu();");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.AddAttribute(HtmlTextWriterAttribute.Class,
				"menuItem");
			writer.AddAttribute(HtmlTextWriterAttribute.Id,
				this.UniqueID + "_Menu_Drillthrough");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write("Drillthrough");
			writer.RenderEndTag();
			writer.RenderEndTag();

			// Start our parent container table
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			// The outer table takes the control's Width and Height, which default to 100% and
			// 500px from the constructor.
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width,
				this.Width.ToString());
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height,
				this.Height.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			// Show a trial message
			if (!this.IsDesignMode && this.IsTrialVersion)
			{
				// Show message
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
				writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "30px");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
				writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14px");
				writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "bold");
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				writer.Write("This is a trial version. Data limited to 10 rows. " +
					"Please visit <a href=\"http://www.product-vendor.example/\">http://www.product-vendor.example/</a> to purchase.");
				writer.RenderEndTag();
				writer.RenderEndTag();
				writer.RenderEndTag();

				// For trial version, break at random to force a refresh
				Random r = new Random();
				// The second generator is seeded from the first, which is seeded from the clock.
				// Next(100) gives 0 to 99, so values 91 to 99 trigger this break, about 9 times in
				// 100 renders.
				Random r2 = new Random(r.Next(1000));
				int i = r2.Next(100);
				if (i > 90)
				{
					writer.RenderBeginTag(HtmlTextWriterTag.Tr);
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
					writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "14px");
					writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "bold");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					writer.Write("<br><br>Trial version randomly does not render. " +
						"Please refresh your browser to try again.");
					writer.RenderEndTag();
					writer.RenderEndTag();
					writer.RenderEndTag();
					// The fourth end tag closes the outer table opened above, so the markup stays
					// balanced even though the rest of the layout is skipped.
					writer.RenderEndTag();
					// Returning here skips the whole layout, including the cube list and all
					// containers.
					return;
				}
			}

			#region Top row

			// In ReadOnly mode the rows and cells that hold bars and buttons are still rendered,
			// only hidden with display:none, so client scripts can still find their IDs.
			if (this.ViewMode == BIViewerMode.ReadOnly)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			#region Logo cell
			
			// The rowspan of 2 lets this cell also cover the X axis row. That row therefore
			// renders only two cells of its own.
			writer.AddAttribute(HtmlTextWriterAttribute.Rowspan,"2");
			writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "110px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "70px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivLogo);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			// Does the user want a custom image
			if (this._logoImageUrl != string.Empty)
			{
				// The custom logo URL is written as given, without ResolveClientUrl, unlike the
				// button image URLs below, so "~/" paths are not resolved.
				writer.AddAttribute(HtmlTextWriterAttribute.Src, this._logoImageUrl);
				writer.AddAttribute(HtmlTextWriterAttribute.Width, "108");
				writer.AddAttribute(HtmlTextWriterAttribute.Height, "70");
				writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
				writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgLogo);
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			else
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, "EvnonoLogo");
				writer.AddAttribute(HtmlTextWriterAttribute.Href, "http://www.product-vendor.example/");
				writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.AddAttribute(HtmlTextWriterAttribute.Src, this.GetImageUrl("logo.jpg"));
				writer.AddAttribute(HtmlTextWriterAttribute.Width, "108");
				writer.AddAttribute(HtmlTextWriterAttribute.Height, "70");
				writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
				writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgLogo);
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			// This closes only the logo div; the cube list below shares the same table cell.
			writer.RenderEndTag();
			#endregion Logo Cell
			#region List

			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "130px");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivCubes);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "bold");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "8pt");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, "Verdana");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write("Cubes:");
			writer.RenderEndTag();

			// Write our cube list div
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "8pt");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, _renderSelectCubes);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderSelectCubes);
			writer.RenderBeginTag(HtmlTextWriterTag.Select);
			if (!this.IsDesignMode)
			{
				// Hashtable enumeration order is not defined, so when no cube id is stored the
				// option marked selected is whichever entry is enumerated first. If a stored id is
				// not among the keys, no option is marked.
				Hashtable cubes = _cubeHelper.GetCubeNames();
				bool foundCube = false;
				foreach(DictionaryEntry de in cubes)
				{
					if ((de.Key.ToString() == selectedCubeID) || 
						((selectedCubeID == string.Empty) && (foundCube == false)))
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Selected, "true");
						foundCube = true;
					}
					// Option values are wrapped in brackets again, which reverses the trim applied
					// to the stored id above.
					writer.AddAttribute(HtmlTextWriterAttribute.Value,
						"[" + de.Key.ToString() + "]");
					writer.RenderBeginTag(HtmlTextWriterTag.Option);
					writer.Write(de.Value.ToString());
					writer.RenderEndTag();
				}
			}
			writer.RenderEndTag();
			writer.RenderEndTag();
			// This closes the logo and cube-list cell.
			writer.RenderEndTag();
		
			#endregion Cube List

			#region Dimension Container

			// Add our Toolbar container DIV
			if (this.ViewMode == BIViewerMode.ReadOnly)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "75px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.DimensionContainerStyle.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "75px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.MarginBottom, "3px");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivDimensionContainer);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
			writer.RenderEndTag();
	
			#endregion Dimension Container

			#endregion

			#region Middle row
			
			// Add our Measure container DIV
			if (this.ViewMode == BIViewerMode.ReadOnly)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

			#endregion

			#region Middle Middle Row

			if (this.ViewMode == BIViewerMode.ReadOnly)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			// This style is applied to the X axis cell that begins on the next tag.
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, 
				this.ContainerItemStyle.Height.ToString());

			#region Top Dimension Container Cell 

			// Add our Measure Toolbar DIV
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.XAxisContainerStyle.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, 
				this.ContainerItemStyle.Height.ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivXAxisContainer);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
			writer.RenderEndTag();

			#endregion Top Dimension Container Cell

			#region Top Right Cell
			
			// Add our Buttons Cell
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// This cell completes the X axis row. The logo cell above spans into this row, so the
			// row still lines up as three columns.
			writer.Write("&nbsp;");
			writer.RenderEndTag();
			writer.RenderEndTag();

			#endregion Top Right Cell

			#endregion 
			
			#region Bottom row

			// Start our row
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			#region Left dimension container

			if (this.ViewMode == BIViewerMode.ReadOnly)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddAttribute(HtmlTextWriterAttribute.Valign,"top");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.YAxisContainerStyle.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height,"100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, 
				this.ContainerItemStyle.Width.ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivYAxisContainer);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
			writer.RenderEndTag();

			#endregion

			#region Middle column

			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivCenter);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);


			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			
			#region Toolbar
			
			// Add a cell for toolbar & query info
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "30px");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivToolbar);
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			// Show the toolbar info
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Align, "left");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// The ID is built inline but equals _renderDivBreadcrumb; keep the two in step.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.UniqueID + "_BreadcrumbDiv");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "30px");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
			writer.RenderEndTag();

			// Add our Buttons Cell
			writer.AddAttribute(HtmlTextWriterAttribute.Nowrap, "nowrap");
			writer.AddAttribute(HtmlTextWriterAttribute.Align, "left");
			writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			
			// Add our reload image button
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "Refresh data");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, "Refresh data");
			// Each button renders twice. The first image is the disabled image and is shown by
			// default; the hidden "_Enabled" copy is the active image for the client scripts to
			// swap in. Custom URLs go through ResolveClientUrl, and empty ones fall back to
			// embedded images.
			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonRefreshDisabledUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonRefreshDisabledUrl) : this.GetImageUrl("button_refresh_disabled.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgRefresh);
			writer.AddStyleAttribute("cursor","default");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonRefreshUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonRefreshUrl) : GetImageUrl("button_refresh.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgRefresh + "_Enabled");
			writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			// Add our kpi image button
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "Show Kpi List");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, "Show Kpi List");
			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonKpiDisabledUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonKpiDisabledUrl) : GetImageUrl("button_kpi_disabled.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgKpi);
			writer.AddStyleAttribute("cursor","default");
			// The Show... flags hide only the disabled image. The "_Enabled" and "_Selected"
			// copies are always rendered hidden.
			if (this.ShowButtonKpi == false)
				writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonKpiUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonKpiUrl) : GetImageUrl("button_kpi.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgKpi + "_Enabled");
			writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonKpiSelectedUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonKpiSelectedUrl) : GetImageUrl("button_kpi_selected.gif"));
			// The KPI button has a third state, "_Selected", which is also rendered hidden.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgKpi + "_Selected");
			writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			// Add our filter image button
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "Filter data");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, "Filter data");
			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this._buttonFilterDisabledUrl != string.Empty ? this.Page.ResolveClientUrl(
				this._buttonFilterDisabledUrl) : GetImageUrl("button_filter_disabled.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgFilter);
			writer.AddStyleAttribute("cursor","default");
			if (this.ShowButtonFilter == false)
				writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src,
				this.ButtonFilterUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonFilterUrl) : GetImageUrl("button_filter.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgFilter + "_Enabled");
			writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			// Add our exporttoexcel image button
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "Export data to Excel");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, "Export data to Excel");
			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonExportExcelDisabledUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonExportExcelDisabledUrl) : GetImageUrl("button_exportexcel_disabled.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgExportExcel);
			writer.AddStyleAttribute("cursor","default");
			if (this.ShowButtonExportExcel == false)
				writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonExportExcelUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonExportExcelUrl) : GetImageUrl("button_exportexcel.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, 
				_renderImgExportExcel + "_Enabled");
			writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			// Add our exporttopdf image button
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "Export data as PDF");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, "Export data as PDF");
			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonExportPDFDisabledUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonExportPDFDisabledUrl) : GetImageUrl("button_exportpdf_disabled.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgExportPDF);
			writer.AddStyleAttribute("cursor","default");
			if (this.ShowButtonExportPDF == false)
				writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonExportPDFUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonExportPDFUrl) : GetImageUrl("button_exportpdf.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, 
				_renderImgExportPDF + "_Enabled");
			writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();
			
			// Add our chart image button
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, "View chart");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, "View chart");
			writer.AddAttribute(HtmlTextWriterAttribute.Src, 
				this.ButtonChartDisabledUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonChartDisabledUrl) : GetImageUrl("button_chart_disabled.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgChart);
			writer.AddStyleAttribute("cursor","default");
			if (this.ShowButtonChart == false)
				writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Src,
				this.ButtonChartUrl != string.Empty ? this.Page.ResolveClientUrl(
				this.ButtonChartUrl) : this.GetImageUrl("button_chart.gif"));
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderImgChart + "_Enabled");
			writer.AddStyleAttribute("display","none");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();

			// These close the buttons cell, the toolbar row, the toolbar table, and then the
			// center table's first cell and row.
			writer.RenderEndTag();
			
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();
			
			#endregion Toolbar
			
			#region Refresh
			
			// Start our row
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			// Start our refresh
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "15px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "lightgoldenrodyellow");
			writer.AddStyleAttribute("border-top","solid 1px black");
			writer.AddStyleAttribute("border-left","solid 1px black");
			writer.AddStyleAttribute("border-right","solid 1px black");
			writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "Blue");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, "Verdana");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, "8pt");
			// Both cursor values are written; browsers that do not recognise "hand" keep
			// "pointer".
			writer.AddStyleAttribute(HtmlTextWriterStyle.Cursor, "pointer");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Cursor, "hand");
			writer.AddStyleAttribute(HtmlTextWriterStyle.PaddingTop, "2px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.PaddingBottom, "2px");
			// The "settings have changed" banner starts hidden and is shown by client script.
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivRefresh);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write("Settings have changed. Click here to refresh...");
			writer.RenderEndTag();
			
			#endregion Refresh
			#region Data container

			// Add our Data container DIV
			this.DataContainerStyle.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width,"100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height,"100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily,"Verdana");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize,"9pt");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow,"auto");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivData);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();

			// Add our Kpi container DIV
			this.DataContainerStyle.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width,"100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height,"30%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily,"Verdana");
			writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize,"9pt");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow,"auto");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivKpi);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();

			// End our data container
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();

			#endregion Data container 

			#endregion Center

			// Separator
			writer.RenderEndTag();
            
			// Add our Measure container DIV
			if (this.ViewMode == BIViewerMode.ReadOnly)
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.MeasureContainerStyle.AddAttributesToRender(writer);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height,"100%");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, 
				this.ContainerItemStyle.Width.ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Id, _renderDivMeasureContainer);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
			writer.RenderEndTag();

			#endregion Bottom

			// Render the closing container
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		/// <summary>
		/// Overrides the LoadPostData method and examines
		/// the POST hidden fields for modifications to the
		/// SettingsXml hidden field. If the hidden field has changed
		/// from base XML, then load the new SettingsXml.
		/// </summary>
		/// <param name="postDataKey"></param>
		/// <param name="postCollection"></param>
		/// <returns>Returns true if the SettingsXml hidden field
		/// has changed from base XML.</returns>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			// The key must match the hidden field registered in OnPreRender. The comparison below
			// is exact and case-sensitive, so any change to the decoded text counts as a new
			// setting.
			string newSettingsXml = 
				postCollection[this.UniqueID + "_SettingsXml"];
			string oldSettingsXml = this.SettingsXml;
			string settingsXml = this.Page.Server.UrlDecode(newSettingsXml);
			if(!oldSettingsXml.Equals(settingsXml))
			{
				this.SettingsXml = settingsXml;
				this._settingsChanged = true;
				// Returning true makes ASP.NET call RaisePostDataChangedEvent later in the
				// request, after all post data has been loaded.
				return true;
			}

			return false;
		}

		/// <summary>
		/// Raises the PostDataChanged event if _settingsChanged is set to true.
		/// </summary>
		public void RaisePostDataChangedEvent()
		{
			// The event fires only when LoadPostData found different settings on this request.
			if (_settingsChanged)
				OnSettingsChanged(new 
					BIViewerSettingsChangedEventArgs(
					this.SettingsXml));
		}
		#endregion Overrides

		#region Custom events

		// Define keys that index events in the Events propery
		private static readonly object EventSettingsChanged =
			new object();
		/// <summary>
		/// Static keys give each event one slot in the control's Events list, which is shared by
		/// all instances.
		/// </summary>
		private static readonly object EventRenderTimeout =
			new object();
		private static readonly object EventCellRender =
			new object();
		private static readonly object EventRenderEnd =
			new object();
		private static readonly object EventSelectedCubeChanged =
			new object();
		private static readonly object EventPreQuery =
			new object();

		/// <summary>
		/// Provide implementation for the public event.
		/// This adds/removes the specified delegate from the event collection.
		/// </summary>
		[Category("Behavior")]
		public event BIViewerRenderTimeoutEventHandler RenderTimeout
		{
			add{Events.AddHandler(EventRenderTimeout, value);}
			remove{Events.RemoveHandler(EventRenderTimeout, value);}
		}

		/// <summary>
		/// Provide implementation for the public event.
		/// This adds/removes the specified delegate from the event collection.
		/// </summary>
		[Category("Behavior")]
		public event BIViewerCellRenderEventHandler CellRender
		{
			add{Events.AddHandler(EventCellRender, value);}
			remove{Events.RemoveHandler(EventCellRender, value);}
		}

		/// <summary>
		/// Provide implementation for the public event.
		/// This adds/removes the specified delegate from the event collection.
		/// </summary>
		[Category("Behavior")]
		public event BIViewerRenderEndEventHandler RenderEnd
		{
			add{Events.AddHandler(EventRenderEnd, value);}
			remove{Events.RemoveHandler(EventRenderEnd, value);}
		}
			
		/// <summary>
		/// Provide implementation for the public event.
		/// This adds/removes the specified delegate from the event collection.
		/// </summary>
		[Category("Behavior")]
		public event BIViewerSettingsChangedEventHandler SettingsChanged
		{
			add{Events.AddHandler(EventSettingsChanged, value);}
			remove{Events.RemoveHandler(EventSettingsChanged, value);}
		}

		/// <summary>
		/// Provide implementation for the public event.
		/// This adds/removes the specified delegate from the event collection.
		/// </summary>
		[Category("Behavior")]
		public event BIViewerSelectedCubeChangedEventHandler SelectedCubeChanged
		{
			add{Events.AddHandler(EventSelectedCubeChanged, value);}
			remove{Events.RemoveHandler(EventSelectedCubeChanged, value);}
		}

		/// <summary>
		/// Provide implementation for the public event.
		/// This adds/removes the specified delegate from the event collection.
		/// </summary>
		[Category("Behavior")]
		public event BIViewerPreQueryEventHandler PreQuery
		{
			add{Events.AddHandler(EventPreQuery, value);}
			remove{Events.RemoveHandler(EventPreQuery, value);}
		}

		/// <summary>
		/// Raises the EventRenderTimeout event.
		/// </summary>
		/// <param name="e"></param>
		internal virtual void OnRenderTimeout(BIViewerRenderTimeoutEventArgs e)
		{
			BIViewerRenderTimeoutEventHandler renderTimeoutEventHandler =
				(BIViewerRenderTimeoutEventHandler)Events[EventRenderTimeout];
			// Each On... method looks up the delegate at call time and does nothing when no
			// handler is attached.
			if(renderTimeoutEventHandler != null)
			{
				renderTimeoutEventHandler(this, e);
			}
		}

		/// <summary>
		/// Raises the CellRender event.
		/// </summary>
		/// <param name="e"></param>
		internal virtual void OnCellRender(BIViewerCellRenderEventArgs e)
		{
			BIViewerCellRenderEventHandler cellRenderHandler =
				(BIViewerCellRenderEventHandler)Events[EventCellRender];
			if(cellRenderHandler != null)
			{
				cellRenderHandler(this, e);
			}
		}

		/// <summary>
		/// Raises the RenderEnd event.
		/// </summary>
		/// <param name="e"></param>
		internal virtual void OnRenderEnd(BIViewerRenderEndEventArgs e)
		{
			BIViewerRenderEndEventHandler renderEndEventHandler =
				(BIViewerRenderEndEventHandler)Events[EventRenderEnd];
			if(renderEndEventHandler != null)
			{
				renderEndEventHandler(this, e);
			}
		}

		/// <summary>
		/// Raises the SettingsChanged event.
		/// </summary>
		/// <param name="e"></param>
		internal virtual void OnSettingsChanged(BIViewerSettingsChangedEventArgs e)
		{
			BIViewerSettingsChangedEventHandler settingsChangedEventHandler =
				(BIViewerSettingsChangedEventHandler) Events[EventSettingsChanged];
			if(settingsChangedEventHandler != null)
			{
				settingsChangedEventHandler(this, e);
			}
		}

		/// <summary>
		/// Raises the SelectedCubeChanged event.
		/// </summary>
		/// <param name="e"></param>
		internal virtual void OnSelectedCubeChanged(BIViewerSelectedCubeChangedEventArgs e)
		{
			BIViewerSelectedCubeChangedEventHandler selectedCubeChangedEventHandler =
				(BIViewerSelectedCubeChangedEventHandler) Events[EventSelectedCubeChanged];
			if(selectedCubeChangedEventHandler != null)
			{
				selectedCubeChangedEventHandler(this, e);
			}
		}

		/// <summary>
		/// Raises the PreQuery event.
		/// </summary>
		/// <param name="e"></param>
		internal virtual void OnPreQuery(BIViewerPreQueryEventArgs e)
		{
			BIViewerPreQueryEventHandler preQueryEventHandler =
				(BIViewerPreQueryEventHandler) Events[EventPreQuery];
			if(preQueryEventHandler != null)
			{
				preQueryEventHandler(this, e);
			}
		}

		#endregion Events

		#region Callback Implementations

		/// <summary>
		/// This member implements <see cref="M:ICallbackEventHandler.GetCallbackResult"/>.
		/// </summary>
		public string GetCallbackResult()
		{
			return _callbackResult;
		}
      
		/// <summary>
		/// This member implements <see cref="M:ICallbackEventHandler.RaiseCallbackEvent"/>.
		/// </summary>
		public void RaiseCallbackEvent(string eventArgument)
		{
			try
			{
				// The connection string is resolved before any command is handled. A missing
				// web.config entry therefore surfaces as exception details in the callback result,
				// whatever the command is.
				string currentConnectionString = this.ConnectionString;
				int currentCommandTimeoutSeconds = this.CommandTimeoutSeconds;
				// Command pattern:
				// eventArgument[0] = type of request
				// eventArgument[1] = current OlapQuerySettings
				// eventArgument[2] = other as needed
				//
				// eventArgument[0] = CubeData
				// eventArgument[0] = CubeMembers
				// eventArgument[0] = Chart
				// eventArgument[1] = querySettingsXml
				string[] command;
				// The argument is split on '~' with no escaping, so a field must not contain '~'
				// unless it is URL-encoded. A missing field throws IndexOutOfRangeException, which
				// the catch below turns into exception details.
				command = eventArgument.Split("~".ToCharArray());
				string selectedCubeID = string.Empty;

				// Ensure we have valid settings xml
				string querySettingsXml = string.Empty;
				QueryBuilder query = null;
				// For every command except these three, field 1 is URL-encoded settings XML and a
				// QueryBuilder is built from it. The exempt commands use field 1 as a cube id, and
				// query stays null for them.
				if (command[0] != "CubeData" && 
					command[0] != "Kpi" && 
					command[0] != "GetLevelMembers")
				{
					querySettingsXml = 
						this.Page.Server.UrlDecode(command[1]);
					query = new QueryBuilder(this);
					query.LoadSettings(querySettingsXml);
				}

				// Handle the command
				switch(command[0])
				{
					case "Chart":
						ChartRenderer.ChartType chartType =
							ChartRenderer.ChartType.Pie;
						// An unrecognised chart type keeps the Pie default.
						switch(command[2])
						{
							case "pie":
								chartType = ChartRenderer.ChartType.Pie;
								break;
							case "bar":
								chartType = ChartRenderer.ChartType.Bar;
								break;
							case "line":
								chartType = ChartRenderer.ChartType.Line;
								break;
						}
						int chartWidth = 500;
						int chartHeight = 500;
						// If parsing fails, the remaining sizes keep 500. For example, a valid
						// width with a bad height gives width N and height 500.
						try
						{
							chartWidth = int.Parse(command[3]);
							chartHeight = int.Parse(command[4]);
						}
						catch{}
						ChartRenderer.ChartShowBy chartShowBy =
							command[5] == "Columns" ? ChartRenderer.ChartShowBy.Columns :
							ChartRenderer.ChartShowBy.Rows;
						string chartSubType = command[6];
						// Unlike the sizes, bad angle or elevation values throw and end the
						// request with exception details.
						int threeDAngle = int.Parse(command[7]);
						int threeDElevation = int.Parse(command[8]);

						// Render the query
						ChartRenderer chartRenderer = new ChartRenderer(this);
						this._ctlChart = 
							chartRenderer.RenderFromCube(query,
							currentConnectionString, chartType, chartWidth, chartHeight, 
							this.MaxChartMembers, chartShowBy, chartSubType, 
							threeDAngle, threeDElevation);

						using(MemoryStream ms = new MemoryStream())
						{
							// StreamWriter defaults to UTF-8. The bytes are decoded with the
							// writer's own encoding, and the Flush must come before ToArray or the
							// buffered text would be missing.
							StreamWriter sw = new StreamWriter(ms);
							HtmlTextWriter htmlWriter = new HtmlTextWriter(sw);
							this._ctlChart.RenderControl(htmlWriter);
							System.Text.Encoding encoding = sw.Encoding;
							sw.Flush();
							_callbackResult = encoding.GetString(ms.ToArray());
						}
						break;

					case "CubeData":
						selectedCubeID = command[1];
						// SelectedCubeChanged handlers can deny access. In that case their
						// DisplayMessage is returned instead of the cube JSON.
						BIViewerSelectedCubeChangedEventArgs e = 
							new BIViewerSelectedCubeChangedEventArgs(selectedCubeID);
						this.OnSelectedCubeChanged(e);
						if (e.AllowCubeAccess)
							_callbackResult = _cubeHelper.GetCubeJson(
								selectedCubeID);
						else
							_callbackResult = e.DisplayMessage;
						break;

					case "Kpi":
						selectedCubeID = command[1];
						QueryBuilder q = new QueryBuilder(this);
						q.CubeName = selectedCubeID;
						// Field 2 is passed as a filter, and PreQuery handlers may change or
						// cancel the query before KPIs are fetched.
						q.Filters.AddFilter(command[2]);
						BIViewerPreQueryEventArgs pqe =
							new BIViewerPreQueryEventArgs(q);
						this.OnPreQuery(pqe);
						if (pqe.CancelQuery)
						{
							// A cancelled query returns an empty KPI list rather than an error.
							_callbackResult = "{kpis:[]}";
						}
						else
						{
							_callbackResult = 
								_cubeHelper.GetCubeKpisJson(this, selectedCubeID, q.Filters);
						}
						break;

					case "RunXmlQuery":
						if (query != null)
						{
							// Set the current query
							this.SettingsXml = querySettingsXml;

							// Execute the query
							BIViewerRenderer runner = new BIViewerRenderer(this);
							_callbackResult = runner.RenderQuery(query, false, false);
						}
						break;
					case "RunSubQuery":
						if (query != null)
						{
							BIViewerRenderer runner = new BIViewerRenderer(this);
							_callbackResult = runner.RenderQuery(query, true, false);
						}
						break;
					case "Drillthrough":
						if (query != null)
						{
							BIViewerRenderer runner = new BIViewerRenderer(this);
							_callbackResult = runner.RenderTable(query);
						}
						break;
					case "GetLevelMembers":
						selectedCubeID = this.Page.Server.UrlDecode(command[1]);
						string dimension = this.Page.Server.UrlDecode(command[2]);
						string hierarchy = this.Page.Server.UrlDecode(command[3]);
						// Fields 1, 2, 3 and 5 are URL-decoded; field 4 is parsed as an invariant
						// integer and throws on bad input.
						int levelDepth = int.Parse(command[4], CultureInfo.InvariantCulture);
						string levelMembers = this.Page.Server.UrlDecode(command[5]);
						if (selectedCubeID != null && dimension != null)
						{
							_callbackResult = 
								this.OlapHelper.GetLevelMembersJson(
								selectedCubeID,dimension,hierarchy,levelDepth,levelMembers);
						}
						break;

					case "ExportExcel":
						if (query != null)
						{
							// Headers and any buffered output are cleared so the response carries
							// only the file, and the content-disposition header makes it a
							// download.
							this.Page.Response.ClearHeaders();
							this.Page.Response.Clear();
							this.Page.Response.ContentType = "application/vnd.ms-excel";
							this.Page.Response.AddHeader("content-disposition", "attachment; filename=OlapData.xls");
							BIViewerRenderer runner = new BIViewerRenderer(this);
							this.Page.Response.Write(runner.RenderQuery(query, false, true));
							this.Page.Response.Flush();
							// Closing the response ends the connection after the file, so the
							// page's own callback output never reaches the client. That is why the
							// result is set to null.
							this.Context.Response.Close();
							_callbackResult = null;
						}
						break;

					case "ExportExcelDrillthrough":
						if (query != null)
						{
							this.Page.Response.ClearHeaders();
							this.Page.Response.Clear();
							this.Page.Response.ContentType = "application/vnd.ms-excel";
							this.Page.Response.AddHeader("content-disposition", "attachment; filename=OlapDrillthrough.xls");
							BIViewerRenderer runner = new BIViewerRenderer(this);
							this.Page.Response.Write(runner.RenderTable(query));
							this.Page.Response.Flush();
							this.Context.Response.Close();
							_callbackResult = null;
						}
						break;

					case "ExportPDF":
						if (query != null)
						{
							// Set the current query
							this.SettingsXml = querySettingsXml;

							// Execute the query
							BIViewerRenderer runner = new BIViewerRenderer(this);
							// The report is built before the response is cleared, so a rendering
							// failure still returns exception details as a normal callback result.
							Siberix.Report.Report doc = runner.RenderReport(query, true, currentConnectionString);
							this.Page.Response.ClearHeaders();
							this.Page.Response.Clear();
							this.Page.Response.ContentType = "application/pdf";
							this.Page.Response.AddHeader("content-disposition", "attachment; filename=Document.pdf");
							doc.Publish(this.Page.Response.OutputStream,
								Siberix.Report.FileFormat.PDF);
							this.Page.Response.Flush();
							this.Context.Response.Close();
							_callbackResult = null;
						}
						break;
				}
			}
			catch (System.Exception ex)
			{
				// Any failure, including malformed arguments, becomes an HTML-encoded description
				// that is returned to the client as the callback result.
				_callbackResult = this.BuildExceptionDetails(ex);
			}
		}

		#endregion Callback Implementations

		#region State Management

		/// <summary>
		/// Overrides <see cref="LoadViewState"/> to load the
		/// base view state.
		/// </summary>
		/// <param name="savedState">Saved state object.</param>
		protected override void LoadViewState(object savedState) 
		{
			// Check state for null
			if (savedState != null) 
			{
				// The state is expected to be the two-slot array written by SaveViewState. Only
				// slot 0, the base state, is read.
				object[] states = ((object[]) savedState);
				if ((states[0] != null))
				{
					base.LoadViewState(states[0]);
				}
			}
			else
			{
				base.LoadViewState(savedState);
			}
		}

		/// <summary>
		/// Overrides <see cref="SaveViewState"/> to save the
		/// base view state.
		/// </summary>
		/// <returns>The object containing the current view state.</returns>
		protected override object SaveViewState()
		{
			// Save state to obj and simply write the state of each StateBag object 
			object baseState = base.SaveViewState();
			// Slot 1 is always left null; LoadViewState ignores it.
			object[] allStates = new object[2];
			allStates[0] = baseState;
			return allStates; 
		}

		/// <summary>
		/// Overrides <see cref="TrackViewState"/> to track the
		/// base view state.
		/// </summary>
		protected override void TrackViewState() 
		{
			base.TrackViewState();
		}

		#endregion

		#region IDisposable Members

		void System.IDisposable.Dispose()
		{
			// Dispose of the CubeHelper
			if (_cubeHelper != null)
			{
				// This is reached from Dispose(bool) through the interface cast. Setting the field
				// to null makes a second call do nothing.
				_cubeHelper.Dispose();
				_cubeHelper = null;
			}
		}

		#endregion

		#region Private Misc

		/// <summary>
		/// Renders error text to a string.
		/// </summary>
		internal string BuildErrorHtml(string message, System.Exception ex)
		{
			StringBuilder sb = new StringBuilder(
				"<div class=\"ErrorMsg\">An error has occurred in BI Viewer.<br><br>");
			sb.Append("Please try your query again. If the problem continues, ");
			sb.Append("the information below may be helpful to your web administrator.</div>");
			// The onclick reveals nextSibling, so the details div must follow the link div
			// directly with no text between them, as this string ensures.
			sb.Append("<div class=\"ErrorMsgLink\" onclick=\"this.nextSibling.style.display='block'\">" +
				"Click to view details</div>");
			sb.AppendFormat("<div class=\"ErrorDetails\" style=\"display:none;\">{0}<br><br>", message);
			sb.Append(BuildExceptionDetails(ex));
			sb.Append("</div>");
			return sb.ToString();
		}

		/// <summary>
		/// Renders a system exception to a string
		/// </summary>
		internal string BuildExceptionDetails(System.Exception ex)
		{
			StringBuilder sb = new StringBuilder();
			// Each part is HTML-encoded before insertion; a null Source or StackTrace renders as
			// empty.
			sb.AppendFormat("<b>Message:</b><br>{0}<br>", HttpUtility.HtmlEncode(ex.Message));
			sb.AppendFormat("<b>Source:</b><br>{0}<br>", HttpUtility.HtmlEncode(ex.Source));
			sb.AppendFormat("<b>StackTrace:</b><br>{0}<br>", HttpUtility.HtmlEncode(ex.StackTrace));
			// Recurses through the inner-exception chain, producing one block per level.
			if(ex.InnerException != null)
			{
				sb.Append("<b>Inner Exception:</b><br>");
				sb.Append(this.BuildExceptionDetails(ex.InnerException));
			}
			return sb.ToString();
		}

		#endregion
	}
}
