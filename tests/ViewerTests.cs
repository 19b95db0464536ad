using System;
using System.ComponentModel;
using System.IO;
using Evnono.Example;
using Evnono.Web;
using Xunit;

namespace Evnono.Tests
{
	public class ViewerTests
	{
		private static readonly Lazy<Host> Site = new Lazy<Host>(() =>
			Host.Create(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."))));

		internal static Response Get(string query)
		{
			return Site.Value.Process("GET", "/Viewer.aspx", query, null, null);
		}

		internal static string Callback(string argument, string query = "")
		{
			string text = Get((query + "&__CALLBACKID=Viewer&__VIEWSTATE=&__CALLBACKPARAM=" + Uri.EscapeDataString(argument)).TrimStart('&')).Text;
			return text.StartsWith("0|") ? text.Substring(2) : text;
		}

		internal static string Settings(string columns, string rows, params string[] measures)
		{
			string xml = "<BIViewerSettings><Cube id=\"[Sales]\" />";
			if (columns != null) xml += "<Columns showEmpty=\"False\"><Dimension id=\"" + columns + "\" /></Columns>";
			if (rows != null) xml += "<Rows showEmpty=\"False\"><Dimension id=\"" + rows + "\" /></Rows>";
			xml += "<Measures>";
			foreach (string m in measures) xml += "<Measure id=\"" + m + "\" />";
			return xml + "</Measures></BIViewerSettings>";
		}

		[Fact]
		public void ConstructorRefusesWithoutKey()
		{
			Assert.Throws<LicenseException>(() => new BIViewer());
		}

		[Fact]
		public void PageRendersCubeList()
		{
			string html = Get("").Text; File.WriteAllText("/tmp/page.html", html);
			Assert.Contains("<option selected=\"true\" value=\"[Sales]\">Sales</option>", html);
		}

		[Fact]
		public void RunXmlQueryRendersPivot()
		{
			string html = Callback("RunXmlQuery~" + Uri.EscapeDataString(Settings("[Region].[Region]", "[Product].[Product]", "[Measures].[Amount]")));
			File.WriteAllText("/tmp/q.html", html); Assert.Contains("OVTable", html);
		}
	}
}
