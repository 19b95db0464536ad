using System;
using System.Drawing;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Evnono.Web
{
    // Summary:
    //     Renders a container element with specified style information.
    [Serializable]
    public class ContainerStyle : Style
    {
        /// <summary>
        /// Drives the overflow rules in AddAttributesToRender. Left at XAxis (0) when the StateBag
        /// constructor is used, and it is not kept in view state.
        /// </summary>
        private ContainerType mType;

        public ContainerStyle(ContainerType containerType)
            : base()
        {
            mType = containerType;
            Init();
        }
        /// <summary>
        /// Sets no default colours or border and leaves the type at XAxis, so a style built this
        /// way renders with no added overflow rule.
        /// </summary>
        public ContainerStyle(StateBag bag) : base(bag)
        {
        }
        /// <summary>
        /// Default look: AliceBlue background with a 1 pixel solid DarkGray border. These go
        /// through the base properties, so CopyFrom and Reset treat them like values the user set.
        /// </summary>
        private void Init()
        {
            BackColor = System.Drawing.Color.AliceBlue;
            BorderColor = System.Drawing.Color.DarkGray;
            BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;
            BorderWidth = Unit.Pixel(1);
        }
        //
        // Summary:
        //     Writes the CSS properties and attributes to the specified System.Web.UI.HtmlTextWriter
        //     object for rendering on the client.
        //
        // Parameters:
        //   writer:
        //     The object that writes the HTML content to render on the client.
        //
        //   owner:
        //     The System.Web.UI.WebControls.WebControl for which to render the style.
        public override void AddAttributesToRender(HtmlTextWriter writer, WebControl owner)
        {
            base.AddAttributesToRender(writer, owner);
            // Keeps padding and border inside the set size in Mozilla browsers, so a padded panel
            // does not grow past its container.
            writer.AddStyleAttribute("-moz-box-sizing", "border-box");
            // Data scrolls both ways, XAxis adds no overflow rule, and every other type scrolls
            // only vertically with horizontal overflow hidden.
            if (mType == ContainerType.Data)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow, "scroll");

            }
            else if (mType != ContainerType.XAxis)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.OverflowY, "scroll");
                writer.AddStyleAttribute(HtmlTextWriterStyle.OverflowX, "hidden");
            }
            Unit padding = Padding;
            if (padding != Unit.Empty)
            {                
                // The Unit converter gives text such as "5px" or "10%". It is lowercased with the
                // invariant culture so the CSS value does not change with the server culture.
                TypeConverter conv = TypeDescriptor.GetConverter(typeof(Unit));
                writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, conv.ConvertToString(padding).ToLower(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [DefaultValue(typeof(Unit), "")]
        [NotifyParentProperty(true)]
        public Unit Padding
        {
            get
            {
                // A missing entry means no padding was set, and then no padding attribute is
                // written.
                if (ViewState["Padding"] == null)
                    return Unit.Empty;
                return (Unit)ViewState["Padding"];
            }
            set
            {
                ViewState["Padding"] = value;
            }
        }

        /// <summary>
        /// Hides the base ForeColor. Setting it always throws, and reading it gives Color.Empty.
        /// </summary>
        [Browsable(false)]
        [NotifyParentProperty(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Color ForeColor
        {
            get
            {
                return Color.Empty;
            }
            set
            {
                throw new Exception("ForeColor property is not supported");
            }
        }

        
        /// <summary>
        /// Hides the base Height and always reports 100%. There is no setter.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(typeof(Unit), "100%")]
        [NotifyParentProperty(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Unit Height
        {
            get
            {
                return Unit.Percentage(100);
            }
        }

        [Browsable(false)]
        [NotifyParentProperty(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.Web.UI.WebControls.FontInfo Font
        {
            get
            {
                return null;
            }
            set
            {
                throw new Exception("Font property is not supported");
            }
        }

        
        /// <summary>
        /// Hides the base Width and always reports Unit.Empty. There is no setter.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(typeof(Unit), "")]
        [NotifyParentProperty(true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Unit Width
        {
            get
            {
                return Unit.Empty;
            }
        }

        // Summary:
        //     Gets a value indicating if the style is empty.
        //
        // Returns:
        //     True if the style is empty, otherwise false.
        protected internal bool IsEmpty 
        {
            get 
            {
                return base.IsEmpty && !HasViewState("Padding");
            }
        }

        // Summary:
        //     Copies all existing style settings from another style object, overwriting any
        //     styles that previously existed in the style.
        //
        // Parameters:
        //   s:
        //     A System.Web.UI.WebControls.Style that contains the properties that you want
        //     to copy to the style.
        public override void CopyFrom(Style s)
        {
            if (s != null)
            {
                base.CopyFrom(s);
                ContainerStyle source = s as ContainerStyle;
                // Padding is copied only when the source holds its own entry, so a default
                // Unit.Empty never overwrites a value already set here.
                if (source != null && !source.IsEmpty && source.HasViewState("Padding"))
                    Padding = source.Padding;

            }
        }

        internal bool HasViewState(string propertyName)
        {
            return propertyName != null && ViewState[propertyName] != null;
        }

        // Summary:
        //     Combines the style settings of the specified style object with those of the current
        //     style object.
        //
        // Parameters:
        //   s:
        //     A System.Web.UI.WebControls.Style that contains the style settings to combine
        //     with the style settings of the current style.
        public override void MergeWith(Style s)
        {
            if (s != null)
            {
                // An empty style takes over the whole source through CopyFrom, including Padding.
                // Otherwise only the base merge runs and Padding is not merged.
                if (IsEmpty)
                {
                    CopyFrom(s);
                    return;
                }
                base.MergeWith(s);
            }
        }

        // Summary:
        //     Removes all style settings from the style object.
        public override void Reset()
        {
            base.Reset();
            ViewState.Remove("Padding");
        }
    }
}
