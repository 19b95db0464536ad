/*
 * Holds one member of a cube dimension by its unique name, which is either given directly or read
 * from the id attribute of an XML node. HierarchyUniqueName derives the containing hierarchy by
 * cutting the name just before its last key reference.
 */
using System;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Runtime.CompilerServices;

namespace App.CubeExplorer
{
    internal class MDXMember
    {
        private AxisDimension _dimension;

        private string _UniqueName;

        internal MDXMember(AxisDimension dimension, string uniqueName)
        {
            this._dimension = dimension;

            this._UniqueName = uniqueName;
        }

        internal MDXMember( AxisDimension dimension, XmlNode xmlMemberNode )
        {
            this._dimension = dimension;

            this.LoadFromNode(xmlMemberNode);
        }

        /// <summary>
        /// Returns false, leaving UniqueName unchanged, when the node or its id attribute is
        /// missing; the resulting exception is swallowed.
        /// </summary>
        public bool LoadFromNode(XmlNode xmlNode)
        {
            bool retVal = false;

            try
            {
                this._UniqueName = xmlNode.Attributes["id"].Value;

                retVal = true;
            }
            catch
            {
            }

            return retVal;
        }

        public string UniqueName
        {
            get
            {
                return this._UniqueName;
            }
            set
            {
                this._UniqueName = value;
            }
        }

        public string HierarchyUniqueName
        {
            get
            {
                // Cuts at the last ".&[" key marker, so "[Product].[Category].&[4]" gives
                // "[Product].[Category]"; a name with no key, such as "[Product].[All]", comes
                // back whole.
                int keyIndex = this.UniqueName.LastIndexOf( ".&[" );
                return keyIndex < 0 ? this.UniqueName : this.UniqueName.Substring( 0, keyIndex );
            }
        }

        public override string ToString()
        {
            return "";
        }


    }
}
