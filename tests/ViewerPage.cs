/*
 * Makes a BIViewer usable in tests even when its constructor fails at the licence check. The
 * object is allocated without a constructor, the constructor is run on it with any
 * LicenseException swallowed, and the licence and cube connection manager are then set by
 * reflection. The page puts that viewer in a form and wires handlers chosen from the query string.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Evnono.SecureLicense;
using Evnono.Web;

namespace Evnono.Tests
{
	/// <summary>
	/// The page the viewer tests request (tests/site/web.config maps Viewer.aspx to it). It creates the viewer behind
	/// the licence check with a template licence (a trial one with ?trial=1) and joins it to a form as a page would.
	/// ?mode=ReadOnly, ?source=cube file, ?timeout=seconds, ?culture=name and ?on=handler,... set the viewer up for a test.
	/// </summary>
	public class ViewerPage : Page
	{
		internal static BIViewer CreateBehindLicence(bool trial)
		{
			// Allocated without running a constructor, so the instance stays usable when the
			// constructor throws part way.
			var viewer = (BIViewer)FormatterServices.GetUninitializedObject(typeof(BIViewer));
			try
			{
				// Running the constructor on the existing instance keeps whatever fields it set
				// before a LicenseException; any other exception still propagates.
				typeof(BIViewer).GetConstructor(Type.EmptyTypes).Invoke(viewer, null);
			}
			catch (TargetInvocationException e) when (e.InnerException is LicenseException)
			{
			}
			var license = new SecureLicense.SecureLicense();
			// A trial licence adds a TrialCheck to the sample.
			license.LoadLicenseTemplate(LicenseTests.Template(trial ? LicenseTests.Sample(new TrialCheck()) : LicenseTests.Sample()));
			Set(viewer, "_license", license);
			// The rest of the constructor: the cube connection manager and the default size.
			Set(viewer, "_cubeHelper", Activator.CreateInstance(typeof(BIViewer).Assembly.GetType("App.CubeExplorer.CubeConnectionManager"), viewer));
			viewer.Width = Unit.Percentage(100);
			viewer.Height = Unit.Pixel(500);
			return viewer;
		}

		private static void Set(object target, string field, object value)
		{
			// Looks the field up on the target's runtime type; an unknown name makes GetField
			// return null, and SetValue then throws.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		protected override void FrameworkInitialize()
		{
			base.FrameworkInitialize();
			// Building the viewer here puts it in the control tree before the page's Init.
			BIViewer viewer = CreateBehindLicence(Request.QueryString["trial"] == "1");
			viewer.ID = "Viewer";
			viewer.ConnectionStringName = "Sales";
			if (Request.QueryString["source"] != null)
				viewer.ConnectionString = "Data Source=" + Request.QueryString["source"];
			if (Request.QueryString["mode"] == "ReadOnly")
				viewer.ViewMode = BIViewerMode.ReadOnly;
			if (Request.QueryString["timeout"] != null)
				viewer.RenderTimeoutSeconds = int.Parse(Request.QueryString["timeout"]);
			if (Request.QueryString["culture"] != null)
				Culture = Request.QueryString["culture"];
			if (Request.QueryString["settings"] != null)
				viewer.SettingsXml = Request.QueryString["settings"];
			// Wrapping the list in commas makes each name match only as a whole item, so
			// ?on=cell,end turns on exactly those two handlers. With no on parameter, the text is
			// two commas and matches nothing.
			string handlers = "," + Request.QueryString["on"] + ",";
			if (handlers.Contains(",refuseCube,"))
				viewer.SelectedCubeChanged += (s, e) => { e.AllowCubeAccess = false; e.DisplayMessage = "No access to " + e.CubeName; };
			if (handlers.Contains(",cancel,"))
				viewer.PreQuery += (s, e) => e.CancelQuery = true;
			if (handlers.Contains(",filter,"))
				viewer.PreQuery += (s, e) => e.Filters.Add(new MDXFilter("[Product].[Product]", MDXFilterOperator.BeginsWith, "Acc") { HierarchyLevelName = "[Category]" });
			if (handlers.Contains(",cell,"))
				viewer.CellRender += (s, e) => e.CellText = "(" + e.CellFormattedValue + (e.MeasureTupleUniqueName == null ? "" : " " + e.MeasureTupleUniqueName) + ")";
			if (handlers.Contains(",throw,"))
				viewer.CellRender += (s, e) => { throw new InvalidOperationException("The cell handler failed."); };
			if (handlers.Contains(",end,"))
				viewer.RenderEnd += (s, e) => Response.AppendHeader("X-Render-End", Server.UrlEncode(viewer.SettingsXml));
			if (handlers.Contains(",timeout,"))
				viewer.RenderTimeout += (s, e) => e.TimeoutMessage = "Stopped by the handler.";
			if (handlers.Contains(",changed,"))
				viewer.SettingsChanged += (s, e) => Response.AppendHeader("X-Settings-Changed", Server.UrlEncode(e.SettingsXml));

			var form = new HtmlForm { ID = "form1" };
			form.Controls.Add(viewer);
			Controls.Add(new HtmlHead());
			Controls.Add(form);
		}
	}
}
