/*
 * Tests BIViewer's inner rules in-process, on viewers made by ViewerPage.CreateBehindLicence. It
 * checks the MDX built from settings XML and the QueryBuilder's HTML and CSV tables, run against
 * example cube files. It also covers filter expressions and lookups, the two container style
 * classes and the design-time designer. Non-public members are reached through Call.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evnono.Web;
using Xunit;

namespace Evnono.Tests
{
	/// <summary>The rules the viewer's jobs rest on: the MDX it writes, its filters, styles and designer.</summary>
	public class ViewerRuleTests
	{
		/// <summary>
		/// Picks the overload by the runtime types of the arguments, so no argument may be null. It
		/// rethrows the target's own exception in place of TargetInvocationException.
		/// </summary>
		private static object Call(object target, string method, params object[] args)
		{
			try
			{
				return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>
		/// Sets the settings, then collapses each run of whitespace to one space and trims, so
		/// expected queries need not match the builder's line breaks.
		/// </summary>
		private static string Mdx(BIViewer viewer, string settings)
		{
			viewer.SettingsXml = settings;
			return Regex.Replace(viewer.MDXQuery, "\\s+", " ").Trim();
		}

		[Fact]
		public void MdxQueryFollowsTheSettings()
		{
			BIViewer viewer = ViewerPage.CreateBehindLicence(false);
			const string rowProperties = "DIMENSION PROPERTIES MEMBER_TYPE, DIMENSION_UNIQUE_NAME, HIERARCHY_UNIQUE_NAME, LEVEL_NUMBER, LEVEL_UNIQUE_NAME, CHILDREN_CARDINALITY";
			// Row sets carry more DIMENSION PROPERTIES than column sets.
			Assert.Equal("SELECT NON EMPTY ADDCALCULATEDMEMBERS ( { [Region].[Region].CHILDREN } ) DIMENSION PROPERTIES MEMBER_TYPE ON COLUMNS, " +
				"NON EMPTY ADDCALCULATEDMEMBERS ( { [Product].[Product].CHILDREN } ) " + rowProperties + " ON ROWS, { [Measures].[Amount] } ON PAGES FROM [Sales]",
				Mdx(viewer, ViewerTests.ProductsByRegion));

			// Rows has showEmpty set, so the row axis has no NON EMPTY, and the two measures go on
			// columns. The two row dimensions are joined with CROSSJOIN, and the Equal filter on
			// Region narrows that dimension to { West }. The Begins With filter on Date.Year,
			// which is on no axis, goes into WHERE as Instr(...) = 1.
			string twoRows = "<BIViewerSettings><Cube id=\"[Sales]\" /><Rows showEmpty=\"True\"><Dimension id=\"[Product].[Product]\"><Item id=\"[Product].[Product].&amp;[Bikes]\" /><Item id=\"[Product].[Product].&amp;[Clothing]\" /></Dimension>" +
				"<Dimension id=\"[Region].[Region]\" /></Rows><Measures><Measure id=\"[Measures].[Amount]\" /><Measure id=\"[Measures].[Quantity]\" /></Measures>" +
				"<Filters><Filter hierarchy=\"[Region].[Region]\" operator=\"Equal\" expression=\"[Region].[Region].&amp;[West]\" /><Filter hierarchy=\"[Date].[Year]\" operator=\"Begins With\" expression=\"20\" /></Filters></BIViewerSettings>";
			Assert.Equal("SELECT NON EMPTY { { [Measures].[Amount], [Measures].[Quantity] } } DIMENSION PROPERTIES MEMBER_TYPE ON COLUMNS, " +
				"CROSSJOIN ( ADDCALCULATEDMEMBERS ( { [Product].[Product].&[Bikes], [Product].[Product].&[Clothing] } ) , ADDCALCULATEDMEMBERS ( { { [Region].[Region].&[West] } } ) ) " + rowProperties +
				" ON ROWS FROM [Sales] WHERE { ( Filter( [Date].[Year].CHILDREN, Instr( [Date].[Year].currentmember.Properties( 'Member_Caption' ), '20' ) = 1 ) ) }",
				Mdx(viewer, twoRows));

			// A cube named without brackets is still quoted as one identifier.
			Assert.EndsWith(" ON PAGES FROM [Sales]", Mdx(viewer, ViewerTests.ProductsByRegion.Replace("[Sales]", "Sales")));

			// Once a PreQuery handler cancels, MDXQuery is empty.
			viewer.PreQuery += (s, e) => e.CancelQuery = true;
			Assert.Equal("", Mdx(viewer, ViewerTests.ProductsByRegion));
		}

		[Fact]
		public void QueryTablesCarryEveryTupleAndMeasure()
		{
			BIViewer viewer = ViewerPage.CreateBehindLicence(false);
			object query = Activator.CreateInstance(typeof(BIViewer).Assembly.GetType("App.CubeExplorer.QueryBuilder"), viewer);
			string settings = "<BIViewerSettings><Cube id=\"[Sales]\" /><Columns><Dimension id=\"[Date].[Year]\" /></Columns><Rows><Dimension id=\"[Product].[Product]\" /><Dimension id=\"[Region].[Region]\" /></Rows>" +
				"<Measures><Measure id=\"[Measures].[Amount]\" /><Measure id=\"[Measures].[Quantity]\" /></Measures></BIViewerSettings>";
			// The path is relative to the test output folder.
			viewer.ConnectionString = "Data Source=" + Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../example/Sales.cube.xml"));
			Call(query, "LoadSettings", settings);
			string mdx = (string)Call(query, "BuildQuery");

			string html = (string)Call(query, "ExecuteHtml", mdx);
			// Column headers join the measure caption and the year, with measures outermost, so
			// each measure runs through both years before the next.
			Assert.Contains("<th class=\"OVTableColHeadCell\">Sales Amount / 2023</th><th class=\"OVTableColHeadCell\">Sales Amount / 2024</th>" +
				"<th class=\"OVTableColHeadCell\">Order Quantity / 2023</th><th class=\"OVTableColHeadCell\">Order Quantity / 2024</th>", html);
			// Row headers join the two row members. Amounts show two decimals and a thousands
			// separator, and quantities show as whole numbers.
			Assert.Contains("<td class=\"OVTableRowHeadCell\">Bikes / North</td><td class=\"OVTableCell\">6,000.00</td><td class=\"OVTableCell\">4,500.00</td>" +
				"<td class=\"OVTableCell\">7</td><td class=\"OVTableCell\">6</td>", html);

			string csv = (string)Call(query, "BuildCsv", mdx);
			// Every CSV field is quoted, and rows end with CR LF.
			Assert.Contains("\"Sales Amount / 2023\",\"Sales Amount / 2024\",\"Order Quantity / 2023\",\"Order Quantity / 2024\"\r\n\"Bikes / North\",\"6,000.00\",", csv);

			// Captions and values are encoded for the page, and quoted for the file.
			viewer.ConnectionString = "Data Source=" + Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../Shops.cube.xml"));
			string shops = "SELECT { [Measures].[Margin] } ON COLUMNS, [Shop].[Shop].CHILDREN ON ROWS FROM [Shops]";
			// In HTML, & and quotes become entities; in CSV, a quote inside a field is doubled.
			Assert.Contains(">Smith &amp; &quot;Sons&quot;</td>", (string)Call(query, "ExecuteHtml", shops));
			Assert.Contains("\"Smith & \"\"Sons\"\"\",\"7.25\"", (string)Call(query, "BuildCsv", shops));
		}

		[Fact]
		public void FilterExpressionForEachOperator()
		{
			// Contains tests Instr > 0, and the apostrophe is doubled inside the MDX string
			// literal.
			Assert.Equal("Filter( [Product].[Product].CHILDREN, Instr( [Product].[Product].currentmember.Properties( 'Member_Caption' ), 'O''Neil' )  > 0  )",
				new MDXFilter("[Product].[Product]", MDXFilterOperator.Contains, "O'Neil").ToString());
			// BuildExpression filters the set it is given, here a member's children, and Begins
			// With tests Instr = 1.
			Assert.Equal("Filter( [P].[P].&[A].CHILDREN, Instr( [P].[P].currentmember.Properties( 'Member_Caption' ), 'Ro' )  = 1  )",
				Call(new MDXFilter("[P].[P]", MDXFilterOperator.BeginsWith, "Ro"), "BuildExpression", "[P].[P].&[A].CHILDREN"));
			// Equal gives the member as a set, and Not Equal gives the same set negated with a
			// minus sign.
			Assert.Equal("{ [P].[P].&[A] }", new MDXFilter("[P].[P]", MDXFilterOperator.Equal, "[P].[P].&[A]").ToString());
			Assert.Equal("-{ [P].[P].&[A] }", new MDXFilter("[P].[P]", MDXFilterOperator.NotEqual, "[P].[P].&[A]").ToString());
			// A filter with only a hierarchy renders as empty text; Dimension is the first
			// bracketed part of the hierarchy.
			Assert.Equal("", new MDXFilter { Hierarchy = "[P].[P]" }.ToString());
			Assert.Equal("[P]", new MDXFilter { Hierarchy = "[P].[P]" }.Dimension);
		}

		[Fact]
		public void FilterCollectionFinds()
		{
			var filters = new MDXFilterCollection();
			// Operator names are read in their spelled-out forms, and "contains" in lower case is
			// accepted.
			Call(filters, "AddFilter", "<Filters><Filter hierarchy=\"[P].[P]\" operator=\"Not Equal\" expression=\"[P].[P].&amp;[A]\" />" +
				"<Filter hierarchy=\"[R].[R]\" operator=\"contains\" expression=\"No\" /><Filter hierarchy=\"[P].[P]\" operator=\"Equal\" expression=\"[P].[P].&amp;[B]\" /></Filters>");
			Assert.Equal(3, filters.Count);
			Assert.Equal(MDXFilterOperator.NotEqual, filters[0].Operator);
			// Giving the third filter a level name means it is found only by hierarchy plus level.
			filters[2].HierarchyLevelName = "[Category]";

			Assert.Same(filters[0], filters.FindByHierarchy("[P].[P]")[0]);
			// With one argument, only the filter with no level name matches, so the third filter
			// is left out.
			Assert.Equal(1, filters.FindByHierarchy("[P].[P]").Count);
			// The second argument is matched against the hierarchy and level name joined by a dot,
			// or against the hierarchy alone when no level is set.
			Assert.Same(filters[2], filters.FindByHierarchy("[P].[P]", "[P].[P].[Category]")[0]);
			Assert.Same(filters[0], filters.FindByHierarchy("[P].[P]", "[P].[P]")[0]);
			Assert.Same(filters[1], filters.FindByDimension("[R]")[0]);
			Assert.Equal(0, filters.FindByHierarchy("[X].[X]").Count);

			filters[0].IsApplied = true;
			// Applied filters are skipped, so the second filter comes first.
			Assert.Same(filters[1], filters.FindAllUnapplied()[0]);
			filters.RemoveAt(2);
			// The remaining filters, applied or not, are joined with AND inside parentheses.
			Assert.Equal("( -{ [P].[P].&[A] } AND Filter( [R].[R].CHILDREN, Instr( [R].[R].currentmember.Properties( 'Member_Caption' ), 'No' )  > 0  ) )", filters.ToString());
			Assert.Equal("", new MDXFilterCollection().ToString());
		}

		/// <summary>
		/// Renders a style's attributes onto an empty div and returns the markup.
		/// </summary>
		private static string Render(Style style)
		{
			var text = new StringWriter();
			var writer = new HtmlTextWriter(text);
			style.AddAttributesToRender(writer, null);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
			return text.ToString();
		}

		[Fact]
		public void ContainerStylesRenderTheirScrollingAndPadding()
		{
			string data = Render(new ContainerStyle(ContainerType.Data) { Padding = Unit.Pixel(5) });
			Assert.Contains("background-color:AliceBlue;border-color:DarkGray;border-width:1px;border-style:Solid;-moz-box-sizing:border-box;overflow:scroll;padding:5px;", data);
			// Overflow depends on the container type: none for the x axis and vertical scrolling
			// only for measures. A Kpi container renders no padding.
			Assert.DoesNotContain("overflow", Render(new ContainerStyle(ContainerType.XAxis)));
			Assert.Contains("overflow-y:scroll;overflow-x:hidden;", Render(new ContainerStyle(ContainerType.Measure)));
			Assert.DoesNotContain("padding", Render(new ContainerStyle(ContainerType.Kpi)));

			string item = Render(new ContainerItemStyle());
			Assert.Contains("background-color:LightBlue;border-color:Navy;border-width:1px;border-style:Solid;color:Navy;height:35px;width:130px;font-family:Verdana;font-weight:bold;font-size:8pt;" +
				"-moz-box-sizing:border-box;margin:1px;vertical-align:top;position:static;cursor:pointer;padding:1px;", item);

			var copy = new ContainerStyle(new StateBag());
			// MergeWith copies the padding into a style built on an empty StateBag.
			copy.MergeWith(new ContainerStyle(ContainerType.Data) { Padding = Unit.Percentage(10) });
			Assert.Equal(Unit.Percentage(10), copy.Padding);
			var itemCopy = new ContainerItemStyle(new StateBag());
			itemCopy.CopyFrom(new ContainerItemStyle { Padding = Unit.Pixel(4) });
			Assert.Equal(Unit.Pixel(4), itemCopy.Padding);
			// CopyFrom carries over the source's Navy colour as well as the padding.
			Assert.Equal(System.Drawing.Color.Navy, itemCopy.ForeColor);
		}

		[Fact]
		public void DesignerShowsPlaceholderAndActions()
		{
			BIViewer viewer = ViewerPage.CreateBehindLicence(false);
			viewer.Width = Unit.Pixel(640);
			viewer.Height = Unit.Pixel(480);
			// Mono's ControlDesigner constructor is not implemented, so the designer is made without it and given its
			// component as Initialize would.
			Type designerType = typeof(BIViewer).Assembly.GetType("Evnono.Web.Design.BIViewerDesigner");
			var designer = (System.Web.UI.Design.ControlDesigner)FormatterServices.GetUninitializedObject(designerType);
			// The field is looked up on ComponentDesigner because it is private there and cannot
			// be reached through the subclass.
			typeof(ComponentDesigner).GetField("_component", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(designer, viewer);
			// The placeholder takes its size from the viewer's Width and Height.
			Assert.Equal("<div style=\"width:640px;height:480px;background-color:lightgrey;border:1px dashed black;\"><table border=\"0\" style=\"width:100%; height:100%\">" +
				"<tr><td valign=\"middle\" align=\"center\">BI Viewer</td></tr></table></div>", designer.GetDesignTimeHtml());

			// The nested ActionList type is not public and is built around the designer.
			var actions = (DesignerActionList)Activator.CreateInstance(designerType.GetNestedType("ActionList", BindingFlags.NonPublic), designer);
			var items = actions.GetSortedActionItems().Cast<DesignerActionItem>().ToList();
			// There are three property items and one method item, in the order
			// GetSortedActionItems returns.
			Assert.Equal(new[] { "ConnectionStringName", "ShowEmptyColumns", "ShowEmptyRows" }, items.OfType<DesignerActionPropertyItem>().Select(i => i.MemberName));
			Assert.Equal("LaunchWebsite", items.OfType<DesignerActionMethodItem>().Single().MemberName);
		}
	}
}
