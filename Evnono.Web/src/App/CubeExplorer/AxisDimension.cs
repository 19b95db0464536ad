using System;
using System.Xml;
using System.Text;

using Nevron.Chart;
using Nevron.Chart.WebForm;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;

namespace App.CubeExplorer
{
    /// <summary>
    /// An AxisMember which represents a Dimension on an OLAP Axis.
    /// </summary>
    internal class AxisDimension
    {
        private QueryBuilder Owner;
        private string _UniqueName;
        private MemberCollection _MDXMembers;
        
        /// <summary>
        /// Constructor taking a parent and the unique dimension name.
        /// </summary>
        internal AxisDimension(QueryBuilder owner, string uniqueName)
        {
            Owner = owner;
            this._UniqueName = uniqueName;
        }

        /// <summary>
        /// Constructor taking a parent and an XmlNode containg the axis definition.
        /// </summary>
        internal AxisDimension(QueryBuilder owner, System.Xml.XmlNode node)
        {
            Owner = owner;
            this.LoadFromXmlNode(node);
        }

        #region Properties
        /// <summary>
        /// Unique Dimension Name.
        /// </summary>
        public string UniqueName
        {
            get
            {
                return _UniqueName;
            }
            set
            {
                _UniqueName = value;
            }
        }
        /// <summary>
        /// Child MDX Members.
        /// </summary>
        public MemberCollection MDXMembers
        {
            get
            {
                if (_MDXMembers == null)
                {
                    _MDXMembers = new MemberCollection(this);
                }
                return _MDXMembers;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Imports an Xml Node into an Axis Object.
        /// </summary>
        public bool LoadFromXmlNode(System.Xml.XmlNode node)
        {
            bool retCode = false;
            try
            {
                /* Build MDXMember from Below
                  <Dimension id="MDXDimensionUniqueName">
                      <Item id="MDXMemberUniqueName" />
                  </Dimension>
                */

                // Assign the UniqueName
                this._UniqueName = node.Attributes["id"].Value;

                // Read Child Members, if they exist.
                if (node.HasChildNodes)
                {
                    this.MDXMembers.LoadMembers(node.ChildNodes);
                }
                retCode = true;
            }
            catch
            {
                retCode = false;
            }
            return retCode;
        }

        /// <summary>
        /// ToString function returns the MDX For the Axis.
        /// </summary>
        public override string ToString()
        {
            StringBuilder retStr = new StringBuilder();
            Evnono.Web.MDXFilterCollection hierMembers = this.Owner.Filters.FindByDimension(this.UniqueName);
            if (hierMembers.Count == 0)
            {
                retStr.Append("ADDCALCULATEDMEMBERS ( { ");

                foreach (MDXMember member in this.MDXMembers)
                {
                    retStr.Append(member.ToString());
                }

                retStr.Append(" } ) ");
            }

            return retStr.ToString();
        }
        #endregion

    }
}
