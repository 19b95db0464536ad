/*
 * A WebControls Style for container items that adds a Padding value, kept in view state under the
 * key "Padding", and writes it together with a fixed set of CSS declarations when the owner
 * renders its attributes. The parameterless constructor applies a default look: Verdana bold text,
 * a navy border and a 130 by 35 pixel box. The StateBag constructor leaves all values to that
 * shared bag. CopyFrom and Reset are overridden to copy and clear Padding as well, and MergeWith
 * takes every value only when this style is still empty.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.ComponentModel;

namespace Evnono.Web
{

    [Serializable]
    public class ContainerItemStyle : Style
    {
        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ContainerItemStyle ()
        {
            // Defaults apply only to a standalone style; a style built over an owner's StateBag
            // keeps whatever that bag already holds.
            InitStyle();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ContainerItemStyle ( StateBag bag ) : base( bag )
        {
        }
        #endregion

        private void InitStyle ()
        {
            this.Padding = Unit.Pixel( 1 );

            // set container item style properties
            this.ForeColor = Color.Navy;
            this.Font.Size = FontUnit.Point( 8 );
            this.Font.Name = "Verdana";
            this.Font.Bold = true;
            this.BackColor = Color.LightBlue;
            this.BorderColor = Color.Navy;
            this.BorderStyle = BorderStyle.Solid;
            this.BorderWidth = Unit.Pixel( 1 );
            // These pixel sizes differ from the 100% named in the DefaultValue attributes of
            // Height and Width, which only inform the designer and set nothing.
            this.Height = Unit.Pixel( 35 );
            this.Width = Unit.Pixel( 130 );
        }


        /// <summary>
        /// AddAttributesToRender
        /// </summary>
		public override void AddAttributesToRender( HtmlTextWriter writer, WebControl owner )
		{
			base.AddAttributesToRender( writer, owner );

            // Written on every render, whatever the settings: -moz- prefixed border-box sizing, a
            // 1px margin, top alignment, static position and a pointer cursor.
            writer.AddStyleAttribute( "-moz-box-sizing", "border-box" );
            writer.AddStyleAttribute( HtmlTextWriterStyle.Margin, "1px" );
            writer.AddStyleAttribute( HtmlTextWriterStyle.VerticalAlign, "top" );
            writer.AddStyleAttribute( HtmlTextWriterStyle.Position, "static" );
            writer.AddStyleAttribute( HtmlTextWriterStyle.Cursor, "pointer" );

            // The base Style has no padding property, so padding is emitted here; a one-pixel Unit
            // becomes "1px", and Unit.Empty writes nothing.
            Unit paddingUnit = this.Padding;
            // render padding as css attribute
            if( paddingUnit != Unit.Empty )
            {
                TypeConverter converter = TypeDescriptor.GetConverter( typeof( Unit ) );
                writer.AddStyleAttribute( HtmlTextWriterStyle.Padding, converter.ConvertToString( paddingUnit ).ToLower( System.Globalization.CultureInfo.InvariantCulture ) );
            }

		}

        #region properties

        [NotifyParentProperty(true)]
        [DefaultValue( typeof( Unit ), "" )]
        public Unit Padding
        {
            get
            {
                // The value is read through view state so it persists with the owner's state; a
                // missing key reads as Unit.Empty.
                if( this.ViewState["Padding"] == null )
                    return System.Web.UI.WebControls.Unit.Empty;
                else
                    return (System.Web.UI.WebControls.Unit)this.ViewState["Padding"];
            }
            set
            {
                this.ViewState["Padding"] = value;
            }
        }

        [NotifyParentProperty(true)]
		[DefaultValue(typeof(Unit), "100%")]
        public new Unit Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        [NotifyParentProperty(true)]
		[DefaultValue(typeof(Unit), "100%")]
        public new Unit Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }

        #endregion

		/// <summary>
		/// True only when a value is stored in this style's view state under the given key;
		/// CopyFrom uses it so Padding is copied only when it was actually set.
		/// </summary>
		internal bool HasViewStateKey(string propertyName)
		{
			return propertyName != null && ViewState[propertyName] != null;
		}

        public override void CopyFrom(Style s)
        {
            if (s != null)
            {
                base.CopyFrom(s);
                ContainerItemStyle source = s as ContainerItemStyle;
                if (source != null)
                {
                    // Only the inner check matters: Padding is copied only when the source stored
                    // one, so an unset source padding never clears this style's value.
                    if (!source.IsEmpty || source.HasViewStateKey("Padding"))
                    {
                        if (source.HasViewStateKey("Padding")) this.Padding = source.Padding;
                    }
                }

            }
        }

        internal bool HasUnnamedViewStateKey( int index )
		{
            string propertyName = null;

			return propertyName != null && ViewState[propertyName] != null;
		}

		/// <summary>
		/// An empty style takes every value through CopyFrom, Padding included; otherwise
		/// base.MergeWith fills only unset base properties and leaves Padding as it is.
		/// </summary>
		public override void MergeWith( Style s )
		{
			if (s != null)
			{
				if (this.IsEmpty)
				{
					CopyFrom(s);
				}
				else
				{
					base.MergeWith(s);
				}
			}
		}

		public override void Reset()
		{
			base.Reset();
			// Removing the key makes Padding read as Unit.Empty again, so no padding declaration
			// is rendered afterwards.
			ViewState.Remove("Padding");
		}

    }

}
