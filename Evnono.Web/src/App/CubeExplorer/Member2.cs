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
    internal class Member2
    {
        private AxisDimension _query;

        private string _UniqueName;

        internal Member2(AxisDimension query, string uniqueName)
        {
            this._query = query;

            this._UniqueName = uniqueName;
        }

        internal Member2( AxisDimension query, XmlNode xmlLevelNode )
        {
            this._query = query;

            this.LoadFromNode(xmlLevelNode);
        }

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
