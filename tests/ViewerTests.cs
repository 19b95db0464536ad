/*
 * These tests drive the viewer through one lazily built ASP.NET host. Every request is a GET to
 * /Viewer.aspx, except one POST. A callback is sent as a GET whose query holds __CALLBACKID, an
 * empty __VIEWSTATE and the escaped __CALLBACKPARAM. Callback replies must begin with "0|", which
 * is stripped before the assertions run. Commands are joined with '~' as a name, the escaped
 * settings XML and any extra fields. Query flags such as on=, trial=, source=, mode=, culture= and
 * timeout= are passed to the page as they stand.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evnono.Example;
using Evnono.Web;
using Xunit;

namespace Evnono.Tests
{
	/// <summary>The viewer's jobs, each through a page request or callback to ViewerPage in the tests' ASP.NET host.</summary>
	public class ViewerTests
	{
		/// <summary>
		/// Built on first use from the full path of the folder above the test assembly's base
		/// directory. Lazy's default thread-safe mode builds one host even when tests in this class
		/// start concurrently, and every test then shares it.
		/// </summary>
		private static readonly Lazy<Host> Site = new Lazy<Host>(() =>
			Host.Create(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."))));

		internal static Response Get(string query)
		{
			// A GET carries no body and no content type, so both are null.
			return Site.Value.Process("GET", "/Viewer.aspx", query, null, null);
		}

		private static Response CallbackResponse(string argument, string query)
		{
			// With an empty query the joined string starts with '&', which TrimStart drops. With
			// "on=cell" the result is "on=cell&__CALLBACKID=Viewer&...". Escaping the whole
			// argument keeps '~', '<' and '&' from breaking the query string.
			return Get((query + "&__CALLBACKID=Viewer&__VIEWSTATE=&__CALLBACKPARAM=" + Uri.EscapeDataString(argument)).TrimStart('&'));
		}

		internal static string Callback(string argument, string query = "")
		{
			string text = CallbackResponse(argument, query).Text;
			// Any reply without the "0|" prefix fails the test here; otherwise the two prefix
			// characters are cut off.
			Assert.StartsWith("0|", text);
			return text.Substring(2);
		}

		private static string Command(string name, string settings, string rest = "")
		{
			// Only the settings are escaped; rest is appended raw and must bring its own leading
			// '~'. Callback escapes the whole argument again, so the settings travel escaped
			// twice, with '%' becoming "%25".
			return name + "~" + Uri.EscapeDataString(settings) + rest;
		}

		/// <summary>
		/// Regions on columns, products on rows and one Amount measure, with empty rows and columns
		/// hidden.
		/// </summary>
		internal const string ProductsByRegion =
			"<BIViewerSettings><Cube id=\"[Sales]\" /><Columns showEmpty=\"False\"><Dimension id=\"[Region].[Region]\" /></Columns>" +
			"<Rows showEmpty=\"False\"><Dimension id=\"[Product].[Product]\" /></Rows><Measures><Measure id=\"[Measures].[Amount]\" /></Measures></BIViewerSettings>";

		private const string Products =
			"<BIViewerSettings><Cube id=\"[Sales]\" /><Rows showEmpty=\"False\"><Dimension id=\"[Product].[Product]\" /></Rows>" +
			"<Measures><Measure id=\"[Measures].[Amount]\" /></Measures></BIViewerSettings>";

		/// <summary>
		/// Turns drillthrough on and narrows the rows to the single Locks member, so the
		/// drillthrough tests get only that member's fact rows.
		/// </summary>
		private const string LocksDrillthrough =
			"<BIViewerSettings><Cube id=\"[Sales]\" /><Options drillthrough=\"true\" /><Rows><Dimension id=\"[Product].[Product]\"><Item id=\"[Product].[Product].&amp;[Locks]\" /></Dimension></Rows>" +
			"<Measures><Measure id=\"[Measures].[Amount]\" /></Measures></BIViewerSettings>";

		// A cube whose names hold apostrophes, markup characters, accents and capital letters (tests/Shops.cube.xml).
		private const string Shops = "source=../Shops.cube.xml";

		/// <summary>
		/// Two row dimensions, so every data row carries two row headers.
		/// </summary>
		private const string ShopsByRegion =
			"<BIViewerSettings><Cube id=\"[Shops]\" /><Rows showEmpty=\"False\"><Dimension id=\"[Shop].[Shop]\" /><Dimension id=\"[City].[REGION]\" /></Rows>" +
			"<Measures><Measure id=\"[Measures].[Margin]\" /></Measures></BIViewerSettings>";

		private static string Cells(string html)
		{
			// Captures the text between a tag whose class is exactly "OVTableCell" and the next
			// '<', so header cells with longer class names are skipped. Matches are joined in page
			// order, row by row. A page with no such cell gives "".
			return string.Join(" ", Regex.Matches(html, "class=\"OVTableCell\"[^>]*>([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
		}

		[Fact]
		public void ConstructorRefusesWithoutKey()
		{
			Assert.Throws<LicenseException>(() => new BIViewer());
		}

		[Fact]
		public void PageListsTheCubesAndSelectsTheOneInSettings()
		{
			string html = Get("settings=" + Uri.EscapeDataString(Products)).Text;
			// Brackets are escaped because the pattern is a regular expression.
			Assert.Matches("<option selected=\"true\" value=\"\\[Sales\\]\">\\s*Sales\\s*</option>", html);
			Assert.Contains("id=\"Viewer_Container_Dimension\"", html);
			Assert.DoesNotContain("trial version", html);
		}

		[Fact]
		public void ReadOnlyHidesTheBarsAndTrialShowsItsLine()
		{
			string html = Get("mode=ReadOnly").Text;
			// ReadOnly mode keeps the dimension container in the markup but inside a cell styled
			// display:none.
			Assert.Matches("<td style=\"display:none;height:75px;width:100%;\">\\s*<div[^>]*id=\"Viewer_Container_Dimension\"", html);
			Assert.Contains("This is a trial version. Data limited to 10 rows.", Get("trial=1").Text);
		}

		[Fact]
		public void CubeDataListsMeasuresAndDimensions()
		{
			string json = Callback("CubeData~[Sales]");
			// The reply is a quoted object literal, so it begins with an apostrophe.
			Assert.StartsWith("'{measures:[{measure:{UniqueName:\"[Measures].[Amount]\",Caption:\"Sales Amount\"", json);
			Assert.Contains("{hierarchy:{UniqueName:\"[Product].[Product]\",Caption:\"Product\",Description:\"Categories and subcategories\",LevelUniqueName:\"[Product].[Product].[Category]\",LevelCount:\"3\"}}", json);
			Assert.DoesNotContain("{dimension:{UniqueName:\"[Measures]\"", json);
			// The apostrophe in "Owner's" comes back escaped as \' so it cannot end the quoted
			// literal.
			Assert.Contains("{measure:{UniqueName:\"[Measures].[Margin]\",Caption:\"Owner\\'s Margin\"", Callback("CubeData~[Shops]", Shops));
			// On this flag the refusal text is returned as the whole callback reply, not as
			// exception details.
			Assert.Equal("No access to [Sales]", Callback("CubeData~[Sales]", "on=refuseCube"));
		}

		[Fact]
		public void KpisCarryValueGoalAndImages()
		{
			string json = Callback("Kpi~[Sales]~<Filters />");
			Assert.Contains("{kpi:{Name:\"Revenue\",Value:\"47,520.00\",Goal:\"60,000.00\",Caption:\"Revenue\"", json);
			// Status -0.208 equals (47,520 - 60,000) / 60,000, the value's shortfall against the
			// goal.
			Assert.Matches("StatusImageUrl:\"/WebResource.axd\\?d=[^\"]+\",TrendImageUrl:\"/WebResource.axd\\?d=[^\"]+\",Status:\"-0.208\",Trend:\"0.5\"", json);

			string filtered = Callback("Kpi~[Sales]~" + "<Filters><Filter hierarchy=\"[Product].[Product]\" operator=\"Equal\" expression=\"[Product].[Product].&amp;[Bikes]\" /></Filters>");
			Assert.Contains("Value:\"44,550.00\"", filtered);
			// With the cancel flag the reply is an empty KPI list.
			Assert.Equal("{kpis:[]}", Callback("Kpi~[Sales]~<Filters />", "on=cancel"));
			// A status graphic the viewer has no images for leaves the KPI without a status image.
			Assert.Matches("\\{kpi:\\{Name:\"Share\",Value:\"19.75\",Goal:\"30.00\",.*StatusImageUrl:\"\",TrendImageUrl:\"/WebResource.axd", Callback("Kpi~[Shops]~<Filters />", Shops));
		}

		[Fact]
		public void RunXmlQueryRendersThePivotTable()
		{
			string html = Callback(Command("RunXmlQuery", ProductsByRegion));
			Assert.StartsWith("<table id=\"Viewer_DataTable\" class=\"OVTable\"", html);
			Assert.Contains(">North</th><th class=\"OVTableColHeadCell\" style=\"width:150px\">South</th>", html);
			Assert.Contains("OLAPViewer.drillDown(this, '[Product].[Product].&amp;[Bikes]','[Product]','[Product].[Product]');", html);
			// Nine cells are three products by three regions, read row by row. Bikes 10,500 +
			// 15,300 + 18,750 = 44,550, the Bikes total the chart and KPI tests expect.
			Assert.Equal("10,500.00 15,300.00 18,750.00 470.00 660.00 355.00 440.00 330.00 715.00", Cells(html));
			Assert.Contains("tuple=\"[Region].[Region]=[Region].[Region].&amp;[North]|[Product].[Product]=[Product].[Product].&amp;[Bikes]|[Measures]=[Measures].[Amount]\"", html);

			string shops = Callback(Command("RunXmlQuery", ShopsByRegion), Shops);
			// Row-header captions are joined with " / " and followed by a non-breaking space.
			Assert.Contains(">Shop / REGION\u00a0</th>", shops);
			// Inside the JavaScript string the apostrophe becomes \&#39; and the ampersand in the
			// level caption becomes &amp;.
			Assert.Contains("onclick=\"OLAPViewer.drillDown(this, '[Shop].[Shop].&amp;[O\\&#39;Neil]','[Shop]','[Shop].[Shop]');\" levelcaption=\"Owner &amp; Partner\"", shops);
		}

		[Fact]
		public void FiltersNarrowTheAxisOrTheSlice()
		{
			string onAxis = ProductsByRegion.Replace("</BIViewerSettings>",
				"<Filters><Filter hierarchy=\"[Product].[Product]\" operator=\"Contains\" expression=\"ss\" /></Filters></BIViewerSettings>");
			// Only "Accessories" contains "ss", so one row of three regions remains.
			Assert.Equal("470.00 660.00 355.00", Cells(Callback(Command("RunXmlQuery", onAxis))));

			string inWhere = ProductsByRegion.Replace("</BIViewerSettings>",
				"<Filters><Filter hierarchy=\"[Date].[Year]\" operator=\"Not Equal\" expression=\"[Date].[Year].&amp;[2023]\" /></Filters></BIViewerSettings>");
			string html = Callback(Command("RunXmlQuery", inWhere));
			// Excluding 2023 leaves the other year's values. South 10,950 + West 9,300 = 20,250,
			// which is the Bikes figure expected for 2024 below.
			Assert.Equal("4,500.00 10,950.00 9,300.00 345.00 280.00 40.00 330.00 275.00 220.00", Cells(html));

			// A slicer set of two regions (South and West) sums over both.
			string twoRegions = Products.Replace("</BIViewerSettings>",
				"<Filters><Filter hierarchy=\"[Region].[Region]\" operator=\"Not Equal\" expression=\"[Region].[Region].&amp;[North]\" /></Filters></BIViewerSettings>");
			// Bikes 15,300 + 18,750 = 34,050; Accessories 660 + 355 = 1,015; Clothing 330 + 715 =
			// 1,045.
			Assert.Equal("34,050.00 1,015.00 1,045.00", Cells(Callback(Command("RunXmlQuery", twoRegions))));

			// Two slicer filters narrow together: South and West in 2024.
			string twoFilters = twoRegions.Replace("</Filters>", "<Filter hierarchy=\"[Date].[Year]\" operator=\"Equal\" expression=\"[Date].[Year].&amp;[2024]\" /></Filters>");
			// Accessories 280 + 40 = 320 and Clothing 275 + 220 = 495, taken from the not-2023
			// table above.
			Assert.Equal("20,250.00 320.00 495.00", Cells(Callback(Command("RunXmlQuery", twoFilters))));

			// A slicer set that holds no region leaves no cell.
			string noRegion = Products.Replace("</BIViewerSettings>",
				"<Filters><Filter hierarchy=\"[Region].[Region]\" operator=\"Contains\" expression=\"zzz\" /></Filters></BIViewerSettings>");
			// An empty slicer set yields no OVTableCell at all, so Cells returns "".
			Assert.Equal("", Cells(Callback(Command("RunXmlQuery", noRegion))));
		}

		[Fact]
		public void RunSubQueryRendersOnlyTheRows()
		{
			string drilled = Products.Replace("<Dimension id=\"[Product].[Product]\" />",
				"<Dimension id=\"[Product].[Product]\"><Item id=\"[Product].[Product].&amp;[Bikes].CHILDREN\" /></Dimension>");
			// The children of Bikes come back as bare rows, 24,300 + 20,250 = 44,550, ready to be
			// inserted into an existing table.
			string html = Callback(Command("RunSubQuery", drilled));
			Assert.StartsWith("<tr>", html);
			Assert.DoesNotContain("<table", html);
			Assert.Contains(">Road Bikes</td>", html);
			Assert.Equal("24,300.00 20,250.00", Cells(html));
		}

		[Fact]
		public void DrillthroughListsTheFactRows()
		{
			string html = Callback(Command("Drillthrough", LocksDrillthrough));
			Assert.Contains(">Sales Amount</th>", html);
			// Counts every tag that starts with "<tr" anywhere in the reply.
			Assert.Equal(6, Regex.Matches(html, "<tr").Count);
			// Whitespace is removed first so the markup's line breaks and indentation do not
			// affect the match.
			Assert.Contains("<td>Locks</td><td>North</td><td>2023</td>", Regex.Replace(html, "\\s+", ""));

			// Drops the Shop dimension, turns drillthrough on without showEmpty, and narrows
			// REGION to Zürich to check the accented column caption.
			string zurich = ShopsByRegion.Replace("<Dimension id=\"[Shop].[Shop]\" />", "").Replace("<Rows showEmpty=\"False\">", "<Options drillthrough=\"true\" /><Rows>")
				.Replace("<Dimension id=\"[City].[REGION]\" />", "<Dimension id=\"[City].[REGION]\"><Item id=\"[City].[REGION].&amp;[Zürich]\" /></Dimension>");
			Assert.Contains(">Région</th>", Callback(Command("Drillthrough", zurich), Shops));
		}

		[Fact]
		public void LevelMembersListTheChildrenNarrowedByPreQuery()
		{
			// The fields are passed to GetLevelMembers exactly as written.
			string command = "GetLevelMembers~[Sales]~[Product].[Product]~[Product].[Product]~3~x";
			string json = Callback(command);
			Assert.Equal("{members:[{member:{UniqueName:\"[Product].[Product].&[Bikes]\",LevelDepth:\"1\",LevelName:\"[Product].[Product].[Category]\",Caption:\"Bikes\",ChildCount:\"2\"}}," +
				"{member:{UniqueName:\"[Product].[Product].&[Accessories]\",LevelDepth:\"1\",LevelName:\"[Product].[Product].[Category]\",Caption:\"Accessories\",ChildCount:\"2\"}}," +
				"{member:{UniqueName:\"[Product].[Product].&[Clothing]\",LevelDepth:\"1\",LevelName:\"[Product].[Product].[Category]\",Caption:\"Clothing\",ChildCount:\"1\"}}]}", json);
			// With the filter flag only Accessories survives among the three categories.
			Assert.Equal("{members:[{member:{UniqueName:\"[Product].[Product].&[Accessories]\",LevelDepth:\"1\",LevelName:\"[Product].[Product].[Category]\",Caption:\"Accessories\",ChildCount:\"2\"}}]}",
				Callback(command, "on=filter"));
		}

		[Theory]
		[InlineData("pie", "<tr><td>Bikes</td><td>44550</td></tr><tr><td>Accessories</td><td>1485</td></tr><tr><td>Clothing</td><td>1485</td></tr>")]
		[InlineData("line", "<tr><td>Bikes</td><td>44550</td></tr><tr><td>Accessories</td><td>1485</td></tr><tr><td>Clothing</td><td>1485</td></tr>")]
		[InlineData("bar", "<table class=\"NChartSeries\" title=\"Bikes\"><tr><td>Sales Amount</td><td>44550</td></tr></table>")]
		public void ChartShowsTheCells(string type, string points)
		{
			// The fields after the settings are the chart type, then 400 and 300, which reappear
			// as the width and height of the chart's style. Pie and line points are per-product
			// totals written without grouping, for example Bikes 44550.
			string html = Callback(Command("Chart", Products, "~" + type + "~400~300~Columns~Pie~0~0"));
			Assert.StartsWith("<div class=\"NChart\"", html);
			Assert.Contains("height:300px;width:400px", html);
			Assert.Contains(points, html);
		}

		[Fact]
		public void ChartReadsTheCellsWhateverTheServerCulture()
		{
			string regions = ShopsByRegion.Replace("<Dimension id=\"[Shop].[Shop]\" />", "");
			// The German culture would write decimals with commas; the points must still use '.'.
			string html = Callback(Command("Chart", regions, "~pie~400~300~Columns~Pie~0~0"), Shops + "&culture=de-DE");
			Assert.Contains("<td>12.5</td></tr>", html);
			Assert.Contains("<td>7.25</td></tr>", html);
		}

		[Fact]
		public void ExcelExportsAreAttachments()
		{
			Response excel = CallbackResponse(Command("ExportExcel", ProductsByRegion), "");
			Assert.Equal("application/vnd.ms-excel", excel.ContentType);
			// The callback reply becomes a downloadable file through the content type and the
			// content-disposition header.
			Assert.Equal("attachment; filename=OlapData.xls", excel.Header("content-disposition"));
			Assert.Contains("<table id=\"Viewer_DataTable\" class=\"OVTable\"", excel.Text);
			Assert.Contains(">18,750.00</td>", excel.Text);
			Assert.EndsWith("</table>", excel.Text.TrimEnd());

			Response drillthrough = CallbackResponse(Command("ExportExcelDrillthrough", LocksDrillthrough), "");
			Assert.Equal("attachment; filename=OlapDrillthrough.xls", drillthrough.Header("content-disposition"));
			Assert.Contains("Locks", drillthrough.Text);
			// The drillthrough export ends with the table close, a newline, then a div close.
			Assert.EndsWith("</table>\n</div>", drillthrough.Text.TrimEnd());
		}

		[Fact]
		public void PdfExportHoldsTheTable()
		{
			Response pdf = CallbackResponse(Command("ExportPDF", ProductsByRegion), "");
			Assert.Equal("application/pdf", pdf.ContentType);
			Assert.Equal("attachment; filename=Document.pdf", pdf.Header("content-disposition"));
			Assert.StartsWith("%PDF-1.4", pdf.Text);
			// Each PDF text line is a row header and its cells separated by three spaces, drawn by
			// one Tj operator.
			Assert.Contains("(Bikes   10,500.00   15,300.00   18,750.00) Tj", pdf.Text);
			Assert.EndsWith("%%EOF", pdf.Text.TrimEnd());
		}

		[Fact]
		public void BadSettingsOrCubeFileGiveExceptionDetails()
		{
			string html = Callback("RunXmlQuery~" + Uri.EscapeDataString("<BIViewerSettings>"));
			// An unclosed root element makes the settings unreadable, and the failure is reported
			// as HTML exception details inside a normal callback reply.
			Assert.StartsWith("<b>Message:</b><br>Could not load settings xml.<br>", html);
			Assert.StartsWith("<b>Message:</b><br>A connection cannot be made to the cube file", Callback("CubeData~[Sales]", "source=missing.cube.xml"));
			Assert.StartsWith("<b>Message:</b><br>A connection cannot be made to the cube file", Callback(Command("RunXmlQuery", Products), "source=missing.cube.xml"));
			// A failing export still returns exception details as callback text; only the
			// "<b>Message:</b>" prefix is checked.
			Assert.StartsWith("<b>Message:</b>", Callback(Command("ExportPDF", Products), "source=missing.cube.xml"));
		}

		[Fact]
		public void RenderEventsReachTheirHandlers()
		{
			Response response = CallbackResponse(Command("RunXmlQuery", ProductsByRegion), "on=cell,end");
			// The cell handler wraps each value in parentheses. The end handler returns the
			// settings in a form-encoded header, so '+' is turned back into a space before
			// unescaping.
			Assert.Contains(">(10,500.00)</td>", response.Text);
			Assert.Equal(ProductsByRegion, Uri.UnescapeDataString(response.Header("X-Render-End").Replace("+", " ")));

			Response excel = CallbackResponse(Command("ExportExcel", ProductsByRegion), "on=cell");
			// In the Excel export the handler's text also carries the cell's measure name.
			Assert.Contains(">(10,500.00 [Measures].[Amount])</td>", excel.Text);
			string failed = Callback(Command("RunXmlQuery", ProductsByRegion), "on=throw");
			Assert.StartsWith("<b>Message:</b>", failed);
			Assert.Contains("The cell handler failed.", failed);

			// A stop from the handler replaces the data with one error row spanning four columns,
			// one row header plus three regions.
			string stopped = Callback(Command("RunXmlQuery", ProductsByRegion), "on=timeout&timeout=0");
			Assert.Contains("<td class=\"ErrorMsg\" colspan=\"4\">Stopped by the handler.</td>", stopped);
			Assert.DoesNotContain("OVTableCell", stopped);
		}

		[Fact]
		public void TrialStopsTheRowsAfterTen()
		{
			string many = "<BIViewerSettings><Cube id=\"[Sales]\" /><Rows showEmpty=\"True\"><Dimension id=\"[Product].[Product]\">" +
				"<Item id=\"[Product].[Product].[Subcategory].ALLMEMBERS\" /></Dimension><Dimension id=\"[Region].[Region]\" /></Rows>" +
				"<Measures><Measure id=\"[Measures].[Amount]\" /></Measures></BIViewerSettings>";
			// Each data row has two styled row-head cells, one per row dimension, so halving the
			// count gives rows. Five subcategories by three regions, with empty rows kept, give
			// 15.
			Assert.Equal(15, Regex.Matches(Callback(Command("RunXmlQuery", many)), "OVTableRowHeadCell\" style").Count / 2);
			string trial = Callback(Command("RunXmlQuery", many), "trial=1");
			Assert.Equal(10, Regex.Matches(trial, "OVTableRowHeadCell\" style").Count / 2);
			Assert.Contains(">Trial version is limited to 10 rows.</td>", trial);
		}

		[Fact]
		public void PostedSettingsRaiseSettingsChanged()
		{
			string page = Get("on=changed").Text;
			// The view state from the first GET is posted back so the POST is accepted as a
			// postback.
			string viewState = Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
			// The settings are escaped twice: once as the hidden field's own value and once for
			// the form body.
			byte[] body = System.Text.Encoding.ASCII.GetBytes("__VIEWSTATE=" + Uri.EscapeDataString(viewState) +
				"&Viewer_SettingsXml=" + Uri.EscapeDataString(Uri.EscapeDataString(Products)));
			Response response = Site.Value.Process("POST", "/Viewer.aspx", "on=changed", body, "application/x-www-form-urlencoded");
			// The handler's header is compared after one unescape, with '+' read as a space.
			Assert.Equal(Products, Uri.UnescapeDataString(response.Header("X-Settings-Changed").Replace("+", " ")));
		}
	}
}
