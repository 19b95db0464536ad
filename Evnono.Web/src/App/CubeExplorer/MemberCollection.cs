/*
 * A typed list of MDXMember objects that belong to one axis dimension, filled from XML Filter
 * nodes or through typed wrappers over CollectionBase. LoadFromXml parses a Filters document and
 * hands its Filter nodes to LoadMembers, which creates one member per node from its id attribute.
 * ToString joins the members' own text into a parenthesised, comma-separated set, and
 * FindByUniqueName looks members up by name.
 */
using System;
using System.Collections;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace App.CubeExplorer
{
    internal class MemberCollection : CollectionBase
    {

        private AxisDimension _dimension;

        internal MemberCollection(AxisDimension dimension)
        {
            this._dimension = dimension;
        }

        /// <summary>
        /// Returns true only when every node yields a member with a unique name; a node without an
        /// id is skipped and makes the result false, while the remaining nodes still load. If an
        /// exception occurs part-way, the members added so far stay in the list.
        /// </summary>
        public bool LoadMembers(XmlNodeList xmlNodeList)
        {
            bool retVal = false;

            try
            {
                retVal = true;
                for (int memberNum = 0; memberNum < xmlNodeList.Count; memberNum++)
                {
                    MDXMember newMember = new MDXMember( this._dimension, xmlNodeList[memberNum] );
                    if (newMember.UniqueName != null)
                        base.List.Add(newMember);
                    else
                        retVal = false;
                }

            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// LoadFromXml
        /// </summary>
        /// <param name="inputXmlFilters"></param>
        /// <returns></returns>
        public bool LoadFromXml(string inputXmlFilters)
        {
            bool retVal = false;

            try
            {
                // load filters xml and look for filter nodes
                XmlDocument xmlDocument = new XmlDocument();
                // Malformed or null input throws inside the try, and the method returns false with
                // nothing loaded. Only Filter elements directly under a Filters root are read, so
                // <Filters><Filter id="[Date].&[2]"/></Filters> loads one member.
                xmlDocument.LoadXml(inputXmlFilters);

                XmlNodeList xmlFilterNodes = xmlDocument.SelectNodes("Filters/Filter");

                retVal = LoadMembers(xmlFilterNodes);

            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive string comparison; returns the first match,
        /// or null when none matches.
        /// </summary>
        public MDXMember FindByUniqueName(string uniqueName)
        {
            MDXMember retMember = null;

            foreach (MDXMember member in List)
            {
                if (member.UniqueName == uniqueName)
                {
                    retMember = member;
                    break;
                }
            }

            return retMember;
        }

        /// <summary>
        /// Each member's text is followed by a comma, and TrimEnd then removes every trailing
        /// comma, not just the last one, before the result is wrapped in parentheses; an empty
        /// collection gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string mySetExpression = string.Empty;

            foreach (MDXMember member in List)
            {
                mySetExpression += member.ToString() + ",";
            }

            if (mySetExpression.Length > 0)
            {
                mySetExpression = mySetExpression.TrimEnd(",".ToCharArray());
                mySetExpression = "( " + mySetExpression + " )";
            }

            return mySetExpression;
        }


        public int AddMember(MDXMember value)
        {
            return base.List.Add(value);
        }

        public void InsertMember(int index, MDXMember value)
        {
            base.List.Insert(index, value);
        }

        public void RemoveMember(MDXMember value)
        {
            base.List.Remove(value);
        }

        public bool ContainsMember(MDXMember value)
        {
            return base.List.Contains(value);
        }

        public int IndexOfMember(MDXMember value)
        {
            return base.List.IndexOf(value);
        }

        public void CopyMembersTo(MDXMember[] array, int index)
        {
            base.List.CopyTo(array, index);
        }

        /// <summary>
        /// The getter casts each item, so anything other than an MDXMember stored through the
        /// untyped List surfaces here as an InvalidCastException.
        /// </summary>
        public MDXMember this[int index]
        {
            get
            {
                return (MDXMember)base.List[index];
            }
            set
            {
                base.List[index] = value;
            }
        }
    }
}
