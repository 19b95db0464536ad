/*
 * Supplies the BIViewer control's design-time behaviour: a grey placeholder box sized to the
 * control, and a smart-tag panel. The panel edits ConnectionStringName, ShowEmptyColumns and
 * ShowEmptyRows on the control through property descriptors. It also offers a Support action that
 * opens a website. Both the action list collection and its item collection are built on first
 * request and then reused.
 */
#region Using Statements

using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Diagnostics;

#endregion

namespace Evnono.Web.Design
{
    internal class BIViewerDesigner : ControlDesigner
    {
        #region Nested Types

        /// <summary>
        /// Smart-tag list bound to the designer's component. Its property and method items refer to
        /// members of this class by name.
        /// </summary>
        internal class ActionList : DesignerActionList
        {
            #region Member Variables

            private DesignerActionItemCollection _items = null;
            private BIViewerDesigner _parent;
            #endregion

            #region Constructors

            public ActionList(BIViewerDesigner parent)
                : base(parent.Component)
            {
                this._parent = parent;
            }

            #endregion

            #region Properties

            // Property that is configurable in the design-time smart tag
            [Editor(typeof(ConnectionStringListEditor), typeof(UITypeEditor))]
            public string ConnectionStringName
            {
                get
                {
                    // Reads straight from the control, while writes go through the property
                    // descriptor below.
                    return ((BIViewer)_parent.Component).ConnectionStringName;
                }
                set
                {
                    // Setting the value through the component's PropertyDescriptor, not the
                    // control property, lets the designer host see the change. The host then marks
                    // the component changed, persists the value and can undo it.
                    try
                    {
                        // Get the property descriptor of the underlying class.
                        PropertyDescriptor desc = TypeDescriptor.GetProperties(_parent.Component)["ConnectionStringName"];

                        // Set the property value.
                        desc.SetValue(_parent.Component, value);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            // Property that is configurable in the design-time smart tag
            public bool ShowEmptyColumns
            {
                get
                {
                    return ((BIViewer)_parent.Component).ShowEmptyColumns;
                }
                set
                {
                    try
                    {
                        // Get the property descriptor of the underlying class.
                        PropertyDescriptor desc = TypeDescriptor.GetProperties(_parent.Component)["ShowEmptyColumns"];

                        // Set the property value.
                        desc.SetValue(_parent.Component, value);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            public bool ShowEmptyRows
            {
                get
                {
                    return ((BIViewer)_parent.Component).ShowEmptyRows;
                }
                set
                {
                    try
                    {
                        // Get the property descriptor of the underlying class.
                        PropertyDescriptor desc = TypeDescriptor.GetProperties(_parent.Component)["ShowEmptyRows"];

                        // Set the property value.
                        desc.SetValue(_parent.Component, value);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            #endregion

            #region Public Methods/Members

            /// <summary>
            /// Starts the shell handler for a fixed web address. The action item below calls this
            /// method by the name LaunchWebsite.
            /// </summary>
            public void LaunchWebsite()
            {
                Process.Start("http://www.vendor.example/");
            }
            #endregion

            #region Overridden DesignerActionList Members

            // Required - called by the designer environment
            public override DesignerActionItemCollection GetSortedActionItems()
            {
                // Items are created once per list instance. Each name string must match a public
                // member of this class, because the designer resolves the names by reflection.
                // Renaming ConnectionStringName, ShowEmptyColumns, ShowEmptyRows or LaunchWebsite
                // without updating these strings breaks the smart tag.
                if (_items == null)
                {
                    _items = new DesignerActionItemCollection();

                    // The second argument is only the display text; the first argument is what
                    // links the item to the property.
                    _items.Add(new DesignerActionPropertyItem(
                                  "ConnectionStringName",
                                  "ConnectionString Name"));
                    _items.Add(new DesignerActionPropertyItem(
                                  "ShowEmptyColumns",
                                  "Show Empty Columns"));
                    _items.Add(new DesignerActionPropertyItem(
                                  "ShowEmptyRows",
                                  "Show Empty Rows"));

                    // Example method: react to action item being selected
                    _items.Add(new DesignerActionMethodItem(this,
                              "LaunchWebsite",
                              "Evnono Website",
                              "Support",
                              "Launches the Evnono website.",
                              false));
                }

                return _items;
            }

            #endregion
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Cached by ActionLists so the base lists and the custom list are combined only once.
        /// </summary>
        private DesignerActionListCollection _actionLists;

        #endregion

        #region Overriden ControlDesigner Members

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    // The base designer's lists are added before the custom list, so both sets of
                    // actions are offered together.
                    _actionLists = new DesignerActionListCollection();

                    // Add the default control list
                    _actionLists.AddRange(base.ActionLists);

                    // Insert the custom control list
                    _actionLists.Add(new ActionList(this));
                }

                return _actionLists;
            }
        }

        public override string GetDesignTimeHtml()
        {
            string designTimeHtml = String.Empty;
            BIViewer control = (BIViewer)this.Component;

            // {0} and {1} receive the control's Width and Height as Unit strings such as 300px.
            // The inner table fills the box and centres the label.
            string styleOpen = "<div style=\"width:{0};height:{1};background-color:lightgrey;border:1px dashed black;\">"
                + "<table border=\"0\" style=\"width:100%; height:100%\"><tr><td valign=\"middle\" "
                + "align=\"center\">BI Viewer</td></tr></table></div>";

            // The Unit values are converted with their own ToString before formatting, and the
            // format call itself uses the invariant culture.
            designTimeHtml = String.Format(CultureInfo.InvariantCulture, styleOpen, control.Width.ToString(), control.Height.ToString());

            return designTimeHtml;
        }

        #endregion
    }
}
