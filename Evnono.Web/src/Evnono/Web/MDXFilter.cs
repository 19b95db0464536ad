/*
 * Describes one filter on a cube hierarchy, made of a hierarchy name, an operator and an
 * expression, and turns it into an MDX set expression. Values come from the constructor, the
 * settable properties, or LoadFromXml reading the hierarchy, operator and expression attributes of
 * a node. BuildExpression picks an MDX pattern by operator, and Dimension and
 * HierarchyLevelUniqueName are derived from the stored names.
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
using Microsoft.AnalysisServices.AdomdClient;

namespace Evnono.Web
{
    public class MDXFilter
    {
        private bool _IsApplied = false;
        private string _Dimension = string.Empty;
        private string _Hierarchy = string.Empty;
        private string _HierarchyLevelName = string.Empty;
        /// <summary>
        /// Null until set; with no operator, BuildExpression returns an empty string.
        /// </summary>
        private MDXFilterOperator? _Operator = null;
        private string _Expression = string.Empty;

        public MDXFilter() { }
        public MDXFilter( string filterHierarchy, MDXFilterOperator filterOperator, string filterExpression ){this._Hierarchy = filterHierarchy; this._Operator = filterOperator; this._Expression = filterExpression;}
        
        /// <summary>
        /// A missing attribute or an unknown operator name ends in a swallowed exception and a
        /// false result; fields assigned before the failure keep their new values, so Hierarchy may
        /// already be replaced.
        /// </summary>
        internal bool LoadFromXml(XmlNode xmlNode)
        {
            bool retVal = false;

            try
            {
                this._Hierarchy = xmlNode.Attributes["hierarchy"].Value;
                
                // Spaces are removed and the parse ignores case, so an attribute value of "begins
                // with" matches BeginsWith.
                string mdxFilterOperatorName = xmlNode.Attributes["operator"].Value.Replace( " ", string.Empty );

                this._Operator = (MDXFilterOperator)Enum.Parse(typeof(MDXFilterOperator), mdxFilterOperatorName, true);

                this._Expression = xmlNode.Attributes["expression"].Value;

                retVal = true;
            }
            catch
            {
            }

            return retVal;
        }

        public override string ToString()
        {
            return this.BuildExpression( string.Empty );
        }

        /// <summary>
        /// An empty filterParentSet becomes the hierarchy's children, so "[Product].[Category]"
        /// gives "[Product].[Category].CHILDREN". Contains keeps members whose caption holds the
        /// text anywhere (Instr &gt; 0), and BeginsWith keeps those where it starts at position 1.
        /// Equal and NotEqual wrap the expression in braces, with a leading minus for NotEqual.
        /// </summary>
        internal string BuildExpression( string filterParentSet )
        {
            string retVal = string.Empty;

            // Single quotes are doubled so the text stays inside the quoted MDX string, turning
            // O'Brien into O''Brien; Equal and NotEqual use _Expression unescaped because they
            // place it inside braces, not quotes.
            string expr = this._Expression.Replace( "'", "''" );

            filterParentSet = filterParentSet == string.Empty ? this._Hierarchy + ".CHILDREN" : filterParentSet;

            switch( this._Operator )
            { 
                case MDXFilterOperator.Contains:
                    retVal = string.Format( "Filter( {0}, Instr( {1}.currentmember.Properties( 'Member_Caption' ), '{2}' )  > 0  )", filterParentSet, this._Hierarchy, expr );
                    break;
                case MDXFilterOperator.BeginsWith:
                    retVal = string.Format( "Filter( {0}, Instr( {1}.currentmember.Properties( 'Member_Caption' ), '{2}' )  = 1  )", filterParentSet, this._Hierarchy, expr );
                    break;
                case MDXFilterOperator.Equal:
                    retVal = "{ " + this._Expression + " }";
                    break;
                case MDXFilterOperator.NotEqual:
                    retVal = "-{ " + this._Expression + " }";
                    break;
                default:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Takes the text up to and including the first closing bracket, so "[Product].[Category]"
        /// gives "[Product]"; a hierarchy without "]" gives an empty string.
        /// </summary>
        public string Dimension
        {
            get
            {
                string retVal = string.Empty;

                if (this._Hierarchy.Length > 0 && this._Hierarchy.Contains("]"))
                {
                    retVal = this._Hierarchy.Substring(0, this._Hierarchy.IndexOf("]") + 1);
                }

                return retVal;
                
            }
        }

        public string Hierarchy
        {
            get
            {
                return this._Hierarchy;
            }
            set
            {
                this._Hierarchy = value;
            }
        }

        public string HierarchyLevelName
        {
            get
            {
                return this._HierarchyLevelName;
            }
            set
            {
                this._HierarchyLevelName = value;
            }
        }

        public string HierarchyLevelUniqueName
        {
            get
            {
                // Hierarchy "[Date].[Calendar]" with level name "[Year]" gives
                // "[Date].[Calendar].[Year]"; with no level name the hierarchy alone is returned.
                return this._HierarchyLevelName == string.Empty ? this._Hierarchy : this._Hierarchy + "." + this._HierarchyLevelName;
            }
        }

        public MDXFilterOperator? Operator
        {
            get
            {
                return this._Operator;
            }
            set
            {
                this._Operator = value;
            }
        }

        public string Expression
        {
            get
            {
                return this._Expression;
            }
            set
            {
                this._Expression = value;
            }
        }

        public bool IsApplied
        {
            get
            {
                return this._IsApplied;
            }
            set
            {
                this._IsApplied = value;
            }
        }

    }
}
