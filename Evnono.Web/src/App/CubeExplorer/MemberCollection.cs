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

        private AxisDimension _query;

        internal MemberCollection(AxisDimension query)
        {
            this._query = query;
        }

        public bool LoadMembers(XmlNodeList xmlNodeList)
        {
            bool retVal = false;

            try
            {
                retVal = true;
                for (int filterNum = 0; filterNum < xmlNodeList.Count; filterNum++)
                {
                    Member2 newMember = new Member2( this._query, xmlNodeList[filterNum] );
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
                xmlDocument.LoadXml(inputXmlFilters);

                XmlNodeList xmlFilterNodes = xmlDocument.SelectNodes("Filters/Filter");

                retVal = LoadMembers(xmlFilterNodes);

            }
            catch
            {
            }

            return retVal;
        }

        public Member2 FindByUniqueName(string uniqueName)
        {
            Member2 retMember = null;

            foreach (Member2 member in List)
            {
                if (member.UniqueName == uniqueName)
                {
                    retMember = member;
                    break;
                }
            }

            return retMember;
        }

        public override string ToString()
        {
            string mySetExpression = string.Empty;

            foreach (Member2 member in List)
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


        public int AddMember(Member2 value)
        {
            return base.List.Add(value);
        }

        public void InsertMember(int index, Member2 value)
        {
            base.List.Insert(index, value);
        }

        public void RemoveMember(Member2 value)
        {
            base.List.Remove(value);
        }

        public bool ContainsMember(Member2 value)
        {
            return base.List.Contains(value);
        }

        public int IndexOfMember(Member2 value)
        {
            return base.List.IndexOf(value);
        }

        public void CopyMembersTo(Member2[] array, int index)
        {
            base.List.CopyTo(array, index);
        }

        public Member2 this[int index]
        {
            get
            {
                return (Member2)base.List[index];
            }
            set
            {
                base.List[index] = value;
            }
        }
    }
}
