/*
 * A design-time property editor that lists the web application's configured connection string
 * names in a drop-down and returns the one the user clicks. EditValue gets the editor service from
 * the provider, fills a ListBox from the web configuration, and blocks in DropDownControl until
 * List_Click closes the drop-down. The service is kept in a field only so the click handler can
 * reach it, and it is cleared when editing ends.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Web.UI.Design;
using System.Configuration;
using Microsoft.AnalysisServices.AdomdClient;

namespace Evnono.Web.Design
{
    internal class ConnectionStringListEditor : System.Drawing.Design.UITypeEditor
    {

        private System.Windows.Forms.Design.IWindowsFormsEditorService _editorService;

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Offers a drop-down only when there is an instance being edited; otherwise the base
            // editor's style is returned.
            if ((context != null) && (context.Instance != null))
            {
                return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
            }

            return base.GetEditStyle(context);
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            if ((context != null) && (provider != null))
            {
                _editorService = provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService)) as System.Windows.Forms.Design.IWindowsFormsEditorService;
            }

            if (((_editorService != null)))
            {
                ListBox list = new ListBox();
                try
                {
                    list.Click += new System.EventHandler(List_Click);

                    // Without IWebApplication the list stays empty, and closing it leaves the
                    // value unchanged.
                    IWebApplication webApplication = (IWebApplication)provider.GetService(typeof(IWebApplication));
                    if (webApplication != null)
                    {
                        // The argument true opens the configuration read-only.
                        System.Configuration.Configuration config = webApplication.OpenWebConfiguration(true);
                        if ((config.ConnectionStrings != null) && (config.ConnectionStrings.ConnectionStrings != null))
                        {
                            foreach (ConnectionStringSettings setting in config.ConnectionStrings.ConnectionStrings)
                            {
                                // Skips the LocalSqlServer entry that ASP.NET's machine-level
                                // configuration usually adds to every web application.
                                if (setting.Name != "LocalSqlServer")
                                {
                                    list.Items.Add(setting.Name);
                                }
                            }
                        }
                    }

                    // Preselects the current value when it is in the list; otherwise nothing is
                    // selected.
                    list.SelectedItem = value;

                    _editorService.DropDownControl(list);

                    // With no selection the original value is returned unchanged.
                    if (list.SelectedIndex != -1)
                    {
                        return list.SelectedItem;
                    }
                    else
                    {
                        return value;
                    }
                }
                finally
                {
                    // Runs even if the drop-down throws, so the ListBox is released and no stale
                    // service is left for List_Click.
                    list.Dispose();
                    _editorService = null;
                }
            }
            else
            {
                return value;
            }
        }

        protected void List_Click(object sender, System.EventArgs e)
        {
            _editorService.CloseDropDown();
        }
    }
} 
